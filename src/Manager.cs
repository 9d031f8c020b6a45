/*
 * Central static hub between the application and the connected robot. It holds shared state: pause
 * events, polling intervals, enable flags and the cached replies in Response_info. It sends
 * requests through Robot_api. The static constructor starts the connection and background threads,
 * initializes the fields and then runs the settings and server loading calls. The Robot_* enable
 * methods only set flags, intervals and events for those threads, except that a time of 0 sends
 * one request at once. Most request helpers follow one pattern: reset a wait handle, send, wait
 * with a timeout, read the reply from Response_info, then publish an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Data;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Request helpers reset this before sending and then wait on it with a timeout. As an
        /// AutoResetEvent, a successful WaitOne clears it again, so one signal satisfies one wait.
        /// </summary>
        public static AutoResetEvent Api_params_returned;
        /// <summary>
        /// Reply timeouts in milliseconds. 200 is used for single eeprom parameters, analog data
        /// and the default parameter batch wait. 500 covers telemetry, the parameter count query
        /// and most send calls. 1000 is the default string wait in Get_robot_settings.
        /// </summary>
        public const int TIME_FOR_ROBOT_RESPONSE = 200;
        public const int SHORT_TIME_FOR_ROBOT_RESPONSE = 500;
        public const int LONG_TIME_FOR_ROBOT_RESPONSE = 1000;
        public const int MAX_LOST_CONNECTION_TO_ROBOT = 7;
        /// <summary>
        /// Check-connection intervals in milliseconds, chosen by Robot_check_connection. A
        /// connected robot is polled every 2000 over either link type, and a disconnected one every
        /// 100.
        /// </summary>
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME = 2000;
        private const int ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS = 2000;
        private const int ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME = 100;
        /// <summary>
        /// Default intervals in milliseconds, restored when the matching Robot_* method gets -1:
        /// keep-alive 10000, sleep counter reset 60000, telemetry 200, analog data 200 and user
        /// messages 5000.
        /// </summary>
        private const int ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME = 10000;
        private const int ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME = 60000;
        private const int ROBOT_TELEMETRY_DEFAULT_TIME = 200;
        private const int ROBOT_ANALOG_DATA_DEFAULT_TIME = 200;
        private const int ROBOT_GET_MESSAGES_DEFAULT_TIME = 5000;
        public static GlobalVariables.ProjectType Project_type;
        private static GlobalVariables.BackgroundThreadState Background_thread_state;
        /// <summary>
        /// Set from the static constructor's start time to ten-thousandths of a second, and also
        /// used as the initial Debug_file_name.
        /// </summary>
        private static string Start_application_date_time;
        private static List<string> Notification_messages;
        private static List<string> Log_file_messages;

        //USER_PARAMETERS
        public static GlobalVariables.DealerInfoType Dealer_info;

        //Devices and params
        public static DeviceTypeAPI[] Devices;
        /// <summary>
        /// The runtime type of this object decides which nested ApiMessageId enum the id lookups in
        /// Get_robot_api_message_id resolve against.
        /// </summary>
        public static RobotAPI Robot_api;
        public static GlobalVariables.RobotConfigurationInfo Robot_info;
        public static AteAPI Ate_api;
        public static DockingStationAPI Docking_station_api;
        public static MultimeterAPI Multimeter_api;

        public static Stopwatch Debuger_stopwatch;

        //Threads and thread events
        private static Thread Connection_handler_thread;
        private static Thread Background_tasks_handler_thread;
        private static ManualResetEvent Robot_connection_thread_pause_event;
        private static ManualResetEvent Robot_background_thread_pause_event;
        private static ManualResetEvent Client_up_pause_event;
        public static AutoResetEvent Close_app_auto_reset_event;
        public static bool Wait_for_user_response;
        public static bool Wait_for_bit_result;
        public static bool Is_bit_test;
        private static GlobalVariables.SearchRobotComPortMode Saerch_mode;
        public static int Check_ftp_connection_timeout;
        private const int MAX_FTP_CONNECTION_TIMEOUT = 3000;

        //Database
        public static DatabaseAPI Database_api;

        //Folders
        public static string Application_local_folder_path;
        public static string Http_server_folder_path;
        public static string Ftp_server_folder_path;

        //SQL server parameters
        private static List<GlobalVariables.DbTablesType> Db_tables;

        //Files manager server parameters
        private static List<GlobalVariables.HttpParamType> Http_server_dns_list;
        private static List<GlobalVariables.FtpParamType> Ftp_server_dns_list;
        private static List<GlobalVariables.SqlParamType> Sql_server_dns_list;
        private static GlobalVariables.SqlParamType Local_sql_server_path;

        //Folders name on Files manager server
        private static List<string> Folders_to_download_from_remote_server;

        //Robot files
        public static Dictionary<string, string> Remote_server_files_to_download;
        public static bool Stm_files_exist;

        //local databases
        public static bool Local_db_tamplates_exist;

        //DB over net
        private const int RENEW_COMMUNICATION_RETRY_MAX = 3;
        private const int RENEW_COMMUNICATION_TIME_INTERVAL = 30000;
        public static bool Work_offline;
        public static bool Network_connection;
        public static int Renew_communication_retry;
        public static bool Remote_files_server_connection;
        public static bool Remote_sql_server_connection;
        public static bool Local_sql_server_connection;
        private static Stopwatch Renew_network_communication_stopwatch;
        public static List<GlobalVariables.LocalDatabaseBackupType> Remote_sql_server_tables_to_backup;

        /*Debug info*/
        private static ExcelAPI Debug_excel;
        private static DataTable Debug_user_selection_table;
        private static Dictionary<string, int> Sheets_name;
        public static List<GlobalVariables.DebugInfoType> Debug_selection_data_to_save;

        //Debuger stuff
        public static bool Excel_file_empty;
        public static bool Enable_excel_file;
        public static bool Debug_show_raw_data_window;
        public static bool Debug_show_selection_window;
        public static bool Debug_show_graph_window;
        public static String Debug_file_name;

        /*API messages*/
        public static List<GlobalVariables.ResponseInfoType> Response_info;
        private static string software_version_local_full_path;
        public static string last_mainboard_serial;

        //Robot failures and notification messages temp Lists
        private static List<string> Robot_messages;
        private static List<string> Robot_system_failures;
        private static List<string> Robot_stop_resons;

        /*Temp booleans*/
        public static bool Search_robot_enable;
        /// <summary>
        /// Enable flags set by the Robot_* methods below. Robot_get_setting_enable is cleared only
        /// by Get_robot_settings, and only once every settings read came back complete.
        /// </summary>
        public static bool Robot_connector_keep_alive_enable;
        public static bool Robot_reset_sleep_counter_enable;
        public static bool Robot_connection_enable;
        public static bool Robot_telemetry_enable;
        public static bool Robot_analog_data_enable;
        public static bool Robot_get_eeprom_params_enable;
        public static bool Robot_get_eeprom_strings_enable;
        public static bool Robot_get_setting_enable;
        public static bool Robot_get_debug_enable;
        public static bool Robot_get_messages_enable;

        /*Temp times*/
        public static int Robot_Check_connection_time;
        /// <summary>
        /// Intervals in milliseconds stored by the Robot_* methods. Only the check-connection,
        /// keep-alive and sleep-reset intervals get defaults in the static constructor, so the
        /// others stay 0 until their enable method runs.
        /// </summary>
        public static int Robot_connector_keep_alive_time;
        public static int Robot_reset_sleep_counter_time;
        public static int Robot_get_messages_time;
        public static int Robot_telemetry_time;
        public static int Robot_analog_data_time;

        //Robot Debug
        public static uint robot_debug_bitmap;

        //Robot connection
        private static List<string> Search_robot_com_ports;
        private static int robot_lost_connection;
        /// <summary>
        /// These stopwatches are created, but not started, in the static constructor.
        /// </summary>
        private static Stopwatch check_connection_stopwatch;
        private static Stopwatch keep_alive_connector_connection_stopwatch;
        private static Stopwatch reset_sleep_counter_stopwatch;
        private static Stopwatch telemetry_connection_stopwatch;
        private static Stopwatch analog_reading_connection_stopwatch;
        private static Stopwatch get_robot_messages_stopwatch;

        /// <summary>
        /// Runs once before the first use of Manager. Both handler threads are started before any
        /// field below is assigned, so their handlers run at the same time as the rest of this
        /// constructor.
        /// </summary>
        static Manager()
        {
            //Start Background thread
            Connection_handler_thread = new Thread(() => Connection_handler())
            {
                IsBackground = true,
                Name = "Manager connection thread"
            };
            Connection_handler_thread.Start();

            Background_tasks_handler_thread = new Thread(() => Background_tasks_handler())
            {
                IsBackground = true,
                Name = "Manager Background thread"
            };
            Background_tasks_handler_thread.Start();

            //Init parameters
            Project_type = GlobalVariables.ProjectType.Robotools;
            Start_application_date_time = DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss.ffff");
            Log_file_messages = new List<string>();

            //Init threads and events
            Robot_connection_thread_pause_event = new ManualResetEvent(true);
            Robot_background_thread_pause_event = new ManualResetEvent(true);
            Robot_connection_thread_pause_event.Reset();
            // Client_up_pause_event and Close_app_auto_reset_event are created signalled and reset
            // straight away, so both start unsignalled.
            Client_up_pause_event = new ManualResetEvent(true);
            Close_app_auto_reset_event = new AutoResetEvent(true);
            Close_app_auto_reset_event.Reset();
            Client_up_pause_event.Reset();

            //Init stopwatches
            check_connection_stopwatch = new Stopwatch();
            keep_alive_connector_connection_stopwatch = new Stopwatch();
            reset_sleep_counter_stopwatch = new Stopwatch();
            telemetry_connection_stopwatch = new Stopwatch();
            analog_reading_connection_stopwatch = new Stopwatch();
            Debuger_stopwatch = new Stopwatch();
            Renew_network_communication_stopwatch = new Stopwatch();
            get_robot_messages_stopwatch = new Stopwatch();

            //Init databases
            Stm_files_exist = true; // the stm file is alredy on the staion so no to spent time downloading them
            Local_db_tamplates_exist = true; // the local templates are alredy on the staion

            //Init ThreadEvents
            Search_robot_enable = false;
            Robot_connector_keep_alive_enable =  false;
            Robot_reset_sleep_counter_enable = false;
            Robot_connection_enable = false;
            Robot_get_eeprom_params_enable = false;
            Robot_get_eeprom_strings_enable = false;
            Robot_get_setting_enable = false;
            Robot_get_debug_enable = false;
            Robot_get_messages_enable = false;

            //Init parameters
            Saerch_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
            Remote_server_files_to_download = new Dictionary<string, string>();
            Remote_sql_server_tables_to_backup = new List<GlobalVariables.LocalDatabaseBackupType>();
            Renew_communication_retry = 0;

            /*Temp times*/
            Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
            Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;

            //Init robot connection parameters
            robot_lost_connection = 0;
            last_mainboard_serial = null;

            //Init notification message
            Clear_notification();

            //Debug information
            Excel_file_empty = true;
            Debug_file_name = Start_application_date_time;

            //Check ftp connection timeout
            Check_ftp_connection_timeout = 0;

            //Robot debug
            robot_debug_bitmap = 0;

            //Init parameters
            //API messages
            Response_info = new List<GlobalVariables.ResponseInfoType>();
            // Created signalled, so a WaitOne that is not preceded by Reset would return at once;
            // every helper in this file resets it before sending.
            Api_params_returned = new AutoResetEvent(true);

            //Init devices and params
            Devices = new DeviceTypeAPI[Enum.GetValues(typeof(GlobalVariables.DeviceType)).Cast<int>().Max()]; 

            //Init robot configuration
            Robot_info = new GlobalVariables.RobotConfigurationInfo();

            //Pop up user response
            Wait_for_user_response = true;

            //bit test
            Wait_for_bit_result = false;
            Is_bit_test = false;

            //Init robot com ports list
            Search_robot_com_ports = new List<string>();

            //Check settings
            Check_for_user_setting_exist();
            Validate_local_Folders();

            //Load user settings
            Load_dealer_info();

            GlobalVariables.Server_settings = Get_server_settings_info();
        }

        /// <summary>
        /// check_connection_time selects the mode. -1 restores a default interval from the current
        /// link state. 0 sends one configuration request now with a 500 ms wait and sets the robot
        /// type to None if that request returns RobotType.None, leaving the interval unchanged. Any
        /// other value becomes the interval in milliseconds. The enable flag is stored first in
        /// every case.
        /// </summary>
        public static void Robot_check_connection(bool check_connection_enable, int check_connection_time = -1)
        {
            Robot_connection_enable = check_connection_enable;
            if (check_connection_time == -1)
            {
                // Robot_api is read only when the robot counts as connected; a disconnected robot
                // takes the 100 ms branch without touching it.
                if (Robot_info.Is_connected)
                    if(Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client)
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME_REMOTE_ACCESS;
                    else
                        Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME;
                else
                    Robot_Check_connection_time = ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME;
            }
            else if (check_connection_time == 0)
            {
                if (Robot_api.Robot_get_configuration(true, SHORT_TIME_FOR_ROBOT_RESPONSE) == GlobalVariables.RobotType.None)
                {
                    Set_robot_type(GlobalVariables.RobotType.None);
                }
            }
            else
                Robot_Check_connection_time = check_connection_time;
        }

        /// <summary>
        /// Passing true releases the periodic connection thread and false pauses it.
        /// </summary>
        public static void Robot_enable_periodic_communication(bool robot_communication_enable)
        {
            if (robot_communication_enable)
                Robot_connection_thread_pause_event.Set();
            else
                Robot_connection_thread_pause_event.Reset();
        }

        /// <summary>
        /// Same -1/0/other scheme as Robot_check_connection. -1 restores 10000 ms, 0 sends one
        /// keep-alive at once and keeps the interval, and any other value becomes the interval.
        /// </summary>
        public static void Robot_enable_keep_alive(bool connector_keep_alive_enable, int connector_keep_alive_time = -1)
        {
            Robot_connector_keep_alive_enable =  connector_keep_alive_enable;

            if (connector_keep_alive_time == -1)
                Robot_connector_keep_alive_time = ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME;
            else if (connector_keep_alive_time == 0)
                Robot_api.Robot_connector_keep_alive(0);
            else
                Robot_connector_keep_alive_time = connector_keep_alive_time;
        }

        /// <summary>
        /// -1 restores 60000 ms, 0 sends one sleep-counter reset at once without changing the
        /// interval, and any other value becomes the interval.
        /// </summary>
        public static void Robot_reset_sleep_counter(bool reset_sleep_enable, int reset_sleep_time = -1)
        {
            Robot_reset_sleep_counter_enable = reset_sleep_enable;

            if (reset_sleep_time == -1)
                Robot_reset_sleep_counter_time = ROBOT_RESET_SLEEP_COUNTER_DEFAULT_TIME;
            else if (reset_sleep_time == 0)
                Robot_api.Robot_reset_sleep_counter(0);
            else
                Robot_reset_sleep_counter_time = reset_sleep_time;
        }

        /// <summary>
        /// A null telemetry_enable leaves the flag unchanged, so the interval can be changed on its
        /// own. A time of 0 runs one blocking Get_robot_telemetry call, which waits up to 500 ms,
        /// instead of changing the interval.
        /// </summary>
        public static void Robot_enable_telemetry(bool ? telemetry_enable = null, int telemetry_time = -1)
        {
            if(telemetry_enable != null)
                Robot_telemetry_enable = (bool)telemetry_enable;

            if (telemetry_time == -1)
                Robot_telemetry_time = ROBOT_TELEMETRY_DEFAULT_TIME;
            else if (telemetry_time == 0)
                Get_robot_telemetry();
            else
                Robot_telemetry_time = telemetry_time;
        }

        /// <summary>
        /// A time of 0 runs Get_robot_analog_data once, blocking up to 200 ms. -1 restores 200 ms
        /// as the interval.
        /// </summary>
        public static void Robot_enable_analog_data(bool analog_data_enable, int analog_data_time = -1)
        {
            Robot_analog_data_enable = analog_data_enable;

            if (analog_data_time == -1)
                Robot_analog_data_time = ROBOT_ANALOG_DATA_DEFAULT_TIME;
            else if (analog_data_time == 0)
                Get_robot_analog_data();
            else
                Robot_analog_data_time =  analog_data_time;
        }

        /// <summary>
        /// Signalling the background pause event lets a paused background thread see the raised
        /// settings flag. The flag stays raised until a complete Get_robot_settings pass clears it.
        /// </summary>
        public static void Robot_enable_get_settings()
        {
            Robot_get_setting_enable = true;
            Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// Initiate enable/disable debug
        /// </summary>
        public static void Robot_debug_enable(bool robot_get_debug_enable, bool send_bitmap_to_robot = true)
        {
            // Disabling sends a zero bitmap but keeps robot_debug_bitmap, so enabling again
            // resends the last bitmap stored by Set_robot_debug_misc_bitmap. While disconnected,
            // or when send_bitmap_to_robot is false, only the flag changes.
            Robot_get_debug_enable = robot_get_debug_enable;
            if (Robot_info.Is_connected)
            {
                if (send_bitmap_to_robot)
                {
                    if(robot_get_debug_enable)
                        Set_robot_debug_misc_bitmap(robot_debug_bitmap);
                    else
                        Robot_api.Robot_set_debug_misc_bitmap(0, 0);
                }
            }
        }

        /// <summary>
        /// Initiate enable/disable user messages
        /// </summary>
        public static void Robot_get_user_messages_enable(bool? robot_get_user_messages_enable = null, int get_user_messages_time = -1)
        {
            // Here 0 is tested before -1. A time of 0 asks for user messages once and keeps both
            // the interval and, with a null first argument, the flag. -1 restores 5000 ms.
            if (robot_get_user_messages_enable != null)
                Robot_get_messages_enable = (bool)robot_get_user_messages_enable;
            if (get_user_messages_time == 0)
                Robot_api.Robot_get_user_messages();
            else if (get_user_messages_time == -1)
                Robot_get_messages_time = ROBOT_GET_MESSAGES_DEFAULT_TIME;
            else
                Robot_get_messages_time = get_user_messages_time;
        }

        /// <summary>
        /// Reads the cached reply of the eeprom string message without sending a request, so the
        /// result is whatever the most recent string read stored at parameter_id.
        /// </summary>
        public static string Get_robot_eeprom_string_value_by_id(int parameter_id)
        {
            return Response_info[Get_robot_api_message_id("Eeprom_string_get")].api_parameters[parameter_id].parameter_string;
        }

        /// <summary>
        /// Makes up to two attempts through Get_robot_eeprom_parameter_by_index and returns the
        /// value the API stored. It returns -1 when neither attempt got a reply within 200 ms.
        /// </summary>
        public static long Get_robot_eeprom_parameter_value_by_index(short param_index)
        {
            if (Get_robot_eeprom_parameter_by_index(param_index,2))
            {
                return RobotAPI.Requested_eeprom_param_value;
            }
            else
                return -1;
        }

        /// <summary>
        /// Returns false without sending anything when max_retries is 0 or less. On a reply, it
        /// publishes the value together with its name, looked up in Get_robot_eeprom_param_names by
        /// param_index.
        /// </summary>
        private static bool Get_robot_eeprom_parameter_by_index_unlocked(short param_index, int max_retries)
        {
            bool eeprom_response_recived = false;
            // Each attempt resets the event, then sends the request and waits, so a quick reply
            // counts and an earlier one does not.
            while (!eeprom_response_recived && max_retries > 0)
            {
                Robot_api.Eeprom_params_received.Reset();
                Robot_api.Robot_get_eeprom_param(param_index);
                if (Robot_api.Eeprom_params_received.WaitOne(TIME_FOR_ROBOT_RESPONSE))
                {
                    Publish(new Events.EepromParameterResponseEvent(param_index, RobotAPI.Requested_eeprom_param_value, Get_robot_eeprom_param_names()[param_index].ToString()));
                    eeprom_response_recived = true;
                    break;
                }
                max_retries--;
            }
            return eeprom_response_recived;
        }

        /// <summary>
        /// last_param_index is an inclusive id, and -1 asks the robot for it. Returns true only
        /// when every id from first_param_index to that last id has been counted. A negative
        /// max_retries never reaches 0 when decremented, so the loop then ends only when all values
        /// arrive or Robot_info.Is_connected turns false.
        /// </summary>
        private static bool Get_robot_eeprom_parameters_unlocked(bool get_default_params, short first_param_index, short last_param_index, int max_retries, int wait_for_param_recive)
        {
            bool any_params_missing = true;
            short number_of_params_received = 0;
            // Despite its name, this holds the inclusive last id to read. For example,
            // first_param_index 0 and a value of 100 means 101 values are needed.
            short total_number_of_params_received = last_param_index;
            int local_max_retries = max_retries;
            Add_line_to_log_file("Get EEprom Param", "Start");

            //Send get number of eeproms if not revived in last msg
            if (last_param_index == -1)
            {
                // If the count query gets no answer within 500 ms, the largest EepromParameterId
                // value becomes the last id and Number_of_eeproms_in_robot keeps its old value.
                Api_params_returned.Reset();
                Robot_miscellaneous("eeprom_param_id_number", null, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                if (Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    total_number_of_params_received = (short)Response_info[Get_robot_api_message_id("Miscellaneous")].api_parameters[Get_index_of_enum_value("MiscellaneousEepromParameterType", "eeprom_param_number")].parameter;
                    GlobalVariables.Number_of_eeproms_in_robot = total_number_of_params_received;
                }
                else
                {
                    total_number_of_params_received = (short)Get_max_value_of_enum("EepromParameterId");

                }
            }

            // Default values and current values use different message ids, so their replies are
            // read from different Response_info slots.
            int message_type = Get_robot_api_message_id("eeprom_params_get");
            if (get_default_params)
            {
                message_type = Get_robot_api_message_id("eeprom_default_params_get");
            }


            //While did not recived all the eeproms; a robot that went away ends the unlimited retries
            while (number_of_params_received < total_number_of_params_received - first_param_index+1 && local_max_retries != 0 && Robot_info.Is_connected)
            {
                // Requests go out in batches of at most 36 ids: for example from id 0 with 100
                // parameters and 70 already received, last_param is Math.Min(105, 100) = 100.
                short last_param = (short)Math.Min(first_param_index + number_of_params_received + 35, total_number_of_params_received);

                // Reset before each batch request so that only a signal raised after this send
                // ends the wait.
                Robot_api.Eeprom_params_received.Reset();
                Robot_api.Robot_get_eeprom_params(message_type, (short)(first_param_index + number_of_params_received), last_param, get_default_params, false, SHORT_TIME_FOR_ROBOT_RESPONSE);

                Add_line_to_log_file("Get EEprom String", "Get Param Number " + number_of_params_received.ToString());
                //Check if respond was within time
                if (Robot_api.Eeprom_params_received.WaitOne(wait_for_param_recive))
                {
                    //Num of parameters in this respond 
                    int number_of_params = (int)Response_info[message_type].api_parameters[0].parameter;
                    // Over an Http_client link, each answered batch also publishes a progress
                    // event with the batch's last id out of the final id.
                    if (Devices[0].Connection_type == GlobalVariables.ConnectionType.Http_client)
                    {
                        string get_type = get_default_params ? "Get EEprom Default Param: " : "Get EEprom Param: ";
                        Publish(new Events.RemoteAccessEvent(Robot_api.Robot_communication_device.Is_open(), "", 0, "", true, get_type + last_param + '\\' + total_number_of_params_received, total_number_of_params_received, last_param));
                    }

                    // A reply with fewer values than last_param minus the start id (35 for a full
                    // batch) costs one retry, but its values are still stored and counted below.
                    // For example, start 0 and last_param 35 with a 20-value reply costs a retry,
                    // and the next batch starts at id 20.
                    if (number_of_params < last_param - first_param_index - number_of_params_received)
                    {
                        local_max_retries--;
                    }

                    int parameter_index;
                    // Slot 0 of the reply holds the count and slots 1 to n hold values in id order
                    // from the start id. Ids without an entry in Eeprom_param_values are skipped
                    // but still counted as received.
                    for (parameter_index = 0; parameter_index < number_of_params; parameter_index++)
                    {
                        //Param value
                        int parameter_value = (int)Response_info[message_type].api_parameters[parameter_index + 1].parameter;
                        //Find param index in the global representation
                        int param_array_position = GlobalVariables.Eeprom_param_values.FindIndex(x => x.Parameter_id == first_param_index + number_of_params_received + parameter_index);
                        if (param_array_position != -1)
                        {
                            if (get_default_params)
                            {
                                GlobalVariables.Eeprom_param_values[param_array_position].Parameter_default_value = parameter_value;
                            }
                            else
                            {
                                GlobalVariables.Eeprom_param_values[param_array_position].Parameter_value = parameter_value;
                            }
                        }
                    }
                    number_of_params_received += (short)number_of_params;
                }
                else
                {
                    local_max_retries--;
                }
            }

            // The return value is true when every parameter arrived and false when some are
            // missing; Get_robot_settings relies on true meaning complete.
            if (number_of_params_received > total_number_of_params_received - first_param_index)
                any_params_missing = false;
            else
                any_params_missing = true;

            Add_line_to_log_file("Get EEprom String", "Get Param Finish - " + any_params_missing.ToString());

            return !any_params_missing;
        }

        /// <summary>
        /// Reads strings, then default values, then current values, pausing 30 ms between steps;
        /// both parameter reads retry without limit while connected. The three locals are true when
        /// their read was complete, so the settings count as all received only when all three are
        /// true. Otherwise Robot_get_setting_enable stays set. An event is published at the start
        /// and at the end.
        /// </summary>
        private static void Get_robot_settings(int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            // The first event goes out with Received_all_robot_settings false and a final flag of
            // true, before any request is sent.
            GlobalVariables.Received_all_robot_settings = false;
            Publish(new Server.Events.EepromParametersResponseEvent(Response_info, GlobalVariables.Eeprom_param_values, GlobalVariables.Received_all_robot_settings, true, true));
            Thread.Sleep(30);

            //Get eeprom strings
            bool any_strings_missing = Get_robot_eeprom_strings(wait_for_string_recive : wait_for_string_recive);
            Thread.Sleep(30);

            //Get eeprom default params
            bool any_default_params_missing = Get_robot_eeprom_parameters(true, max_retries: -1, wait_for_param_recive: wait_for_param_recive);
            Thread.Sleep(30);

            //Get eeprom params
            bool any_params_missing = Get_robot_eeprom_parameters(false, max_retries: -1, wait_for_param_recive: wait_for_param_recive);
            Thread.Sleep(30);

            //Save default setting to enum
            bool save_fail = Save_user_setting();

            if (any_strings_missing & any_params_missing & any_default_params_missing)
            {
                // This is the only place in this file that clears a settings request raised by
                // Robot_enable_get_settings.
                GlobalVariables.Received_all_robot_settings = true;
                Robot_get_setting_enable = false;
            }
            Publish(new Server.Events.EepromParametersResponseEvent(Response_info, GlobalVariables.Eeprom_param_values, GlobalVariables.Received_all_robot_settings, true, false));
        }

        /// <summary>
        /// Collects the parameters marked Show_param from every debug table entry that matches the
        /// current robot type and debug_type, in table order. Returns an empty list when nothing
        /// matches.
        /// </summary>
        public static List<GlobalVariables.DebugInfoType.DebugParametersType> Get_robot_gebug_enable_parameter(int debug_type)
        {
            var search_result = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => (current_debug_type.Robot_type == Robot_info.Robot_type) && (current_debug_type.Debug_id == debug_type));
            List <GlobalVariables.DebugInfoType.DebugParametersType> debug_parameters = new List<GlobalVariables.DebugInfoType.DebugParametersType>();
            foreach (var debug_data in search_result)
            {
                debug_parameters.AddRange(debug_data.Debug_data.FindAll(debug_param => debug_param.Show_param == true));
            }

            return debug_parameters;
        }

        /// <summary>
        /// The event is published whether or not a reply came within 200 ms. On a timeout, it
        /// carries the values already held in Response_info and Analog_data_dictionary.
        /// </summary>
        private static void Get_robot_analog_data()
        {
            Api_params_returned.Reset();
            Robot_api.Robot_get_analog_data();
            Api_params_returned.WaitOne(TIME_FOR_ROBOT_RESPONSE);
            Publish(new Server.Events.AnalogDataResponseEvent(Response_info, GlobalVariables.Analog_data_dictionary));
        }

        /// <summary>
        /// With send_new_request_to_robot set, up to 10 telemetry reads are tried, each waiting up
        /// to 500 ms, and -1 is returned if all fail; while disconnected, each attempt fails at
        /// once. Without it, the cached telemetry slot is read directly. For example, if the fourth
        /// read succeeds, retry is 3 and the fresh value at index is returned.
        /// </summary>
        public static long Get_robot_telemetry_by_index(int index, bool send_new_request_to_robot = false)
        {
            if (send_new_request_to_robot)
            {
                int retry = 0;
                while(retry < 10 && Get_robot_telemetry()==false)
                    retry++;

                // retry reaches 10 only when all attempts failed, because a success ends the loop
                // with retry at 9 or below.
                if(retry == 10)
                    return -1;
            }

            return Response_info[Get_index_of_enum_value("ApiMessageId", "Telemetry")].api_parameters[index].parameter;
        }

        /// <summary>
        /// Returns false without waiting when the robot is disconnected, and false after 500 ms
        /// when no reply arrives. On a reply, it copies the software test id from the telemetry
        /// values into Robot_info before publishing.
        /// </summary>
        public static bool Get_robot_telemetry()
        {
            if (Robot_info.Is_connected)
            {
                Api_params_returned.Reset();
                Robot_api.Robot_get_telemetry();

                if (Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                {
                    Robot_info.Software_test_id = (int)Response_info[2].api_parameters[GlobalVariables.Telemetry_data_dictionary["software_version_test_id"]].parameter;
                    Publish(new Server.Events.TelemetryResponseEvent(Response_info, GlobalVariables.Telemetry_data_dictionary));

                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// last_string_index is inclusive, and -1 means the largest EepromStringId value. Each id
        /// is requested once and resent up to four more times, so at most five requests go out per
        /// id. The result is true only when every id got a reply carrying its own id while
        /// connected.
        /// </summary>
        private static bool Get_robot_eeprom_strings_unlocked(int first_string_index, int last_string_index, int wait_for_string_recive)
        {
            Add_line_to_log_file("Get EEprom String", "Start");
            bool any_strings_missing = true;

            if (last_string_index == -1)
            {
                last_string_index = Get_max_value_of_enum("EepromStringId");
            }

            for (int index = first_string_index; index <= last_string_index; index++)
            {
                int retry_counter = 4;
                // Reset before each first request so the wait below only counts a signal raised
                // after this send.
                Api_params_returned.Reset();
                Robot_api.Robot_get_eeprom_string(index, false, SHORT_TIME_FOR_ROBOT_RESPONSE);

                Add_line_to_log_file("Get EEprom String", "Get String Number " + index.ToString());
                // The retry loop also runs when a reply arrives for a different string id, so a
                // late answer to an earlier request is not stored as this string. Each retry waits
                // up to wait_for_string_recive.
                // A robot that went away (a lost link, a link switched to another robot) ends the
                // retries, and its strings count as missing.
                while (Robot_info.Is_connected && (!Api_params_returned.WaitOne(wait_for_string_recive) || Robot_api.Received_string_id != index) && retry_counter > 0)
                {
                    Add_line_to_log_file("Get EEprom String", "Get String Number " + index.ToString() + " - Retry");
                    Api_params_returned.Reset();
                    Robot_api.Robot_get_eeprom_string(index, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                    retry_counter--;
                }
                // Over an Http_client link, a progress event is published after each id, whether
                // or not that string arrived.
                if (Devices[0].Connection_type == GlobalVariables.ConnectionType.Http_client)
                {
                    Publish(new Events.RemoteAccessEvent(Robot_api.Robot_communication_device.Is_open(), "", 0, "", true, "Recive EEprom Strings: " + index + '/' + last_string_index, last_string_index, index));
                }
                // A string still missing after four retries makes the whole result false; a reply to
                // the last retry still counts. The loop still goes on to the remaining strings.
                if (Robot_api.Received_string_id != index || !Robot_info.Is_connected)
                    any_strings_missing = false;
            }

            //Copy robot serial number
            Robot_info.Robot_serial_number = Response_info[Get_robot_api_message_id("Eeprom_string_get")].api_parameters[GlobalVariables.Eeprom_string_dictionary["API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER"]].parameter_string;

            Publish(new Server.Events.EepromStringResponseEvent(Response_info, GlobalVariables.Eeprom_string_dictionary, any_strings_missing));

            Add_line_to_log_file("Get EEprom String", "Get String Finish - " + any_strings_missing.ToString());
            return any_strings_missing;

        }

        /// <summary>
        /// Returns the shared Robot_info object itself, which Manager keeps updating, or null while
        /// the robot is disconnected.
        /// </summary>
        public static GlobalVariables.RobotConfigurationInfo Get_robot_info()
        {
            if (Robot_info.Is_connected)
            {
                return Robot_info;
            }
            else
                return null;
        }

        public static int Get_robot_configuration()
        {
            return Robot_info.Robot_configuration;
        }

        public static void Get_robot_debug_misc_bitmap()
        {
            Robot_api.Robot_get_debug_misc_bitmap(0);
        }

        /// <summary>
        /// Resolves the nested ApiMessageId enum of Robot_api's runtime type by its full name, so
        /// the same name can map to different ids for different robot APIs. Enum.Parse throws when
        /// the name is not a member.
        /// </summary>
        public static int Get_robot_api_message_id(string name)
        {
            return ((int)(Enum.Parse(Type.GetType(Robot_api.GetType() + "+ApiMessageId"), name)));
        }

        /// <summary>
        /// Enum.GetName returns null when the value has no member in that enum.
        /// </summary>
        public static string Get_robot_api_message_id(int value)
        {
            return Enum.GetName(Type.GetType(Robot_api.GetType() + "+ApiMessageId"), value);
        }

        public static Dictionary<int, string> Get_robot_eeprom_param_names()
        {
            return Robot_api.Get_eeprom_param_names();
        }

        public static Dictionary<int, string> Get_robot_eeprom_string_names()
        {
            return Robot_api.Get_eeprom_string_names();
        }

        public static Dictionary<int, string> Get_robot_miscellaneous_names()
        {
            return Robot_api.Get_miscellaneous_names();
        }

        public static Dictionary<int, string> Get_robot_api_messages_names()
        {
            return Robot_api.Get_api_messages_names();
        }

        /// <summary>
        /// Lists the member names of the BitNormalType enum that belongs to the given robot type.
        /// Any type other than RS, RC or RX gets an empty list.
        /// </summary>
        public static List<string> Get_robot_bits(GlobalVariables.RobotType robot_type)
        {
            List<string> robot_bits_list = new List<string>();
            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    foreach(RsAPI.BitNormalType bit in Enum.GetValues(typeof(RsAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(bit.ToString());
                    }
                    break;

                case GlobalVariables.RobotType.RC_robot:
                    foreach (RcAPI.BitNormalType bit in Enum.GetValues(typeof(RcAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(bit.ToString());
                    }
                    break;

                case GlobalVariables.RobotType.RX_robot:
                    foreach (RxAPI.BitNormalType bit in Enum.GetValues(typeof(RxAPI.BitNormalType)))
                    {
                        robot_bits_list.Add(bit.ToString());
                    }
                    break;
            }
            return robot_bits_list;
        }

        public static bool Get_robot_debug_enable()
        {
            return Robot_get_debug_enable;
        }

        public static bool Set_robot_eeprom_param(int param_id, uint param_value, bool wait_for_ack = false, int max_waiting_time = 1000)
        {
            return Robot_api.Robot_set_eeprom_param(param_id, param_value, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// After a successful write, the single string is read back with a 1000 ms wait so the
        /// cached string reply matches the robot.
        /// </summary>
        public static bool Set_robot_eeprom_string(int eeprom_string_id, string eeprom_string_value)
        {
            if (Robot_api.Robot_set_eeprom_string(eeprom_string_id, eeprom_string_value))
            {
                Get_robot_eeprom_strings(eeprom_string_id, eeprom_string_id, LONG_TIME_FOR_ROBOT_RESPONSE);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// For an RC robot only, a simulated stop/cancel button press follows the date and time
        /// write after a 200 ms pause.
        /// </summary>
        public static void Set_robot_date_time()
        {
            Robot_api.Set_robot_date_time();
            if(Robot_info.Robot_type == GlobalVariables.RobotType.RC_robot)
            {
                Thread.Sleep(200);
                Robot_fake_button_press((byte)Get_index_of_enum_value("RobotButtonsIndex", "button_stop_cancel"));
            }
        }

        /// <summary>
        /// Each null argument leaves its setting unchanged. start_debug is passed to
        /// Robot_debug_enable with send_bitmap_to_robot false, so it changes only the flag and
        /// sends nothing to the robot.
        /// </summary>
        public static void Set_debug_parameters( bool? start_debug = null, bool? add_debug_timestamp = null, bool? debug_selection_enable = null, bool? debug_graph_enable = null, bool clear_all = false)
        {
            //if has been initiate to false the call to robot fuction supposed to happened in Robot_debug_enable !
            if(start_debug != null)
                Robot_debug_enable((bool)start_debug, false);

            // The timestamp, selection and graph switches live on Robot_api, so they are applied
            // only when a Robot_api exists.
            if (Robot_api != null)
            {
                if (add_debug_timestamp != null)
                    Robot_api.Add_timestamp = (bool)add_debug_timestamp;
                if (debug_selection_enable != null)
                    Robot_api.Debug_selection_enable = (bool)debug_selection_enable;
                if (debug_graph_enable != null)
                    Robot_api.Debug_graph_enable = (bool)debug_graph_enable;
            }

            // Hides every visible debug parameter for the current robot type, whatever its debug
            // id.
            if (clear_all)
            {
                var select_robot_debug_info = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => (current_debug_type.Robot_type == Robot_info.Robot_type) && (current_debug_type.Debug_data.Where(x => x.Show_param == true).Count() != 0));
                foreach (var current_debug_type in select_robot_debug_info)
                {
                    foreach (var current_debug_param in current_debug_type.Debug_data.FindAll(current_param => current_param.Show_param == true))
                    {
                        current_debug_param.Show_param = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each argument is applied only when non-null. The index form writes is_enable into an
        /// existing slot, so index must already lie within Debug_Raw_data_index_filter.
        /// </summary>
        public static void Add_debug_raw_data_filter(string start_with = null, int? index = null, bool? is_enable = null, bool? clear_all = null)
        {
            if(start_with != null)
                Robot_api.Debug_Raw_data_filter = start_with;
            if(index != null)
                Robot_api.Debug_Raw_data_index_filter[(int)index] = (bool)is_enable;
            // Any non-null clear_all, including false, clears the text filter and replaces the
            // index list with an empty one.
            if(clear_all != null)
            {
                Robot_api.Debug_Raw_data_filter = string.Empty;
                Robot_api.Debug_Raw_data_index_filter = new List<bool>();
            }
        }

        /// <summary>
        /// Changes only the first debug entry, for the current robot type and debug_type, that has
        /// a parameter with this name.
        /// </summary>
        public static void Set_robot_gebug_parameter_visibility(int debug_type, string param_name, bool is_enable)
        {
            try
            {
                var robot_debug_info = GlobalVariables.Debug_info_Table.FindAll(current_debug_type => (current_debug_type.Robot_type == Robot_info.Robot_type) && (current_debug_type.Debug_id == debug_type));
                // When no entry has the name, ToList()[0] throws ArgumentOutOfRangeException,
                // which the catch below passes to Catch_exception.
                var debug_type2 = robot_debug_info.Where(current_row => current_row.Debug_data.Find(current_param => current_param.Name == param_name) != null).ToList()[0];
                debug_type2.Debug_data.Find(current_param => current_param.Name == param_name).Show_param = is_enable;
            }
            catch (Exception current_exception)
            {
                Catch_exception(current_exception, "Set_robot_gebug_parameter_visibility", 944);
            }
        }

        /// <summary>
        /// Sends the bitmap and also stores it in robot_debug_bitmap, which Robot_debug_enable
        /// resends when debug is enabled again.
        /// </summary>
        public static void Set_robot_debug_misc_bitmap(uint param_value)
        {
            Robot_api.Robot_set_debug_misc_bitmap(param_value, 0);
            robot_debug_bitmap = param_value;
        }
    }
}
