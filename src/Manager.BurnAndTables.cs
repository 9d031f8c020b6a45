/*
 * Burns new firmware into a robot over a serial port and loads SQL Server tables into in-memory
 * lists used by the test screens. Burn_new_software_verion saves the baud rate, closes the robot
 * link and fills an eight-slot string array of burn settings. It hands that array to one of two
 * programmer classes, chosen by robot type, then reopens the link and publishes a
 * BurningResponseEvent. Sql_server_get_tables fetches each configured table and records it for
 * backup. The Insert loaders turn DataTable rows into typed objects, but the command, device and
 * result loaders attach rows to tests already in Tests_type_table, so the test types must be
 * loaded first, and commands before results. Get_last_test_id connects to the first reachable
 * server and returns the next free test ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Server
{
    using static Server.Parameters;
    using static Server.GlobalVariables;
    public static partial class Manager
    {
        /// <summary>
        /// Closes the robot link, runs the firmware programmer for the given robot type and
        /// publishes the outcome as a BurningResponseEvent, plus progress events for CR_robot and
        /// AAC_C99. A null com_port means the port the robot link is using now. The method contains
        /// no await, so it runs to the end on the calling thread, including every Sleep below.
        /// </summary>
        private static async Task Burn_new_software_verion(RobotType robot_type, string baud_rate, string path, string com_port = null, bool verify = false)
        {
            // The baud rate is stored and saved before any port work, so it is persisted whether
            // or not the burn later succeeds or throws.
            Server.Properties.Settings.Default.update_version_baud_rate = baud_rate;
            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();
            try
            {
                // Stays NO_RESULT when a CR or AAC programmer fails before reporting. The generic
                // catch of that branch then publishes this code as the failure text.
                int update_result = (int)RESULT.NO_RESULT;
                var update_version_data = new string[8];
                // The port name is read from the live link before it is closed below.
                if (com_port == null) com_port =  Robot_api.Robot_communication_device.Get_port_name();
                
                // Closes once, waits 200 ms, then keeps calling Close every 50 ms until it reports
                // true. The loop has no retry limit, so the method blocks until the link closes.
                Robot_api.Robot_communication_device.Close("Burn_new_software_verion");
                System.Threading.Thread.Sleep(200);
                while (!Robot_api.Robot_communication_device.Close("Burn_new_software_verion")) { System.Threading.Thread.Sleep(50); }
                // Collapses doubled backslashes to single ones. For example, C:\\fw\\robot.hex
                // becomes C:\fw\robot.hex before it is logged and passed on.
                path = path.Replace("\\\\", "\\");
                // All eight slots are filled, each at the index given by its BURN_PARAMS constant,
                // and every value is a string. The bool becomes "True" or "False".
                update_version_data[BURN_PARAMS.VERIFY] = verify.ToString();
                update_version_data[BURN_PARAMS.LOCATION] = path;
                update_version_data[BURN_PARAMS.SER] = com_port;
                update_version_data[BURN_PARAMS.ASK_COM] = "True";
                update_version_data[BURN_PARAMS.HW_CONFIG] = "COMPort";
                update_version_data[BURN_PARAMS.BAUDRATE] = baud_rate;
                update_version_data[BURN_PARAMS.AA_ID] = "0";
                update_version_data[BURN_PARAMS.AA_TYPE] = "1";

                Add_data_to_log("Burning Path", path, "Burn_new_software_verion");
                Add_data_to_log("Burning Com", com_port, "Burn_new_software_verion");
                Add_data_to_log("Burning Baud Rate", baud_rate, "Burn_new_software_verion");
                Add_line_to_log_file("Start Burning Proccess", "Robot Type - " + robot_type.ToString() + ", Burning Path - " + path + ", Com - " + com_port + ", baud_rate - " + baud_rate);
                // CR_robot and AAC_C99 share the SW_Version_Programmer path, and RX_robot uses the
                // STM path. Any other type burns nothing but still reaches the notification after
                // the switch.
                switch (robot_type)
                {
                    case RobotType.CR_robot:
                    case RobotType.AAC_C99:
                        {
                            try
                            {
                                // The link is closed again right before the programmer is created,
                                // so the programmer can take the serial port.
                                Robot_api.Robot_communication_device.Close("Burn_new_software_verion");
                                var software_programer = new SW_Version_Programmer.FormMain(update_version_data);
                                software_programer.Start_programming();
                                // Polls while the programmer reports PENDING, sleeping
                                // LONG_TIME_FOR_ROBOT_RESPONSE each pass, then publishes the page
                                // progress and the programmer's status text.
                                while (software_programer.m_result == (int)RESULT.PENDING)
                                {
                                    System.Threading.Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                                    uint received_pages = software_programer.Get_received_pages_number();
                                    uint total_pages = software_programer.Get_total_pages_number();

                                    // The percentage is computed in uint and then divided as a
                                    // double. For example, 37 of 148 pages gives 3700 / 148 =
                                    // 25.0. A total of zero gives NaN or infinity rather than an
                                    // exception.
                                    var progress = (double)(received_pages * 100) / total_pages;
                                    Publish(new Events.UpdateProgressBarEvent(ProccesState.burn, progress, software_programer.user_info_str));
                                }
                                // After the loop ends, it waits briefly before reading the final
                                // m_result. The robot link is then reopened with a single Open
                                // call, whose return value this branch does not check.
                                System.Threading.Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);
                                update_result = software_programer.m_result;
                                Robot_api.Robot_communication_device.Open(5, false);
                                System.Threading.Thread.Sleep(300);
                                // PASS publishes success with empty text. Otherwise the failure
                                // text is the programmer's user_info_str, or the numeric result
                                // code when that string is empty.
                                if (update_result == (int)RESULT.PASS) Publish(new Events.BurningResponseEvent(true, ""));
                                else if (software_programer.user_info_str != "")
                                {
                                    Publish(new Events.BurningResponseEvent(false, software_programer.user_info_str));
                                }
                                else Publish(new Events.BurningResponseEvent(false, update_result.ToString()));
                            }
                            catch (System.Threading.ThreadAbortException) { Publish(new Events.BurningResponseEvent(false, "")); Robot_enable_periodic_communication(true); }
                            catch (Exception ex) { Publish(new Events.BurningResponseEvent(false, update_result.ToString())); Robot_enable_periodic_communication(true); }
                            break;
                        }
                    case RobotType.RX_robot:
                        {
                            // Created with a null argument. The settings array is passed to Start
                            // instead.
                            STM_Software_Programmer.FormMain stm_software_programmer = new STM_Software_Programmer.FormMain(null);
                            try
                            {
                                // If the first Start throws, update_result is set to PENDING and
                                // Start is called once more. update_result is reassigned from
                                // m_result afterwards, so this value never reaches a decision.
                                stm_software_programmer.Start(true, update_version_data);
                            }
                            catch (Exception ex)
                            {
                                update_result = (int)RESULT.PENDING;
                                // An exception from this second call is not caught locally and goes
                                // to the outer catch, which publishes no BurningResponseEvent.
                                stm_software_programmer.Start(true, update_version_data);
                            }

                            // m_result is read directly after this call with no polling loop,
                            // unlike the CR and AAC branch, so the final result must be set by the
                            // time it returns.
                            stm_software_programmer.Software_version_program_start();
                            update_result = stm_software_programmer.m_result;
                            bool connection_ok = false;
                            // Up to five attempts to reopen the robot link, with a
                            // ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME pause after
                            // each failure. If the third attempt succeeds, only two pauses are
                            // taken.
                            for (int i = 0; i < 5; i++)
                            {
                                if (Robot_api.Robot_communication_device.Open(5, false))
                                {
                                    connection_ok = true;
                                    break;
                                }
                                System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);
                            }
                            // A failed reopen publishes a failure and ends the burn here.
                            if (!connection_ok)
                            {
                                Publish(new Events.BurningResponseEvent(false, "Can't Open Comport"));
                                // This break leaves only the switch, so the UserNotificationEvent
                                // after it is still published.
                                break;
                            }
                            // After the reopen, it waits, requests telemetry and pauses 1.5 s
                            // before the burn result is acted on.
                            System.Threading.Thread.Sleep(ROBOT_CHECK_CONNECTION_ROBOT_DISCONNECTED_DEFAULT_TIME);

                            Get_robot_telemetry();
                            System.Threading.Thread.Sleep(1500);
                            // A passing burn counts as success only when the robot answers
                            // afterwards. A non-passing result publishes failure with empty text,
                            // without testing communication.
                            if (update_result == (int)RESULT.PASS)
                            {
                                connection_ok = false;
                                Wait_for_robot_response(false, ROBOT_GET_MESSAGES_DEFAULT_TIME);
                                // Up to three Robot_dummy(300) calls. The first one that returns
                                // true publishes success and stops the loop; if all three fail,
                                // the failure message below is published.
                                for (int i = 0; i < 3; i++)
                                {
                                    if (Robot_dummy(300))
                                    {
                                        connection_ok = true;
                                        Publish(new Events.BurningResponseEvent(true, ""));
                                        break;
                                    }
                                }
                                if (!connection_ok) Publish(new Events.BurningResponseEvent(false, "Can't Communicate With The Robot"));
                            }
                            else Publish(new Events.BurningResponseEvent(false, ""));
                            break;
                        }
                    default: break;

                }
                // Published after every switch branch, including the default one. It is skipped
                // only when an exception reaches the outer catch.
                Publish(new Events.UserNotificationEvent("", "", "", "", true, ""));
            }
            catch (Exception ex)
            {
                // Exceptions not handled inside a branch are reported here with location code
                // 4826. No BurningResponseEvent or closing notification is sent from this path.
                Catch_exception(ex, "Burn_new_software_verion", 4826, "");
            }
        }






        /// <summary>
        /// For each entry in Db_tables, points the shared handler at that entry's database, reads
        /// the table ordered by its sorting column and passes it to the entry's save function. It
        /// then appends a backup record that holds the table and its last update time.
        /// </summary>
        private static void Sql_server_get_tables(DatabaseAPI db_handler)
        {
            foreach (var db_table in Db_tables)
            {
                var database_table = new System.Data.DataTable();
                // The catalog is changed per table, so entries can live in different databases.
                // The handler is left pointing at the last entry's database after the loop.
                db_handler.Database_initial_catalog = db_table.Db_name;
                database_table = db_handler.Get_table(db_table.Table_name, db_table.Column_name_for_sorting);
                db_table.Save_table_function(database_table);
                // The backup list is appended to and never cleared here, so each call adds one
                // record per table.
                Remote_sql_server_tables_to_backup.Add(new LocalDatabaseBackupType(db_table.Db_name, db_table.Table_name, database_table, db_handler.Get_last_updated_date_time(db_table.Table_name)));
            }

        }

        #region  Insert tests info
        /// <summary>
        /// Replaces Bit_input_params_table with one entry per row. The list is replaced before the
        /// try, so an exception leaves it holding the rows parsed until then. Every (int) or (bool)
        /// cast needs a column of exactly that type; any other type throws InvalidCastException,
        /// which lands in the catch.
        /// </summary>
        public static void Insert_bit_input_param_table_to_list(System.Data.DataTable data_table)
        {
            Bit_input_params_table = new List<BitTestInputParam>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var bit_input_param = new BitTestInputParam();
                    if (row["Product Family ID"] != DBNull.Value) bit_input_param.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) bit_input_param.test_id = (int)row["Test ID"];
                    if (row["Test Name"] != DBNull.Value) bit_input_param.test_name = row["Test Name"].ToString();
                    if (row["Software Release ID"] != DBNull.Value) bit_input_param.software_release_id = (int)row["Software Release ID"];
                    if (row["Software Test ID"] != DBNull.Value) bit_input_param.software_test_id = (int)row["Software Test ID"];
                    if (row["Mainboard ID"] != DBNull.Value) bit_input_param.mainboard_id = (int)row["Mainboard ID"];
                    if (row["API version ID"] != DBNull.Value) bit_input_param.api_version_id = (int)row["API version ID"];
                    // Reads up to 50 name and value pairs and stops at the first null name. If
                    // names 1 to 3 are set and name 4 is null, three parameters are kept, and
                    // names 5 to 50 are ignored even when filled.
                    for (int i = 1; i <= 50; i++)
                    {
                        if (row["Input Param " + i + " Name"] != DBNull.Value)
                        {
                            // The value column is cast without a DBNull check. A row with a name
                            // but a null value throws, which stops loading all remaining rows.
                            var input_param = new BitTestInputParam.InputParam(row["Input Param " + i + " Name"].ToString(), (int)row["Input Param " + i + " Value"]);
                            bit_input_param.input_params.Add(input_param);
                        }
                        else  break;
                    }
                    Bit_input_params_table.Add(bit_input_param);
                }
            }
            catch (Exception ex)
            {
                // Each loader reacts to a failure the same way: it notifies the user, sets
                // Network_connection to false and reports through Catch_exception with its own
                // location code.
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_bit_input_param_table_to_list", 4904, "Insert Bit input param table");
            }
        }
        /// <summary>
        /// Same pattern as the input parameters, but only names are kept, again up to 50 and
        /// stopping at the first null name.
        /// </summary>
        public static void Insert_bit_output_param_table_to_list(System.Data.DataTable data_table)
        {
            Bit_output_params_table = new List<BitTestOutputParam>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var bit_output_param = new BitTestOutputParam();
                    if (row["Product Family ID"] != DBNull.Value) bit_output_param.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) bit_output_param.test_id = (int)row["Test ID"];
                    if (row["Test Name"] != DBNull.Value) bit_output_param.test_name = row["Test Name"].ToString();
                    for (int i = 1; i <= 50; i++)
                    {
                        if (row["Output Param " + i + " Name"] != DBNull.Value)
                        {
                            var output_param_name = row["Output Param " + i + " Name"].ToString();
                            bit_output_param.output_param_names.Add(output_param_name);
                        }
                        else  break;
                    }
                    Bit_output_params_table.Add(bit_output_param);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_bit_output_param_table_to_list", 4945, "Insert bit output param table");
            }
        }
        /// <summary>
        /// One entry per row, linking a product family and test ID to an error bit number and its
        /// message text.
        /// </summary>
        public static void Insert_bit_error_messages_table_to_list(System.Data.DataTable data_table)
        {
            Bit_error_messages_table = new List<BitTestErrorMessage>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var bit_error_message = new BitTestErrorMessage();
                    if (row["Product Family ID"] != DBNull.Value) bit_error_message.robot_type = (int)row["Product Family ID"];
                    if (row["Test ID"] != DBNull.Value) bit_error_message.test_id = (int)row["Test ID"];
                    if (row["Error Bit Number"] != DBNull.Value) bit_error_message.error_bit_number = (int)row["Error Bit Number"];
                    if (row["Message"] != DBNull.Value) bit_error_message.message = row["Message"].ToString();
                    Bit_error_messages_table.Add(bit_error_message);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_bit_error_messages_table_to_list", 4978, "Insert bit error messages table");
            }
        }
        /// <summary>
        /// Rebuilds Tests_type_table. Commands, devices and results are attached later by Test ID,
        /// so calling this again drops everything those loaders attached before.
        /// </summary>
        public static void Insert_tests_type_table_to_list(System.Data.DataTable data_table)
        {
            Tests_type_table = new List<TestType>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var test = new TestType();
                    if (row["Test ID"] != DBNull.Value) test.Test_id = (int)row["Test ID"];
                    if (row["Test Name"] != DBNull.Value) test.Test_name = row["Test Name"].ToString();
                    if (row["Robot Type"] != DBNull.Value) test.Robot_type = (int)row["Robot Type"];
                    if (row["Robot Configuration"] != DBNull.Value) test.Robot_configuration = GlobalFunctions.Convert_db_string_format_to_List_int(row["Robot Configuration"].ToString());
                    // The release and test IDs go through int.Parse on the text, so a numeric or a
                    // string column both load. Text that is not a number throws.
                    if (row["Software Release ID"] != DBNull.Value) test.Software_release_id = int.Parse(row["Software Release ID"].ToString());
                    if (row["Software Test ID"] != DBNull.Value) test.Software_test_id = int.Parse(row["Software Test ID"].ToString());
                    if (row["Mainboard ID"] != DBNull.Value) test.Mainboard_id = (int)row["Mainboard ID"];
                    if (row["API version ID"] != DBNull.Value) test.Api_version_id = (int)row["API version ID"];
                    if (row["Button Text"] != DBNull.Value) test.Button_text = row["Button Text"].ToString();
                    if (row["Button Image Path"] != DBNull.Value) test.Button_image_path = row["Button Image Path"].ToString();
                    if (row["Show In Tests"] != DBNull.Value) test.Show_in_tests = (bool)row["Show In Tests"];
                    if (row["Show In Calibrations"] != DBNull.Value) test.Show_in_calibrations = (bool)row["Show In Calibrations"];
                    if (row["Show In Bit Tests"] != DBNull.Value) test.Show_in_bit_test = (bool)row["Show In Bit Tests"];
                    if (row["Show In Bit Calibration"] != DBNull.Value) test.Show_in_bit_calibration = (bool)row["Show In Bit Calibration"];
                    if (row["Show On Debug Mode"] != DBNull.Value) test.Show_on_debug_mode = (bool)row["Show On Debug Mode"];
                    if (row["Show On Beta Version"] != DBNull.Value) test.Show_on_beta_version = (bool)row["Show On Beta Version"];
                    if (row["Show On Release Version"] != DBNull.Value) test.Show_on_release_version = (bool)row["Show On Release Version"];
                    if (row["Test Image Path"] != DBNull.Value) test.Test_image_path = row["Test Image Path"].ToString();
                    if (row["Test Message"] != DBNull.Value) test.Test_message = row["Test Message"].ToString();
                    // These three columns are read only when the table has them, so tables without
                    // them still load. Every other column must exist, or the row indexer throws.
                    if (data_table.Columns.Contains("Show On Dev Version"))
                    {
                        if (row["Show On Dev Version"] != DBNull.Value) test.Show_on_dev_version = (bool)row["Show On Dev Version"];
                    }
                    if (data_table.Columns.Contains("Required Loops"))
                    {
                        if (row["Required Loops"] != DBNull.Value) test.Required_loops = (int)row["Required Loops"];
                    }
                    if (data_table.Columns.Contains("Required Time"))
                    {
                        if (row["Required Time"] != DBNull.Value) test.Required_time = (TimeSpan)row["Required Time"];
                    }
                    Tests_type_table.Add(test);

                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_tests_type_table_to_list", 5079, "Insert Test type table");
            }
        }
        /// <summary>
        /// Does not reset any list. Each row is appended to the Test_commands of the test with the
        /// same Test ID, so running it twice duplicates the commands.
        /// </summary>
        public static void Insert_test_commands_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var command = new TestCommandType();
                    if (row["Test ID"] != DBNull.Value) command.Test_id = (int)row["Test ID"];
                    if (row["Command Id"] != DBNull.Value) command.Command_id = (int)row["Command Id"];
                    // The boxed column value is unboxed straight to the enum. This works only when
                    // the column holds the enum's underlying integer type.
                    if (row["Command Function Id"] != DBNull.Value) command.Command_function = (CommandFunctions)row["Command Function Id"];
                    if (row["Command Name"] != DBNull.Value) command.Command_name = row["Command Name"].ToString();
                    if (row["Api Message Id"] != DBNull.Value) command.Api_message_id = (int)row["Api Message Id"];
                    if (row["Api Test ID"] != DBNull.Value) command.Api_test_id = (int)row["Api Test ID"];
                    // When the text fails to parse, TryParse sets Api_test_type to 0 rather than
                    // leaving the previous value.
                    if (row["Api Test Type"] != DBNull.Value)  byte.TryParse(row["Api Test Type"].ToString(), out command.Api_test_type);
                    if (row["Wait For Result"] != DBNull.Value) command.Wait_for_result = (bool)row["Wait For Result"];
                    if (row["Parameters To Change"] != DBNull.Value) command.Parameters_to_change = row["Parameters To Change"].ToString();
                    if (row["User Message"] != DBNull.Value) command.User_message = row["User Message"].ToString();
                    if (row["Image Path"] != DBNull.Value) command.Image_path = row["Image Path"].ToString();
                    if (row["Pass Next Command"] != DBNull.Value) command.Pass_next_command = (int)row["Pass Next Command"];
                    if (row["Fail Next Command"] != DBNull.Value) command.Fail_next_command = row["Fail Next Command"].ToString();
                    if (row["Pass User Message"] != DBNull.Value) command.Pass_user_message = row["Pass User Message"].ToString();
                    if (row["Pass Image Path"] != DBNull.Value) command.Pass_Image_Path = row["Pass Image Path"].ToString();
                    if (row["Fail User Message"] != DBNull.Value) command.Fail_user_message = row["Fail User Message"].ToString();
                    if (row["Fail Image Path"] != DBNull.Value) command.Fail_Image_Path = row["Fail Image Path"].ToString();
                    // On a failed parse, Enum.TryParse writes the enum's default value into the
                    // field.
                    if (row["Ok Button Text"] != DBNull.Value) Enum.TryParse(row["Ok Button Text"].ToString(), out command.Ok_button_text);
                    if (row["Cancel Button Text"] != DBNull.Value) Enum.TryParse(row["Cancel Button Text"].ToString(), out command.Cancel_button_text);
                    if (row["Internal Command ID"] != DBNull.Value) command.Internal_command_id = (int)row["Internal Command ID"];
                    if (row["Internal Test ID"] != DBNull.Value) command.Internal_test_id = (int)row["Internal Test ID"];
                    if (row["Max Communication Retry"] != DBNull.Value) command.Max_communication_retry = (int)row["Max Communication Retry"];
                    if (row["Delay"] != DBNull.Value) command.Delay = (int)row["Delay"];
                    if (row["Is Cancel Button Stop Test"] != DBNull.Value) command.Is_cancel_button_stop_test = (bool)row["Is Cancel Button Stop Test"];
                    if (data_table.Columns.Contains("Loop Id"))
                    {
                        if (row["Loop Id"] != DBNull.Value) command.Loop_id = (int)row["Loop Id"];
                    }
                    if (data_table.Columns.Contains("Device Id"))
                    {
                        if (row["Device Id"] != DBNull.Value) command.Device_id = (int)row["Device Id"];
                    }
                    // Find returns null when no test has this ID; such an orphan command row is
                    // skipped.
                    Tests_type_table.Find(test => test.Test_id == command.Test_id)?.Test_commands.Add(command);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_test_commands_table_to_list", 5176, "Insert Test commands table");
            }
        }
        /// <summary>
        /// Appends each device to its test's Devices list. Find is not null-checked here, so a
        /// device whose Test ID matches no test throws, and the rows after it are not loaded.
        /// </summary>
        public static void Insert_test_devices_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var device = new TestDeviceType();
                    if (row["Test ID"] != DBNull.Value) device.Test_id = (int)row["Test ID"];
                    if (row["Device Name"] != DBNull.Value) device.Device_name = row["Device Name"].ToString();
                    // Spaces are removed from the port name, so "COM 3" becomes "COM3".
                    if (row["Default Com"] != DBNull.Value) device.Default_com = row["Default Com"].ToString().Replace(" ", "");
                    if (row["Device Type"] != DBNull.Value) device.Device_type = (DeviceType)row["Device Type"];
                    Tests_type_table.Find(test => test.Test_id == device.Test_id).Devices.Add(device);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_test_devices_table_to_list", 5207, "Insert Test devices table");
            }
        }
        /// <summary>
        /// Each result row must match an existing test and, within it, a command with the same
        /// Command ID. If either lookup finds nothing, the row throws and loading stops for the
        /// remaining rows.
        /// </summary>
        public static void Insert_test_results_table_to_list(System.Data.DataTable data_table)
        {
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var test_result = new TestResultType();
                    if (row["Test Id"] != DBNull.Value) test_result.Test_id = (int)row["Test Id"];
                    if (row["Command Id"] != DBNull.Value) test_result.Command_id = (int)row["Command Id"];
                    if (row["Result Name"] != DBNull.Value) test_result.Result_name = row["Result Name"].ToString();
                    if (row["Result Index"] != DBNull.Value) test_result.Result_index = (int)row["Result Index"];
                    // The min and max columns must hold boxed int values, which are widened to
                    // double. A decimal or float column throws InvalidCastException.
                    if (row["Min Expected Value"] != DBNull.Value) test_result.Min_expected_value = (double)(int)row["Min Expected Value"];
                    if (row["Max Expected Value"] != DBNull.Value) test_result.Max_expected_value = (double)(int)row["Max Expected Value"];
                    // A non-null Expected Values list also switches Result_function to
                    // Equal_to_value. Rows without the list keep the object's default function.
                    if (row["Expected Values"] != DBNull.Value)
                    {
                        test_result.Expected_values = GlobalFunctions.Convert_db_string_format_to_List_int(row["Expected Values"].ToString());
                        test_result.Result_function = TestResultFunctions.Equal_to_value;
                    }
                    if (row["Analize Function"] != DBNull.Value) test_result.Analize_function = (ResultAnalizeFunction)row["Analize Function"];
                    if (row["Sampling Time"] != DBNull.Value) test_result.Sampling_time = (int)row["Sampling Time"];
                    if (row["Sampling Number"] != DBNull.Value) test_result.Sampling_number = (int)row["Sampling Number"];
                    if (row["Sampling Delay"] != DBNull.Value) test_result.Sampling_delay = (int)row["Sampling Delay"];
                    if (row["Sampling Timeout"] != DBNull.Value) test_result.Sampling_timeout = (int)row["Sampling Timeout"];
                    if (row["Required Value Min"] != DBNull.Value) test_result.Required_value_min = (int)row["Required Value Min"];
                    if (row["Required Value Max"] != DBNull.Value) test_result.Required_value_max = (int)row["Required Value Max"];
                    if (data_table.Columns.Contains("Loop Id"))
                    {
                        if (row["Loop Id"] != DBNull.Value) test_result.Loop_id = (int)row["Loop Id"];
                    }
                    Tests_type_table.Find(test => test.Test_id == test_result.Test_id).Test_commands.Find(command => command.Command_id == test_result.Command_id).Test_Results.Add(test_result);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_test_results_table_to_list", 5275, "Insert Test results table");
            }
        }
        /// <summary>
        /// Rebuilds Robot_models_table from the model rows. Unlike the other loaders, a failure
        /// shows a user message instead of sending a notification.
        /// </summary>
        public static void Insert_model_table_to_list(System.Data.DataTable data_table)
        {
            Robot_models_table = new List<RobotModel>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var device_type = new RobotModel();
                    if (row["product family id"] != DBNull.Value) device_type.robot_type = (int)row["product family id"];
                    if (row["model id"] != DBNull.Value) device_type.model_id = (int)row["model id"];
                    if (row["model name"] != DBNull.Value) device_type.model_name = row["model name"].ToString();
                    if (row["product line name"] != DBNull.Value) device_type.product_line_name = row["product line name"].ToString();
                    Robot_models_table.Add(device_type);
                }
            }
            catch (Exception ex)
            {
                Show_user_message("SQL DATA", "There is a problem with SQL data.", null);
                Network_connection = false;
                Catch_exception(ex, "Insert_model_table_to_list", 5309, "Insert model table");
            }
        }
        public static void Insert_software_versions_table_to_list(System.Data.DataTable data_table)
        {
            Software_version_table = new List<SoftwareVerions>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var software_version = new SoftwareVerions();
                    if (row["Robot Type"] != DBNull.Value) software_version.Robot_type = (int)row["Robot Type"];
                    if (row["Configuration"] != DBNull.Value) software_version.Configuration = (int)row["Configuration"];
                    if (row["Mainboard Versions"] != DBNull.Value) software_version.Mainboard_versions = GlobalFunctions.Convert_db_string_format_to_List_int(row["Mainboard Versions"].ToString());
                    if (row["Software Version Path"] != DBNull.Value) software_version.Software_version_path = row["Software Version Path"].ToString();
                    if (row["Software Version Release Id"] != DBNull.Value) software_version.software_version_release_id = (int)row["Software Version Release Id"];
                    if (row["Software Version Test Id"] != DBNull.Value) software_version.software_version_test_id = (int)row["Software Version Test Id"];
                    // ESB is parsed into a list of strings, while Mainboard Versions becomes a
                    // list of ints.
                    if (row["ESB"] != DBNull.Value) software_version.esb = GlobalFunctions.Convert_db_string_format_to_List(row["ESB"].ToString());
                    if (row["Comments"] != DBNull.Value) software_version.comments = row["Comments"].ToString();
                    if (row["ROM CRC"] != DBNull.Value) software_version.Rom_crc = (int)row["ROM CRC"];
                    Software_version_table.Add(software_version);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_software_versions_table_to_list", 5358, "Insert software version");
            }
        }
        /// <summary>
        /// Rebuilds Debug_info_Table, then fills in each entry's row count. The counts are computed
        /// only if every row parsed without an exception.
        /// </summary>
        public static void Insert_debug_info_table_to_list(System.Data.DataTable data_table)
        {
            
            Debug_info_Table = new List<DebugInfoType>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var debug_info = new DebugInfoType();
                    if (row["product family id"] != DBNull.Value) debug_info.Robot_type = (RobotType)row["product family id"];
                    if (row["Debug Type"] != DBNull.Value) debug_info.Debug_id = (int)row["Debug Type"];
                    if (row["Debug Name"] != DBNull.Value) debug_info.Debug_name = row["Debug Name"].ToString();
                    if (row["Row Prefix"] != DBNull.Value) debug_info.Row_prefix = row["Row Prefix"].ToString();
                    if (row["Debug Row Number"] != DBNull.Value) debug_info.Debug_row_number = (int)row["Debug Row Number"];
                    if (row["Debug Row Param Count"] != DBNull.Value) debug_info.Debug_row_param_count = (int)row["Debug Row Param Count"];
                    if (row["Debug String"] != DBNull.Value) debug_info.Debug_string = row["Debug String"].ToString();
                    if (row["Debug Group Name"] != DBNull.Value) debug_info.Debug_gruop_name = row["Debug Group Name"].ToString();
                    // Reads up to 150 parameter names and stops at the first null column.
                    for (int i = 1; i <= 150; i++)
                    {
                        if (row["Param " + i] != DBNull.Value)
                        {
                            // Marks a name as duplicated when it already appears earlier in the
                            // same row. For names x, y, x, the flags are false, false, true.
                            var duplicated = debug_info.Debug_data.Find(name => name.Name == row["Param " + i].ToString()) != null? true: false;
                            debug_info.Debug_data.Add(new DebugInfoType.DebugParametersType() { Name = row["Param " + i].ToString(), Is_duplicated = duplicated });
                        }
                        else break;
                    }
                    Debug_info_Table.Add(debug_info);
                }
                // Debug_row_count is the number of entries sharing the same Debug_id. Three rows
                // with Debug Type 4 each get 3. Each entry scans the whole list, so the cost grows
                // with the square of the row count.
                for (int i = 0; i < Debug_info_Table.Count(); i++)
                {
                    Debug_info_Table[i].Debug_row_count = Debug_info_Table.FindAll(same_debug_type => same_debug_type.Debug_id == Debug_info_Table[i].Debug_id).Count();
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_debug_info_table_to_list", 5425, "Insert debug info");
            }
        }
        /// <summary>
        /// Rebuilds Robot_user_messages, one entry per row, with the message type and robot type
        /// unboxed to their enums.
        /// </summary>
        public static void Insert_robot_user_messages_table_to_list(System.Data.DataTable data_table)
        {
            Robot_user_messages = new List<RobotUserMessageType>();
            try
            {
                foreach (System.Data.DataRow row in data_table.Rows)
                {
                    var message = new RobotUserMessageType();
                    if (row["Message Type"] != DBNull.Value) message.Message_type = (RobotMessageType)row["Message Type"];
                    if (row["Robot Type"] != DBNull.Value) message.Robot_type = (RobotType)row["Robot Type"];
                    if (row["Message Id"] != DBNull.Value) message.Message_id = (int)row["Message Id"];
                    if (row["Message"] != DBNull.Value) message.Message = row["Message"].ToString();
                    Robot_user_messages.Add(message);
                }
            }
            catch (Exception ex)
            {
                Send_notifications("There is a problem with SQL data.");
                Network_connection = false;
                Catch_exception(ex, "Insert_robot_user_messages_table_to_list", 5458, "Insert Robot User Messages");
            }
        }

        #endregion



        /// <summary>
        /// Tries the servers in Sql_server_dns_list order and keeps the first one that passes
        /// Check_sql_connection, replacing the shared Database_api. It returns the largest Test Id
        /// plus one, or -1 when no server connects.
        /// </summary>
        public static int Get_last_test_id()
        {
            // The flag is cleared first, so it reflects only this call's connection attempts.
            Remote_sql_server_connection = false;
            foreach (var server in Sql_server_dns_list)
            {
                if (Check_sql_connection(server.Dns_path, server.User_name, server.Password, server.Port))
                {
                    // Path is the DNS path and port joined as plain strings. Default_db is set
                    // here and then replaced before the query below.
                    Database_api = new Server.API.SqlAPI()
                    {
                        Database_path = server.Dns_path + server.Port,
                        Database_username = server.User_name,
                        Database_password = server.Password,
                        Database_initial_catalog = Local_sql_server_path.Default_db,
                    };
                    Remote_sql_server_connection = true;
                    break;
                }
            }	 
            // With no server connected in this call there is nothing to query.
            if (!Remote_sql_server_connection) return -1;
            // The query always runs against SQL_SERVER_ROBOTESTS, whatever catalog was set above.
            Database_api.Database_initial_catalog = SQL_SERVER_ROBOTESTS;
            // The value comes from the Test Id column of the test types table. If the last Test Id
            // is 57, this returns 58.
            return Database_api.Get_last_column_value(SQL_SERVER_TABLE_NAME_TEST_TYPES, "[Test Id]") +1;
        }


    }
}
