/*
 * Manages the robot link, the network and database connections, and the start and result routing
 * of robot tests, all through the shared static state of Manager. Connection checks call
 * Robot_lost_connection, which, after repeated failed configuration queries, calls
 * Set_robot_type(None); a later successful match calls Set_robot_type with a real type, which may
 * rebuild Robot_api and re-read settings. Check_network_connection chooses which Database_api the
 * rest of the program uses and loads the station tables through it, under one lock. Test starts
 * set Is_bit_test, which later decides which Testing handler receives results in
 * Test_result_handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using Server.API;
using Server.Events;
using System.Collections.Specialized;
using System.Timers;

namespace Server
{
    public static partial class Manager
    {
        /// <summary>
        /// Retries the robot configuration query until it returns non-zero or
        /// MAX_LOST_CONNECTION_TO_ROBOT attempts are used; each attempt sends one query, or up to
        /// three spaced by 30 ms when robot debug is enabled. An HTTP client link gets a 300 ms
        /// reply wait instead of 150 ms, so one debug attempt over HTTP can take about 3 × 300 + 3
        /// × 30 ms. If no attempt succeeds, loop stays true and the robot is set to None.
        /// </summary>
        public static void Robot_lost_connection()
        {
            // The counter is shared state and starts from zero on every call; Set_robot_type also
            // clears it once a robot is set.
            robot_lost_connection = 0;
            bool loop = true;
            int response_wait_time = 150;
            if (Robot_api.Get_robot_connection_type() == GlobalVariables.ConnectionType.Http_client)
                response_wait_time = 300;

            while (robot_lost_connection < MAX_LOST_CONNECTION_TO_ROBOT && loop)
            {
                robot_lost_connection++;
                Add_line_to_log_file("Robot Lost Connection", "index - " + robot_lost_connection +
                    ", check connection time -" + Robot_Check_connection_time);
                if (Get_robot_debug_enable())
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if ((int)Robot_api.Robot_get_configuration(true, response_wait_time) != 0)
                        {
                            loop = false;
                            // This break leaves only the inner for loop; the while then stops
                            // because loop is false.
                            break;
                        }
                        Thread.Sleep(30);
                    }
                }
                else if ((int)Robot_api.Robot_get_configuration(true, response_wait_time) != 0)
                {
                    loop = false;
                    break;
                }
            }
            // loop is still true only when every attempt failed, so a single successful reply
            // keeps the current robot type.
            if (loop)
                Set_robot_type(GlobalVariables.RobotType.None);
        }

        /// <summary>
        /// Applies a detected robot type to the shared state; the whole body is skipped for a BLE
        /// link. A different mainboard serial or a switch between two real types counts as a new
        /// robot: the API object is rebuilt, the port is remembered, and notifications and settings
        /// are reloaded. A switch to or from None with the same serial only flags a type change.
        /// For example, RS to RC gives robot_changed, None to RS on the same board gives
        /// is_robot_type_change, and RS to RS on the same board gives neither, so no change event
        /// is published.
        /// </summary>
        public static void Set_robot_type(GlobalVariables.RobotType robot_type)
        {
            bool is_robot_type_change = false;
            if (Robot_api.Get_robot_connection_type() != GlobalVariables.ConnectionType.Ble)
            {
                bool robot_changed = false;
                // Both robot_changed branches require a non-None new type, so setting None never
                // rebuilds Robot_api.
                if ((last_mainboard_serial != Robot_info.Mainboard_serial_number && robot_type != GlobalVariables.RobotType.None) || robot_type != Robot_info.Robot_type && robot_type != GlobalVariables.RobotType.None && Robot_info.Robot_type != GlobalVariables.RobotType.None)
                    robot_changed = true;
                else if (robot_type != Robot_info.Robot_type)
                    is_robot_type_change = true;
                if (robot_changed)
                {
                    // The new API object replaces the EEPROM string and parameter tables, so it is
                    // built under the EEPROM read lock: a read still running ends on the tables it
                    // began with, and the next one starts on the new ones.
                    lock (Robot_eeprom_read_lock)
                    switch (robot_type)
                    {
                        case GlobalVariables.RobotType.RS_robot:
                            Robot_api = new RsAPI(Devices[0].Connection_type);
                            break;
                        case GlobalVariables.RobotType.RC_robot:
                            Robot_api = new RcAPI(Devices[0].Connection_type);
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            Robot_api = new RxAPI(Devices[0].Connection_type);
                            break;
                        case GlobalVariables.RobotType.RK_robot:
                            Robot_api = new RkAPI(Devices[0].Connection_type);
                            break;
                        case GlobalVariables.RobotType.None:
                            break;
                    }
                    // Failures while saving the last used port are ignored, so a settings write
                    // error does not stop the robot from being applied.
                    try
                    {
                        Update_setting_last_com();
                    }
                    catch (Exception) { }
                }
                // Setting None marks the robot disconnected, re-enables the port search and
                // publishes an empty EEPROM response so listeners clear their parameter data.
                if (robot_type == GlobalVariables.RobotType.None)
                {
                    Robot_info.Robot_type = GlobalVariables.RobotType.None;
                    Robot_info.Is_connected = false;

                    Search_robot_enable = true;
                    Publish(new EepromParametersResponseEvent(null, null, false, false, true));
                }
                else
                {
                    // The connection check is restarted unless it is already enabled with its
                    // connected-robot period.
                    if (!Robot_connection_enable || Robot_Check_connection_time != ROBOT_CHECK_CONNECTION_ROBOT_CONNECTED_DEFAULT_TIME)
                        Robot_check_connection(true, -1);
                    Robot_info.Robot_type = robot_type;
                    Robot_info.Is_connected = true;
                    robot_lost_connection = 0;

                    Search_robot_enable = false;
                    // The serial is stored only for a real robot, so the comparison above is
                    // always against the last connected board.
                    last_mainboard_serial = Robot_info.Mainboard_serial_number;
                    if (robot_changed)
                    {
                        // A new robot gets its configuration looked up and its notifications
                        // rebuilt before the settings read is enabled.
                        Robot_info.Robot_configuration_recived = Find_robot_configuration();
                        Clear_notification();
                        Check_for_notifications();
                        Robot_enable_get_settings();
                    }
                    // A settings read that a lost link cut short runs again once the robot is back.
                    else if (Robot_get_setting_enable)
                        Robot_enable_get_settings();
                }
                if (is_robot_type_change || robot_changed)
                {
                    Publish(new ConnectedRobotChangeEvent(Robot_info.Robot_type, Devices[0].Connection_type));
                }
                Add_line_to_log_file("Set Robot Type", "Robot type - " + Robot_info.Robot_type.ToString() + ", robot connection state changed - " + is_robot_type_change.ToString() +
                    ", robot_change - " + robot_changed.ToString());
            }
        }

        /// <summary>
        /// Records the client's project type and releases the two pause events, so the connection
        /// thread and anything waiting for the client continue.
        /// </summary>
        public static void Client_up(GlobalVariables.ProjectType project_type, string version)
        {
            Set_project_type(project_type);
            Robot_connection_thread_pause_event.Set();
            Client_up_pause_event.Set();
            Add_line_to_log_file(project_type.ToString() + " Version -", version);
        }
        /// <summary>
        /// The client, the background thread and the connection thread each check the connection;
        /// a check replaces Database_api and reloads the station tables, so one runs at a time,
        /// and the background thread backs the loaded tables up under it too.
        /// </summary>
        private static readonly object Network_connection_check_lock = new object();

        /// <summary>
        /// Public entry point; it holds Network_connection_check_lock for the whole check, so
        /// concurrent callers wait and run one after another.
        /// </summary>
        public static bool Check_network_connection()
        {
            lock (Network_connection_check_lock)
                return Check_network_connection_unlocked();
        }

        /// <summary>
        /// Rebuilds the connection state from scratch: all flags are cleared and Database_api is
        /// reset to a default SqlAPI before any probe. The first reachable HTTP, FTP and SQL entry
        /// in each list wins, and a local database is the fallback when no remote SQL server
        /// answers. The result is published as a ServerPropertiesEvent and true is returned only
        /// when remote files and remote SQL are both reachable.
        /// </summary>
        private static bool Check_network_connection_unlocked()
        {
            Network_connection = false;
            Remote_files_server_connection = false;
            Remote_sql_server_connection = false;
            Local_sql_server_connection = false;
            Work_offline = false;
            string mac_address = string.Empty;
            string message = string.Empty;

            Database_api = new SqlAPI();

            // The FTP timeout grows by 300 on each check while it is at or below the maximum, so
            // it can end up to 300 above MAX_FTP_CONNECTION_TIMEOUT.
            if (Check_ftp_connection_timeout <= MAX_FTP_CONNECTION_TIMEOUT)
                Check_ftp_connection_timeout += 300;

            try
            {
                Http_server_folder_path = string.Empty;
                // Entries are tried in list order and the loop stops at the first success; an
                // empty list leaves the folder path empty.
                foreach (GlobalVariables.HttpParamType Http_dns_path in Http_server_dns_list)
                {
                    if (Check_http_connection(Http_dns_path.Dns_path, Http_dns_path.User_name, Http_dns_path.Password))
                    {
                        Http_server_folder_path = Http_dns_path.Dns_path;
                        message += Http_dns_path.Message;
                        Remote_files_server_connection = true;
                        break;
                    }
                }
                if (!Remote_files_server_connection)
                    message += "Remote server http connection error" + Environment.NewLine;
                Ftp_server_folder_path = string.Empty;
                // The FTP list is probed even after an HTTP success; because the flag is already
                // true, the FTP error line is then not added.
                foreach (GlobalVariables.FtpParamType Ftp_dns_path in Ftp_server_dns_list)
                {
                    if (Check_ftp_connection(Ftp_dns_path.Dns_path, Ftp_dns_path.User_name, Ftp_dns_path.Password))
                    {
                        Ftp_server_folder_path = Ftp_dns_path.Dns_path;
                        message += Ftp_dns_path.Message;
                        Remote_files_server_connection = true;
                        break;
                    }
                }
                if (!Remote_files_server_connection)
                    message += "Remote server ftp connection error" + Environment.NewLine;
            }
            catch (Exception) { Remote_files_server_connection = false; Network_connection = false; }


            try
            {
                foreach (GlobalVariables.SqlParamType x in Sql_server_dns_list)
                {
                    if (Check_sql_connection(x.Dns_path,x.User_name,x.Password,x.Port))
                    {
                        // Database_path is Dns_path and Port joined as strings, and the initial
                        // catalog comes from the local server's Default_db, not from the remote
                        // entry.
                        Database_api = new SqlAPI() {Database_path= x.Dns_path+x.Port,
                            Database_username= x.User_name, Database_password = x.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db
                        };
                        message += x.Message;
                        Remote_sql_server_connection = true;
                        break;
                    }
                }
                if (!Remote_sql_server_connection)
                {
                    message += "SQL connection error" + Environment.NewLine;
                    // The local database is tried only when no remote SQL entry answered, and it
                    // swaps Database_api for an AccessOleDbAPI object.
                    if (Check_local_sql_connection(Local_sql_server_path.Dns_path,
                        Local_sql_server_path.User_name,
                        Local_sql_server_path.Password))
                    {
                        Local_sql_server_connection = true;
                        Database_api = new AccessOleDbAPI() { Database_path = Local_sql_server_path.Dns_path,
                            Database_username = Local_sql_server_path.User_name,
                            Database_password = Local_sql_server_path.Password,
                            Database_initial_catalog = Local_sql_server_path.Default_db
                        };
                    }
                    else
                        message += "SQL Local connection error" + Environment.NewLine;
                }
            }
            catch (Exception) { Remote_sql_server_connection = false; Network_connection = false; }
            try
            {
                // A remote SQL server without a files server loads tables but leaves
                // Network_connection false and Work_offline false.
                if (Remote_files_server_connection && Remote_sql_server_connection)
                    Network_connection = true;
                else if (Local_sql_server_connection)
                {
                    // Offline mode starts the stopwatch used to time a later attempt to renew
                    // network communication.
                    Work_offline = true;
                    Renew_network_communication_stopwatch.Start();
                }
                if (Remote_sql_server_connection || Work_offline)
                {
                    // Tables are read through whichever Database_api was chosen above, remote SQL
                    // or local.
                    Sql_server_get_tables(Database_api);
                }
            }
            catch (Exception exp)
            {
                // A table load failure clears both modes, publishes the state without the message
                // text, and rethrows to the caller after logging.
                Network_connection = false;
                Work_offline = false;
                message += "Get sql table error" + System.Environment.NewLine;
                Catch_exception(exp, "Check_network_connection");
                Publish(new ServerPropertiesEvent(GlobalVariables.Tests_type_table, GlobalVariables.Software_version_table,
                 mac_address, Network_connection, Work_offline));
                throw;
            }
            Add_line_to_log_file("Test Connection", message);
            Publish(new ServerPropertiesEvent(GlobalVariables.Tests_type_table, GlobalVariables.Software_version_table,
                 mac_address, Network_connection, Work_offline, message));
            return Network_connection;
        }

        /// <summary>
        /// Builds the port search list: distinct sorted port names, then the saved recently used
        /// ports moved to the front. The saved list is walked from its end to its start, so its
        /// first entry ends up first. For example, available COM1, COM3, COM5 with saved COM5, COM3
        /// gives COM3, COM1, COM5 after the first pass and COM5, COM3, COM1 at the end.
        /// </summary>
        static void Get_Comport_list()
        {
            Search_robot_com_ports = new List<string>(Robot_api.Robot_communication_device.Get_ports_name()).Distinct().ToList();
            Search_robot_com_ports.Sort();
            if (Properties.Settings.Default.Last_used_com_ports != null)
            {
                for (int i = Properties.Settings.Default.Last_used_com_ports.Count; i > 0; i--)
                {
                    // Saved ports that are not currently available are skipped and stay out of the
                    // list.
                    if (Search_robot_com_ports.Contains(Properties.Settings.Default.Last_used_com_ports[i - 1]))
                    {
                        string value = Search_robot_com_ports[Search_robot_com_ports.IndexOf(Properties.Settings.Default.Last_used_com_ports[i - 1])];
                        Search_robot_com_ports.Remove(Search_robot_com_ports[Search_robot_com_ports.IndexOf(Properties.Settings.Default.Last_used_com_ports[i - 1])]);
                        Search_robot_com_ports.Insert(0, value);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the API object for a device type and stores it in Devices at the index given by
        /// the enum's hash code, which for an enum is its underlying value. The robot is obtained
        /// through RsAPI.Instance while the others are constructed directly; an unlisted device
        /// type changes nothing.
        /// </summary>
        public static void Add_new_device(GlobalVariables.DeviceType deviceType, GlobalVariables.ConnectionType connection_type)
        {
            switch (deviceType)
            {
                case GlobalVariables.DeviceType.Robot:
                    Robot_api = RsAPI.Instance(connection_type);
                    Robot_api.Device_type = GlobalVariables.DeviceType.Robot;
                    Devices[GlobalVariables.DeviceType.Robot.GetHashCode()] = Robot_api;
                    break;
                case GlobalVariables.DeviceType.DockingStation:
                    Docking_station_api = new DockingStationAPI(connection_type);
                    Docking_station_api.Device_type = GlobalVariables.DeviceType.DockingStation;
                    Devices[GlobalVariables.DeviceType.DockingStation.GetHashCode()] = Docking_station_api;
                    break;
                case GlobalVariables.DeviceType.ATE:
                    Ate_api = new AteAPI(connection_type);
                    Ate_api.Device_type = GlobalVariables.DeviceType.ATE;
                    Devices[GlobalVariables.DeviceType.ATE.GetHashCode()] = Ate_api;
                    break;
                case GlobalVariables.DeviceType.Mulitimeter:
                    Multimeter_api = new MultimeterAPI(connection_type);
                    Multimeter_api.Device_type = GlobalVariables.DeviceType.Mulitimeter;
                    Devices[GlobalVariables.DeviceType.Mulitimeter.GetHashCode()] = Multimeter_api;
                    break;
            }
        }
        /// <summary>
        /// Drops the current robot and sets whether a search runs. When search_robot is true, a
        /// null or empty port returns with nothing changed, "Auto" selects an all-ports search, and
        /// any other value restricts the search to that one port. When search_robot is false, the
        /// robot is still marked disconnected and searching is turned off.
        /// </summary>
        public static void Find_robot(bool search_robot, string com_port = null)
        {
            if (search_robot)
            {
                if (com_port == null || com_port == string.Empty)
                {
                    return;
                }
                else if (com_port == "Auto")
                {
                    Saerch_mode = GlobalVariables.SearchRobotComPortMode.all_ports;
                }
                else
                {
                    Saerch_mode = GlobalVariables.SearchRobotComPortMode.singel_port;
                    Search_robot_com_ports = new List<string>() { com_port };
                }
            }
            // The change event reports None over a serial port whatever the previous link was.
            Publish(new ConnectedRobotChangeEvent(GlobalVariables.RobotType.None, GlobalVariables.ConnectionType.Serial_port));
            Robot_info.Is_connected = false;
            Robot_info.Robot_type = GlobalVariables.RobotType.None;
            Search_robot_enable = search_robot;
        }
        /// <summary>
        /// Runs the first exchange with a newly found robot: reads two EEPROM parameters, reads the
        /// first EEPROM strings, then starts the periodic connection, telemetry, sleep, analog and
        /// message timers.
        /// </summary>
        public static void Start_robot_communication()
        {
            Get_robot_eeprom_parameter_by_index((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM"), 2);
            Get_robot_eeprom_parameter_by_index((short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), 2);
            // The debug bitmap is taken from the last requested parameter value, so it must be
            // read right after the DEBUG_MISC_BITMAP request and not after the GSM one.
            robot_debug_bitmap = (uint)RobotAPI.Requested_eeprom_param_value;
            Add_line_to_log_file("Robot Debug Bitmap", robot_debug_bitmap.ToString());

            Robot_debug_enable(false, true);

            // Up to ten attempts, each after a 30 ms pause, with the loop ending on the first
            // successful read; if every attempt fails, startup continues anyway.
            for (int i = 0; i < 10; i++)
            {
                Add_line_to_log_file("GET First EEprom String", i.ToString());
                Thread.Sleep(30);
                if (Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    break;
                }
            }

            telemetry_connection_stopwatch.Start();
            Robot_check_connection(true, -1);
            Robot_reset_sleep_counter(true, 0);
            Robot_api.Robot_get_telemetry();
            check_connection_stopwatch.Start();
            keep_alive_connector_connection_stopwatch.Start();
            analog_reading_connection_stopwatch.Start();
            reset_sleep_counter_stopwatch.Start();
            get_robot_messages_stopwatch.Start();
            Robot_get_user_messages_enable(null, 0);

            // A robot set to None meanwhile (its link switched) is searched again.
            Search_robot_enable = !Robot_info.Is_connected;
            // The debug file name joins the robot serial and the application start time with a
            // dash.
            Debug_file_name = Robot_info.Robot_serial_number + '-' + Start_application_date_time;
            if (Robot_get_debug_enable)
                Robot_debug_enable(true, true);
        }
        /// <summary>
        /// Keeps the saved port list in most-recently-used order with the current port first, and
        /// saves only when it changes. A known port moves to the front; a new port is inserted at
        /// the front, and when the list already holds MAX_PORTS_SETTING_TO_SAVE entries the last
        /// one is dropped. For example, with a maximum of 3 and COM1, COM2, COM3 saved, connecting
        /// on COM4 gives COM4, COM1, COM2.
        /// </summary>
        static void Update_setting_last_com()
        {
            string port_name = Robot_api.Robot_communication_device.Get_port_name();
            if (Properties.Settings.Default.Last_used_com_ports == null || Properties.Settings.Default.Last_used_com_ports.Count == 0)
            {
                // An empty or missing list becomes a one-item list with the current port.
                Properties.Settings.Default.Last_used_com_ports = new StringCollection() { port_name };
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Upgrade();
            }
            else if (Properties.Settings.Default.Last_used_com_ports[0] != port_name)
            {
                if (Properties.Settings.Default.Last_used_com_ports.Contains(port_name))
                {
                    Properties.Settings.Default.Last_used_com_ports.Remove(port_name);
                    Properties.Settings.Default.Last_used_com_ports.Insert(0,port_name);
                }
                else if(Properties.Settings.Default.Last_used_com_ports.Count == GlobalVariables.MAX_PORTS_SETTING_TO_SAVE)
                {
                    Properties.Settings.Default.Last_used_com_ports.Insert(0,port_name);
                    Properties.Settings.Default.Last_used_com_ports.RemoveAt(Properties.Settings.Default.Last_used_com_ports.Count-1);
                }
                else Properties.Settings.Default.Last_used_com_ports.Insert(0, port_name);
               
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Upgrade();
            }
        }

        /// <summary>
        /// Returns the port name currently used by the robot's communication device.
        /// </summary>
        public static string Get_com_setting()
        {
            return Robot_api.Robot_communication_device.Get_port_name();
        }

        /// <summary>
        /// Publishes the available port names so the client can offer them for selection.
        /// </summary>
        public static void Get_all_ports()
        {
            Publish(new ServerSettingEvent() { Server_com_ports = Manager.Robot_api.Robot_communication_device.Get_available_port_names() });
        }
        /// <summary>
        /// Closing also resets the connection thread's pause event, so that thread blocks until the
        /// port is reopened here or Client_up sets the event again.
        /// </summary>
        public static void Close_com_port(bool close)
        {
            if (close)
            {
                Robot_api.Robot_communication_device.Close("Close_com_port");
                Robot_connection_thread_pause_event.Reset();
            }
            else
            {
                Robot_connection_thread_pause_event.Set();
                // Opening is attempted only when the port is not already open; only an
                // access-denied error is shown to the user, and any other open failure is ignored.
                if (!Robot_api.Robot_communication_device.Is_open())
                {
                    try
                    {
                        Robot_api.Robot_communication_device.Open(5, false);
                    }
                    catch (Exception e)
                    {
                        if (e is UnauthorizedAccessException)
                        {
                            Show_user_message("Open Comport", e.Message, null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces Robot_api with a serial-port API for the given type and applies the port to its
        /// device. For None, the existing Robot_api is kept and only its port parameters are
        /// updated.
        /// </summary>
        public static void Set_robot_params(GlobalVariables.RobotType robot_type, string port)
        {
            switch (robot_type)
            {
                case GlobalVariables.RobotType.RS_robot:
                    Robot_api = new RsAPI(GlobalVariables.ConnectionType.Serial_port);
                    break;
                case GlobalVariables.RobotType.RC_robot:
                    Robot_api = new RcAPI(GlobalVariables.ConnectionType.Serial_port);
                    break;
                case GlobalVariables.RobotType.RX_robot:
                    Robot_api = new RxAPI(GlobalVariables.ConnectionType.Serial_port);
                    break;
                case GlobalVariables.RobotType.RK_robot:
                    Robot_api = new RkAPI(GlobalVariables.ConnectionType.Serial_port);
                    break;
                case GlobalVariables.RobotType.None:
                    break;
            }
            Robot_api.Robot_communication_device.Update_port_parameters(port, GlobalVariables.DeviceType.Robot, robot_type);
        }

        /// <summary>
        /// Sets how long the device waits for a reply to the configuration query on the current
        /// Robot_api; a later replacement of Robot_api does not carry this value over.
        /// </summary>
        public static void Set_connect_robot_wating_time(int time)
        {
            Robot_api.Robot_communication_device.Robot_get_configuration_wait_time = time;
        }
        /// <summary>
        /// Is_bit_test is cleared before the test starts, so its results reach the diagnostic
        /// handler in Test_result_handler.
        /// </summary>
        public static async Task Start_test(int test_id)
        {
            Is_bit_test = false;
            Testing.Set_Device_under_test(Robot_api, GlobalVariables.DeviceType.Robot);
            await Testing.Start_test(test_id);
        }


        /// <summary>
        /// Starts a BIT on the robot by test name; the error lists are replaced first, so each BIT
        /// collects only its own messages.
        /// </summary>
        public static void Start_bit_test(byte test_type, string test_name, Dictionary<int, string> param_to_change = null)
        {
            Is_bit_test = true;
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_name, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }
        /// <summary>
        /// Same as the name-based overload, but the test is given by its id.
        /// </summary>
        public static void Start_bit_test(byte test_type, int test_id, Dictionary<int, string> param_to_change = null)
        {
            Is_bit_test = true;
            GlobalVariables.Bit_errors_messages = new List<string>();
            GlobalVariables.Bit_test_errors_bit = new List<int>();
            Robot_api.Robot_start_bit(test_type, test_id, param_to_change, true, LONG_TIME_FOR_ROBOT_RESPONSE, 3);
        }
        public static void User_response_ready(GlobalVariables.DialogsUserButton user_selected_button)
        {
            Testing.User_response_ready(user_selected_button);
        }
        /// <summary>
        /// Routes a result to the handler that matches the most recently started kind of test.
        /// </summary>
        public static void Test_result_handler(int bit_test_id, List<string> output_names,
            List<string> output_values, long bit_errors, long bit_warnings, bool smart_test)
        {
            if (Is_bit_test)
                Testing.Bit_result_handler(bit_test_id, output_names, output_values, bit_errors, bit_warnings);
            else
                Testing.Diagnostic_bit_result_handler(bit_errors, bit_warnings, smart_test);
        }

        /// <summary>
        /// Publishes the input parameters of every table entry that matches the connected robot's
        /// type and the test id, as two parallel lists of names and values.
        /// </summary>
        public static void Get_bit_test_input_params(int test_type)
        {
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            foreach (GlobalVariables.BitTestInputParam param in GlobalVariables.Bit_input_params_table)
            {
                if (param.robot_type == (int)Robot_info.Robot_type && param.test_id == test_type)
                {
                    foreach (GlobalVariables.BitTestInputParam.InputParam p in param.input_params)
                    {
                        names.Add(p.param_name);
                        values.Add(p.param_value.ToString());
                    }
                }
            }
            Publish(new BitTestInputsEvent(names, values));
        }
        /// <summary>
        /// Same lookup for a given robot type, returned as a dictionary; a parameter name repeated
        /// across matching entries makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, string> Get_bit_test_input_params(int test_type, GlobalVariables.RobotType robot_type)
        {
            Dictionary<string, string> input_params = new Dictionary<string, string>();
            foreach (GlobalVariables.BitTestInputParam param in GlobalVariables.Bit_input_params_table)
            {
                if (param.robot_type == (int)robot_type && param.test_id == test_type)
                {
                    foreach (GlobalVariables.BitTestInputParam.InputParam p in param.input_params)
                    {
                        input_params.Add(p.param_name, p.param_value.ToString());
                    }
                }
            }
            return input_params;
        }
        /// <summary>
        /// Converts the BIT test name to its index in the BitNormalNumber enum and uses the numeric
        /// overload.
        /// </summary>
        public static List<string> Get_bit_error_messages(string bit_test_type, GlobalVariables.RobotType robot_type, long error_number)
        {
            int test_id = Get_index_of_enum_value("BitNormalNumber", bit_test_type);
            return Get_bit_error_messages(test_id, robot_type, error_number);
        }
        /// <summary>
        /// Returns the message of each set bit in error_number that has a table entry for this test
        /// and robot type, in bit order. Only bits 0 to 31 are examined; for example, 0x5 sets bits
        /// 0 and 2 and returns up to two messages, and set bits with no entry are skipped. A bit
        /// number repeated in the table makes Dictionary.Add throw.
        /// </summary>
        public static List<string> Get_bit_error_messages(int bit_test_id, GlobalVariables.RobotType robot_type, long error_number)
        {
            long mask = 0x00000001;
            int len = 32;
            Dictionary<int, string> records = new Dictionary<int, string>();
            List<string> errors_list = new List<string>();
            foreach (GlobalVariables.BitTestErrorMessage msg in GlobalVariables.Bit_error_messages_table)
            {
                if (msg.test_id == bit_test_id && msg.robot_type == (int)robot_type)
                {
                    records.Add(msg.error_bit_number, msg.message);
                }
            }
            for (int i = 0; i < len; i++)
            {
                if ((error_number & mask) != 0)
                {
                    if (records.ContainsKey(i))
                    {
                        errors_list.Add(records[i]);
                    }
                }
                mask = mask << 1;
            }
            return errors_list;
        }
        /// <summary>
        /// Records the failure text if a BIT error list exists and clears Wait_for_bit_result, so
        /// code waiting on that flag stops waiting.
        /// </summary>
        public static void Stop_test_by_system_failure(string system_failure)
        {
            if (GlobalVariables.Bit_errors_messages != null)
                GlobalVariables.Bit_errors_messages.Add(system_failure);
            Wait_for_bit_result = false;
        }

        /// <summary>
        /// Marks the running test canceled first, so cancellation holds even if sending the stop to
        /// the robot fails; exceptions are logged and not rethrown.
        /// </summary>
        public static void Cancel_diagnostic_proccess(bool send_stop_to_robot = true)
        {
            try
            {
                Testing.Test_canceled = true;
                if (send_stop_to_robot)
                {
                    // The stop button differs per robot type and is looked up by name in the
                    // matching enum; other types use the fixed index 50.
                    byte button_index;
                    switch (Robot_info.Robot_type)
                    {
                        case GlobalVariables.RobotType.RC_robot:
                            button_index = (byte)Get_index_of_enum_value("RobotButtonsIndex", "button_stop_cancel");
                            break;
                        case GlobalVariables.RobotType.RS_robot:
                            button_index = (byte)Get_index_of_enum_value("MenuButtonsIndex", "button_cancel");
                            break;
                        case GlobalVariables.RobotType.RX_robot:
                            button_index = (byte)Get_index_of_enum_value("RobotButtonsIndex", "button_stop");
                            break;
                        default:
                            button_index = 50;
                            break;
                    }
                    Robot_fake_button_press(button_index);
                    // An RX robot also gets an automatic operation request with a single zero
                    // byte, sent 400 ms after the button press.
                    if (Robot_info.Robot_type == GlobalVariables.RobotType.RX_robot)
                    {
                        Thread.Sleep(400);
                        Robot_api.Robot_automatic_operation(new List<byte> { 0 });
                    }
                }
            }
            catch (Exception exp)
            {
                Catch_exception(exp, "Cancel_diagnostic_proccess");
            }
        }
    }
}
