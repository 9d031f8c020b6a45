/*
 * Configures the server for one project type and coordinates the robot link, software updates,
 * settings files, dealer branding and user notifications, with every outward signal raised as an
 * event through Publish. Set_project_type must run first, because it fills the server lists, the
 * local folder path and the table loaders that the other methods read; the file methods build
 * their paths from Application_local_folder_path. Remote_access moves the first device between the
 * serial port and the HTTP client, and it suspends or restores robot search, keep-alive and the
 * sleep counter around that switch. Software update checks walk the shared software version table
 * and record the chosen image's CRC and download path on Robot_info. Notifications are
 * deduplicated against shared message lists until Clear_notification resets them.
 */
namespace Server
{
    #region Using Directives.

    using Server.API;
    using Server.Events;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    #endregion Using Directives.

    public static partial class Manager
    {
        /// <summary>
        /// Rebuilds every project-dependent list from empty, so a second call replaces the earlier
        /// setup instead of adding to it. Each case adds a main server first and then two backup
        /// lines, each with its own status text. Each Db_tables entry pairs a database and a table
        /// with a handler that receives that table's data; the debug-parameters entry also names
        /// three columns. Only the Robotools case fills the HTTP, FTP and download-folder lists;
        /// Robotest and Devtools add SQL servers and tables only. A project type with no case keeps
        /// empty lists, an empty folder path and the blank local SQL entry.
        /// </summary>
        public static void Set_project_type(GlobalVariables.ProjectType project_type)
        {
            Project_type = project_type;
            Db_tables = new List<GlobalVariables.DbTablesType>();
            Http_server_dns_list = new List<GlobalVariables.HttpParamType>();
            Ftp_server_dns_list = new List<GlobalVariables.FtpParamType>();
            Sql_server_dns_list = new List<GlobalVariables.SqlParamType>();
            // Gives the local SQL entry a non-null blank value, so a project type with no case
            // below still has an object to read.
            Local_sql_server_path = new GlobalVariables.SqlParamType(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty);
            Folders_to_download_from_remote_server = new List<string>();
            
            Application_local_folder_path = String.Empty;
            switch (project_type)
            {
                case GlobalVariables.ProjectType.Robotools:
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://fs-main.example/rt/Files/", "Remote Server HTTP Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://fs-backup1.example/rt/Files/", "Remote Server HTTP Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Http_server_dns_list.Add(new GlobalVariables.HttpParamType("http://fs-backup2.example/rt/Files/", "Remote Server HTTP Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://fs-main.example:2120/Files/", "Remote Server FTP Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://fs-backup1.example:2120/Files/", "Remote Server FTP Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Ftp_server_dns_list.Add(new GlobalVariables.FtpParamType("ftp://fs-backup2.example:2120/Files/", "Remote Server FTP Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>"));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-main.example", "SQL Connection OK" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup1.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup2.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Local_sql_server_path = new GlobalVariables.SqlParamType(GlobalVariables.LOCAL_ROBOTOOLS_SQL_SERVER_PATH, String.Empty, "<SERVER_USER>", "<SERVER_PASSWORD>", "", GlobalVariables.SQL_SERVER_ROBOTOOLS);
                    Application_local_folder_path = GlobalVariables.ROBOTOOLS_LOCAL_FOLDER;

                    // Removing the last character strips the trailing separator, so "Test
                    // Images/" becomes "Test Images". The stored folder names never end in a
                    // separator.
                    Folders_to_download_from_remote_server.Add(GlobalVariables.TESTS_IMAGES_FOLDER_NAME.Remove(GlobalVariables.TESTS_IMAGES_FOLDER_NAME.Length - 1));
                    Folders_to_download_from_remote_server.Add(GlobalVariables.SOFTWARE_VERSIONS_FOLDER_NAME.Remove(GlobalVariables.SOFTWARE_VERSIONS_FOLDER_NAME.Length - 1));
                    Folders_to_download_from_remote_server.Add(GlobalVariables.BUTTONS_ICON_FOLDER_NAME.Remove(GlobalVariables.BUTTONS_ICON_FOLDER_NAME.Length - 1));

                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_PRODUCT_LINE_DATABASE, GlobalVariables.SQL_SERVER_TABLE_NAME_MODEL, (data) => { Insert_model_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS, (data) => { Insert_software_versions_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_DEBUG_PARAMETERS, (data) => { Insert_debug_info_table_to_list(data); }, new List<string> { "Debug Type", "Row Prefix", "Debug Row Number" }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_TYPES, (data) => { Insert_tests_type_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_COMMANDS, (data) => { Insert_test_commands_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_RESULTS, (data) => { Insert_test_results_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_INPUT_PARAM, (data) => { Insert_bit_input_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_OUTPUT_PARAM_NAME, (data) => { Insert_bit_output_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_ERROR_MESSAGES, (data) => { Insert_bit_error_messages_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_ROBOT_MESSAGES, (data) => { Insert_robot_user_messages_table_to_list(data); }));
                    break;
                case GlobalVariables.ProjectType.Robotest:
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-main.example", "SQL connection error" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTESTS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup1.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup2.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Local_sql_server_path = new GlobalVariables.SqlParamType(GlobalVariables.LOCAL_ROBOTESTS_SQL_SERVER_PATH, String.Empty, "<SERVER_USER>", "<SERVER_PASSWORD>", "", GlobalVariables.SQL_SERVER_ROBOTESTS);
                    Application_local_folder_path = GlobalVariables.ROBOTESTS_LOCAL_FOLDER;

                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTESTS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_TYPES, (data) => { Insert_tests_type_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTESTS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_COMMANDS, (data) => { Insert_test_commands_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTESTS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_RESULTS, (data) => { Insert_test_results_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTESTS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_DEVICES, (data) => { Insert_test_devices_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS, (data) => { Insert_software_versions_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_INPUT_PARAM, (data) => { Insert_bit_input_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_OUTPUT_PARAM_NAME, (data) => { Insert_bit_output_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_ERROR_MESSAGES, (data) => { Insert_bit_error_messages_table_to_list(data); }));
                    break;
                case GlobalVariables.ProjectType.Devtools:
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-main.example", "SQL connection error" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTESTS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup1.example", "SQL Connection Forword to Backup Line 1" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Sql_server_dns_list.Add(new GlobalVariables.SqlParamType("sql-backup2.example", "SQL Connection Forword to Backup Line 2" + Environment.NewLine, "<SERVER_USER>", "<SERVER_PASSWORD>", GlobalVariables.SQL_SERVER_PORT, GlobalVariables.SQL_SERVER_ROBOTOOLS));
                    Local_sql_server_path = new GlobalVariables.SqlParamType(GlobalVariables.LOCAL_RNDTOOLS_SQL_SERVER_PATH, String.Empty, "<SERVER_USER>", "<SERVER_PASSWORD>", "", GlobalVariables.SQL_SERVER_RNDTOOLS);

                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_ROBOTOOLS, GlobalVariables.SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS, (data) => { Insert_software_versions_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_INPUT_PARAM, (data) => { Insert_bit_input_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_OUTPUT_PARAM_NAME, (data) => { Insert_bit_output_param_table_to_list(data); }));
                    Db_tables.Add(new GlobalVariables.DbTablesType(GlobalVariables.SQL_SERVER_SMART_BITS, GlobalVariables.SQL_SERVER_TABLE_NAME_TEST_ERROR_MESSAGES, (data) => { Insert_bit_error_messages_table_to_list(data); }));
                    Application_local_folder_path = GlobalVariables.RNDTOOLS_LOCAL_FOLDER;
                    break;
            }
        }

        /// <summary>
        /// Called with true, it switches the first device from the serial port to the HTTP client
        /// and opens a remote session for the given robot serial and station. Called with false, it
        /// closes the link and restores serial-port operation. The method is async void, so callers
        /// cannot await it, and its failure paths call it again with false to undo the switch.
        /// </summary>
        public static async void Remote_access(bool start_connection, string robot_serial, string station_name)
        {
            if (start_connection)
            {
				#region Remote Access

				// Robot search, keep-alive and sleep-counter resets are stopped before the port
				// changes hands, so they do not touch the link while it is being replaced; the
				// false branch turns all three back on.
				Search_robot_enable = false;
                Robot_enable_keep_alive(false);
                Robot_reset_sleep_counter(false);
                if (Robot_api.Robot_communication_device.Is_open())
                    Robot_api.Robot_communication_device.Close("Remote_access");
                Devices[0].Connection_type = GlobalVariables.ConnectionType.Http_client;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                // Waits one long robot-response interval after the connection type changes, before
                // the input is checked or the HTTP link is opened.
                await Task.Delay(LONG_TIME_FOR_ROBOT_RESPONSE);
                if (robot_serial == String.Empty || station_name == String.Empty)
                {
                    Show_user_message("Remote Access", "Please enter a vaild robot serial and station name");
                    // Back to the serial port, as when the session ends.
                    Remote_access(false, robot_serial, station_name);
                    return;
                }

                // The session id saved from the last successful session is sent with the
                // connection request; after a successful open it is replaced by the id the client
                // reports.
                var session_id = Properties.Settings.Default.Remote_access_session_id;
                Add_line_to_log_file("Remote Access", "Robot Serial: " + robot_serial + ", station: " + station_name + ", session id: " + session_id + ", server type: " + ((HttpClientDevice)Robot_api.Robot_communication_device).Get_http_server_type().ToString());
                Robot_api.Robot_communication_device.Update_port_parameters(robot_serial, station_name, session_id, true);
                if (Robot_api.Robot_communication_device.Open())
                {
                    Properties.Settings.Default.Remote_access_robot_serial_number = robot_serial;
                    Properties.Settings.Default.Remote_access_session_id = ((HttpClientDevice)Robot_api.Robot_communication_device).Get_Session_id();
                    Properties.Settings.Default.Remote_access_staion_name = station_name;

                    // Save writes the new serial, session and station to the user settings. The
                    // session id published below is the one the client reports.
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();

                    Publish(new RemoteAccessEvent(true, station_name, ((HttpClientDevice)Robot_api.Robot_communication_device).Get_Session_id(), robot_serial, false, "", 0, 0));
                    await Task.Delay(SHORT_TIME_FOR_ROBOT_RESPONSE);
                }
                else
                {
                    // On a failed open the device entry goes back to the serial port type, and a
                    // failure event is published with the same serial and station; then the
                    // station goes back to the serial port as when the session ends.
                    Devices[0].Connection_type = GlobalVariables.ConnectionType.Serial_port;
                    Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                    Publish(new RemoteAccessEvent(false, station_name, Properties.Settings.Default.Remote_access_session_id, robot_serial, false, "", 0, 0));
                    Remote_access(false, robot_serial, station_name);
                }
                // Reached after both success and failure; on failure the nested call with false
                // has already set this flag to true.
                Search_robot_enable = true;

				#endregion Remote Access
			}
            else
            {
                // Ends the session in the reverse order of the start: it closes the link, returns
                // the first device to the serial port, turns keep-alive and sleep-counter resets
                // back on, and clears the robot type so the robot has to be found again.
                Robot_api.Robot_communication_device.Close("Remote_access");
                Devices[0].Connection_type = GlobalVariables.ConnectionType.Serial_port;
                Robot_api.Set_Connection_Type(Devices[0].Connection_type);
                Robot_enable_keep_alive(true);
                Robot_reset_sleep_counter(true);
                Set_robot_type(GlobalVariables.RobotType.None);
                Search_robot_enable = true;
            }
        }

        /// <summary>
        /// Hands the three settings to the HTTP client unchanged, including the -1 defaults. The
        /// cast needs the communication device to be an HttpClientDevice; otherwise it throws
        /// InvalidCastException.
        /// </summary>
        public static void Set_incoming_timer_interval(int http_server_type = -1, int robot_get_configuration_wait_time = -1, int pull_data_interval = -1) => ((HttpClientDevice)Robot_api.Robot_communication_device).Set_client_setting(http_server_type, robot_get_configuration_wait_time, pull_data_interval);

        /// <summary>
        /// Returns true as soon as any one criterion is met: the robot's configuration is in the
        /// list, the release matches (with no test version given, or the given test version is at
        /// most the robot's), or the given API version is at most the robot's. For example,
        /// configurations [3, 5] with robot configuration 5 returns true whatever the other
        /// arguments are. A null software_version or api_version never matches, because comparisons
        /// with a null nullable are false.
        /// </summary>
        public static bool Check_robot_validation(List<int> configurations = null, int? software_version = null, int? software_test_version = null, int? api_version = null)
        {
            bool rt = false;

            if (configurations != null)
            {
                foreach (int i in configurations)
                {
                    if (i == Robot_info.Robot_configuration)
                        rt = true;
                }
            }
            if (software_version == Robot_info.Software_release_id)
            {
                if (software_test_version == null)
                    rt = true;

                if (software_test_version <= Robot_info.Software_test_id)
                    rt = true;
            }
            if (api_version <= Robot_info.Api_version)
                rt = true;

            return rt;
        }

        /// <summary>
        /// Runs the same decision as Get_Software_Update_Event and publishes its result instead of
        /// returning it.
        /// </summary>
        public static void Check_for_software_update(string selected_esb = null)
        {
            Publish(Get_Software_Update_Event(selected_esb));
        }

        /// <summary>
        /// Decides whether an update is available and, when it is, stores the image's ROM CRC and
        /// its full HTTP path on Robot_info before returning the event. The checks run in this
        /// order: an empty or missing version table fails first, a connected robot is matched by
        /// release or by mainboard, a selected ESB is matched for a manual update, and anything
        /// else returns a retry message. The version string in the event is "release.test", such as
        /// "12.6".
        /// </summary>
        static SoftwareUpdatesEvent Get_Software_Update_Event(string selected_esb = null)
        {
            if (GlobalVariables.Software_version_table == null || GlobalVariables.Software_version_table.Count == 0)
                return new SoftwareUpdatesEvent(true, false, "there is no Connection to the sql server or local DB", "");

            // Check incoming release.
            else if (Robot_info.Is_connected)
            {
                // A mainboard version of 0 selects matching by release. The first table entry with
                // the robot's release decides the result: it offers an update when the test ids
                // differ and no update otherwise. For example, a robot at 12.4 and an entry for
                // 12.6 give an update to "12.6". If no entry has the robot's release, the result
                // is "Unknown path".
                if (Robot_info.Mainboard_version == 0)
                {
                    foreach (GlobalVariables.SoftwareVerions i in GlobalVariables.Software_version_table)
                    {
                        if (Robot_info.Software_release_id == i.software_version_release_id)
                        {
                            if (Robot_info.Software_release_id != i.software_version_release_id || (Robot_info.Software_release_id == i.software_version_release_id && Robot_info.Software_test_id != i.software_version_test_id))
                            {
                                Robot_info.Rom_crc = i.Rom_crc;
                                Robot_info.Software_update_version_path = Http_server_folder_path + i.Software_version_path;
                                return new SoftwareUpdatesEvent(false, true, "", i.software_version_release_id + "." + i.software_version_test_id);
                            }
                            return new SoftwareUpdatesEvent(false, false, "", "");
                        }
                    }
                    return new SoftwareUpdatesEvent(true, false, "Unknown path", "");
                }
                else
                {
                    string log_info = String.Empty;
                    // With a network connection, the robot's mainboard details are reported before
                    // matching. The serial must be non-empty and contain only letters, digits and
                    // spaces, and the mainboard serial must be non-empty. Otherwise log_info
                    // records which check failed, and that text is passed into every event
                    // returned below.
                    if (Network_connection)
                    {
                        var r = new System.Text.RegularExpressions.Regex("^[a-zA-Z0-9 ]*$");
                        if (Robot_info.Robot_serial_number != String.Empty && r.IsMatch(Robot_info.Robot_serial_number) && Robot_info.Mainboard_serial_number != string.Empty)
                            log_info = API.PriorityAPI.Update_priority_mainboard_version(Robot_info.Robot_serial_number, (int)Robot_info.Robot_type, Robot_info.Mainboard_serial_number, Robot_info.Mainboard_version);
                        else if (Robot_info.Robot_serial_number == String.Empty || !r.IsMatch(Robot_info.Robot_serial_number))
                            log_info += "Invalid Robot Serial Number";
                        else
                            log_info += "Invalid Mainboard Serial Number";
                    }

                    // Only entries for the robot's type are considered, and the comparisons are by
                    // numeric value. The first entry that lists the robot's mainboard version
                    // decides the result. If none does, the result is "Unsupported Mainboard
                    // Version" with the log text appended.
                    foreach (GlobalVariables.SoftwareVerions i in GlobalVariables.Software_version_table)
                    {
                        if (Robot_info.Robot_type.GetHashCode() == i.Robot_type)
                        {
                            foreach (int j in i.Mainboard_versions)
                            {
                                if (Robot_info.Mainboard_version.GetHashCode() == j)
                                {
                                    // When the robot's test id is 255, only a different release
                                    // triggers an update. For example, a robot at release 12 with
                                    // test id 255 and an entry for 12.3 fail both conditions, so
                                    // only the CRC is stored and no update is offered.
                                    if (Robot_info.Software_test_id == 255 && Robot_info.Software_release_id != i.software_version_release_id)
                                    {
                                        Robot_info.Rom_crc = i.Rom_crc;
                                        Robot_info.Software_update_version_path = Http_server_folder_path + i.Software_version_path;
                                        return new SoftwareUpdatesEvent(false, true, log_info, i.software_version_release_id + "." + i.software_version_test_id);
                                    }
                                    else if (Robot_info.Software_release_id != i.software_version_release_id || (Robot_info.Software_release_id == i.software_version_release_id && Robot_info.Software_test_id != 255 && Robot_info.Software_test_id != i.software_version_test_id))
                                    {
                                        Robot_info.Rom_crc = i.Rom_crc;
                                        Robot_info.Software_update_version_path = Http_server_folder_path + i.Software_version_path;
                                        return new SoftwareUpdatesEvent(false, true, log_info, i.software_version_release_id + "." + i.software_version_test_id);
                                    }
                                    // Even when no update is needed, the entry's CRC is stored on
                                    // Robot_info.
                                    Robot_info.Rom_crc = i.Rom_crc;
                                    return new SoftwareUpdatesEvent(false, false, log_info, "");
                                }
                            }
                        }
                    }
                    return new SoftwareUpdatesEvent(true, false, "Unsupported Mainboard Version" + Environment.NewLine + log_info, "");
                }
            }
            // Check manual update
            else if (selected_esb != null)
            {
                // The first table entry whose ESB list contains the selected value is used; later
                // entries with the same ESB are never reached.
                foreach (GlobalVariables.SoftwareVerions i in GlobalVariables.Software_version_table)
                {
                    foreach (string j in i.esb)
                    {
                        if (selected_esb == j)
                        {
                            Robot_info.Rom_crc = i.Rom_crc;
                            Robot_info.Software_update_version_path = Http_server_folder_path + i.Software_version_path;
                            return new SoftwareUpdatesEvent(false, true, "", i.software_version_release_id + "." + i.software_version_test_id);
                        }
                    }
                }
                return new SoftwareUpdatesEvent(true, false, "Invalid ESB", "");
            }
            else
            {
                return new SoftwareUpdatesEvent(true, false, "Proccess has failed, Try again.", "");
            }
        }

        #region Eeprom Functions

        /// <summary>
        /// Reads three lines of "key=value" text and keeps only the part after the first '='. The
        /// first two values are parsed as booleans, so "x=True" gives true. The third line may be
        /// empty, which leaves the log text empty. Fewer than three lines, a line without '=' or a
        /// non-boolean value throws.
        /// </summary>
        static SoftwareUpdatesEvent Analize_software_update_result(List<string> result)
        {
            bool bool_rt = bool.Parse(result[0].Split('=')[1]);
            bool update_needed = bool.Parse(result[1].Split('=')[1]);
            string log_of_update = String.Empty;
            if (result[2] != String.Empty)
                log_of_update = result[2].Split('=')[1];
            return new SoftwareUpdatesEvent(bool_rt, update_needed, log_of_update, "");
        }

        /// <summary>
        /// Writes one CSV row per EEPROM parameter (id, name, default, current value) to a file in
        /// Temp named after the robot serial and the current second. For example, serial "R12"
        /// gives "R12 - 2024.01.31_14.05.09.csv" under Temp/. AppendAllText creates the file, or
        /// appends to it if two saves land in the same second. Any exception is logged and returns
        /// false.
        /// </summary>
        public static bool Save_robot_eeprom_to_file()
        {
            try
            {
                string full_file_path = Application_local_folder_path + @"Temp/" + Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string data = string.Empty;

                foreach (GlobalVariables.APIEepromParameterType i in GlobalVariables.Eeprom_param_values)
                {
                    data += i.Parameter_id + "," + i.Parameter_name + "," + i.Parameter_default_value + "," + i.Parameter_value + Environment.NewLine;
                }
                File.AppendAllText(full_file_path, data);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the same naming scheme as the EEPROM export but writes to the User Settings folder,
        /// with rows of index, name and value. Load_robot_settings reads column 0 as the index and
        /// column 2 as the value, so the two methods must keep this column order together.
        /// </summary>
        public static bool Save_robot_setting()
        {
            try
            {
                string full_file_path = Application_local_folder_path + "User Settings/" + Robot_info.Robot_serial_number + " - " + DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + ".csv";
                string data = string.Empty;
                foreach (GlobalVariables.UserSettingType i in GlobalVariables.User_settings_dictionary)
                {
                    data += i.Param_index + "," + i.Param_name + "," + i.Param_value + Environment.NewLine;
                }
                File.AppendAllText(full_file_path, data);
                return true;
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                return false;
            }
        }

        /// <summary>
        /// Lists the saved settings files whose names start with the robot serial, and maps each
        /// one to its full path. With get_dates_only the key is just the timestamp part; otherwise
        /// it is the file name without ".csv". GetFiles throws if the User Settings folder does not
        /// exist; this method does not catch that.
        /// </summary>
        public static Dictionary<string, string> Get_robot_settings_List(bool get_dates_only = true)
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            DirectoryInfo dir = new DirectoryInfo(Application_local_folder_path + "User Settings/");
            FileInfo[] fileInfos = dir.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                if (fileInfo.Name.StartsWith(Robot_info.Robot_serial_number))
                {
                    if (get_dates_only)
                        list.Add(fileInfo.Name.Replace(Robot_info.Robot_serial_number + " - ", "").Replace(".csv", ""), Application_local_folder_path + "User Settings/" + fileInfo.Name);
                    else
                        list.Add(fileInfo.Name.Replace(".csv", ""), Application_local_folder_path + "User Settings/" + fileInfo.Name);
                }
            }
            return list;
        }

        /// <summary>
        /// With no path, it loads the file that comes last when the settings list is enumerated. An
        /// empty list makes Last() throw, and the catch then publishes a failed load. Each line is
        /// written back as one EEPROM parameter. A field that does not parse becomes 0, so
        /// "17,Speed,40" writes 40 to parameter 17, while a malformed value writes 0.
        /// </summary>
        public static void Load_robot_settings(string path = null)
        {
            try
            {
                if (path == null)
                {
                    path = Get_robot_settings_List().Last().Value;
                }

                using var stream = new StreamReader(File.OpenRead(path));
                int attempts = 3;
                while (!stream.EndOfStream)
                {
                    var line = stream.ReadLine();
                    int.TryParse(line.Split(',')[0], out int param_index);
                    int.TryParse(line.Split(',')[2], out int value);
                    // Each parameter is tried up to three times. On the third failure, a failed
                    // result is published and the method returns, so the rest of the file is not
                    // written and parameters already written stay changed.
                    for (int i = 1; i <= attempts; i++)
                    {
                        if (!Set_robot_eeprom_param(param_index, (uint)value))
                        {
                            if (i == attempts)
                            {
                                Publish(new LoadSettingsResultEvent(false));
                                return;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                Publish(new LoadSettingsResultEvent(true));
            }
            catch (Exception ex)
            {
                Catch_exception(ex);
                Publish(new LoadSettingsResultEvent(false));
            }
        }

        #endregion Eeprom Functions

        /// <summary>
        /// Every event from this class goes through this single point to the shared publisher
        /// instance.
        /// </summary>
        public static void Publish(BaseEventArgs base_event) => Publisher.Instance.Publish(base_event);

        /// <summary>
        /// Replaces the dealer information with a new object whose logo is the built-in icon path.
        /// </summary>
        static void Load_dealer_info()
        {
            Dealer_info = new GlobalVariables.DealerInfoType();
            Dealer_info.Logo_image_path = "/Icons/Veltevex Logo.png";
        }

        /// <summary>
        /// Only Is_set changes anything. It copies the logo into Company Settings unless a file
        /// with that name is already there, records the caller's source path (not the copy) as the
        /// logo, and saves it to the user settings. Any other value returns before the settings are
        /// saved.
        /// </summary>
        public static void Set_dealer_info(GlobalVariables.DealerDetails dealer_detail, string dealer_logo_path)
        {
            switch (dealer_detail)
            {
                case GlobalVariables.DealerDetails.Is_set:
                    string logo_file_name = Path.GetFileName(dealer_logo_path);
                    if (logo_file_name != string.Empty && !File.Exists(Application_local_folder_path + @"Company Settings/" + logo_file_name))
                        File.Copy(dealer_logo_path, Application_local_folder_path + @"Company Settings/" + logo_file_name);
                    Dealer_info.Logo_image_path = dealer_logo_path;
                    Properties.Settings.Default.Dealer_logo_image_path = dealer_logo_path;
                    break;
                default:
                    return;
            }

            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        public static GlobalVariables.DealerInfoType Get_dealer_info() => Dealer_info;
        
        /// <summary>
        /// The compiler fills sender_id with the caller's member name, so a call from
        /// Load_robot_settings logs, for example, "Error: timeout (Load_robot_settings)".
        /// </summary>
        public static void Add_data_to_log(string type, string message, [CallerMemberName] string sender_id = null)
        {
            Publish(new DebugerEvent(type + ": " + message + " (" + sender_id + ")"));
        }

        /// <summary>
        /// Publishes an event that clears the notifications, then empties all four message lists,
        /// so messages seen before can be announced again.
        /// </summary>
        public static void Clear_notification()
        {
            Publish(new UserNotificationEvent("", "", "", "", true));
            Notification_messages = new List<string>();
            Robot_messages = new List<string>();
            Robot_system_failures = new List<string>();
            Robot_stop_resons = new List<string>();
        }

        /// <summary>
        /// Turns on telemetry and waits 200 ms before running the update decision, which reads
        /// Robot_info. The software message is published only once until Clear_notification empties
        /// the list. As an async void method, it gives the caller no way to await it or to see its
        /// exceptions.
        /// </summary>
        public static async void Check_for_notifications()
        {
            string message = string.Empty;
            Robot_enable_telemetry();  
            await Task.Delay(200);  
            SoftwareUpdatesEvent software_updates_event = Get_Software_Update_Event();
            if (software_updates_event.Have_update)
            {
                message = "A new robot software is available";
                if (!Notification_messages.Contains(message))
                {
                    Notification_messages.Add(message);
                    Publish(new UserNotificationEvent(message, "", "", "", false, "Burn."));
                }
            }

            var stolen_robot_result = Server.API.PriorityAPI.Check_stolen_robot_flag(Robot_info.Robot_serial_number);
        }

        /// <summary>
        /// Publishes a message only the first time it appears; later repeats are ignored until
        /// Clear_notification runs.
        /// </summary>
        public static async void Send_notifications(string message)
        {
            if (!Notification_messages.Contains(message))
            {
                Notification_messages.Add(message);
                Publish(new UserNotificationEvent(message, "", "", ""));
            }
        }

        #region Robot User message

        /// <summary>
        /// A message already in the general notification list is dropped. Otherwise each type is
        /// deduplicated in its own list and published in its own slot of the event: second for user
        /// messages, third for system failures, fourth for stop reasons.
        /// </summary>
        public static void Send_robot_message_Notification(string message, GlobalVariables.RobotMessageType robot_message_type)
        {
            if (!Notification_messages.Contains(message))
            {
                switch (robot_message_type)
                {
                    case GlobalVariables.RobotMessageType.User_message:
                        if (!Robot_messages.Contains(message))
                        {
                            Robot_messages.Add(message);
                            // These four status words are recorded, so they count as seen, but
                            // they are never shown to the user.
                            if (message != "N/A" && message != "Failure" && message != "Passed" && message != "Wait")
                                Publish(new UserNotificationEvent("", message, "", "", false));
                        }
                        break;
                    case GlobalVariables.RobotMessageType.System_failure:
                        if (!Robot_system_failures.Contains(message))
                        {
                            Robot_system_failures.Add(message);
                            Publish(new UserNotificationEvent("", "", message, "", false));
                        }
                        break;
                    case GlobalVariables.RobotMessageType.Stop_reason:
                        if (!Robot_stop_resons.Contains(message))
                        {
                            Robot_stop_resons.Add(message);
                            Publish(new UserNotificationEvent("", "", "", message, false));
                        }
                        break;
                }
            }
        }
        #endregion Robot User message

        public static void Last_robot_operation_get_tables()
        {
        }

        /// <summary>
        /// Sends the exception both to the debug event stream and to the log file. Caller name and
        /// line number are filled in by the compiler, so the log points to the method that caught
        /// the exception.
        /// </summary>
        public static void Catch_exception(Exception ex, [CallerMemberName] string caller_name = null, [CallerLineNumber] int line_number = 0, string error_description = "")
        {
            Add_data_to_log(caller_name, ex.Message);
            Add_line_to_log_file("EXCEPTION!!!", "Error - " + error_description + ", Line - " + line_number + ", method name - " + caller_name + ", Exception - " + ex.Message);

            switch (caller_name)
            {
                case "Get_all_files":
                    break;

                case "Insert_priority_result_to_priority_robot_params":
                    break;

                case "Check_for_available_ports":
                    break;
            }
        }

        /// <summary>
        /// Publishes a titled message for the user, with an optional image path that stays null
        /// when none is given.
        /// </summary>
        public static void Show_user_message(string header, string message, string image_path = null) => Publish(new UserMessageEvent(header, message, image_path));
    }

}
