/*
 * Writes new test definitions to a remote SQL Server, keeps user settings filled in and mirrored
 * into shared statics, and compares a remote FTP listing with local files to build a download
 * queue. Insert_new_test picks the first reachable server from Sql_server_dns_list and builds one
 * T-SQL batch wrapped in TRY and a transaction. Every row value except the new test id passes
 * through Get_valid_sql_row_value, and the outcome goes back through Publish as an
 * AddNewTestEvent. Settings move both ways: Check_for_user_setting_exist fills in missing defaults
 * and logs them, Get_server_settings_info reads them into a ServerSettingsInfo, and
 * Set_server_settings stores a new one in GlobalVariables.Server_settings and in
 * Properties.Settings. Check_for_new_files_to_download fills Remote_server_files_to_download and
 * then signals Robot_background_thread_pause_event.
 */
namespace Server
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Server.API;
    using static GlobalVariables;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Specialized;
    using System.Configuration;

    /// <summary>
    ///  The logic server manager. main controller that send messages to view models and manage the server.
    /// </summary>
    public static partial class Manager
    {
        #region Functions

        /// <summary>
        /// Sends every TestType in the list, with its devices, commands and results, as one batch.
        /// Either all rows commit, or the CATCH rolls back the whole batch. The reply is a single
        /// AddNewTestEvent for the whole list, not one per test.
        /// </summary>
        public static void Insert_new_test(List<TestType> tests)
        {
            // Servers are tried in list order, and the loop stops at the first whose connection
            // check passes. Database_api and Remote_sql_server_connection are shared statics, so
            // the query below uses whichever connection this loop or an earlier call left in them.
            foreach (SqlParamType item in Sql_server_dns_list)
            {
                if (Check_sql_connection(item.Dns_path, item.User_name, item.Password, item.Port))
                {
                    // Database_path joins the DNS path and the port as plain text with nothing
                    // between them. Any separator the server name needs must therefore already be
                    // part of one of the two stored values.
                    Database_api = new SqlAPI()
                    {
                        Database_path = item.Dns_path + item.Port,
                        Database_username = item.User_name,
                        Database_password = item.Password,
                        Database_initial_catalog = Local_sql_server_path.Default_db
                    };
                    Remote_sql_server_connection = true;
                    break;
                }
            }
            // Switching the catalog after connecting makes the batch run in SQL_SERVER_ROBOTESTS
            // instead of the Default_db given in the initializer.
            Database_api.Database_initial_catalog = SQL_SERVER_ROBOTESTS;

            StringBuilder sb = new StringBuilder();
            sb.Append("BEGIN TRY ");
            sb.Append("BEGIN TRANSACTION ");
            // @ErrorCount starts at 0, so a batch that commits returns 0. @ErrorMessages stays
            // NULL unless the CATCH sets it.
            sb.Append("declare @NewTestId as int, @ErrorCount as int = 0, @ErrorMessages as nvarchar(max) ");
            
            // Without a remote connection no query is sent and no event is published, so the
            // caller gets no reply at all.
            if (Remote_sql_server_connection)
            {
                try
                {
                    // Each test writes one Test Types row, then one multi-row Test Devices insert,
                    // then one insert per command, each followed by that command's results. All
                    // child rows point at @NewTestId.
                    foreach (TestType item in tests)
                    {
                        sb.Append("INSERT INTO [Test Types]");
                        sb.Append(" (");

                        // The column loop starts at index 1, so the first listed column is left
                        // out and the server supplies its value. The remaining names must match,
                        // in order, the 20 values appended below.
                        for (int i = 1; i < SqlServerTestTypeTableColumnNames.Column_names.Count(); i++)
                        {
                            // The last name gets no trailing comma; for example, names Id, A, B
                            // produce "A,B".
                            if (i == SqlServerTestTypeTableColumnNames.Column_names.Count() - 1)
                                sb.Append(SqlServerTestTypeTableColumnNames.Column_names[i]);
                            else
                                sb.Append(SqlServerTestTypeTableColumnNames.Column_names[i] + ",");
                        }
                        sb.Append(") ");
                        sb.Append("VALUES(");
                        sb.Append(Get_valid_sql_row_value(item.Test_name) + ",");
                        // The value stored is the result of GetHashCode turned into text and then
                        // quoted, not the name of the robot type.
                        sb.Append(Get_valid_sql_row_value(item.Robot_type.GetHashCode().ToString()) + ",");
                        // The configuration numbers are joined with commas and the final comma is
                        // cut off. For example, 1, 4, 7 becomes "1,4,7", which is written as
                        // '1,4,7'. An empty list leaves an empty string, which becomes NULL.
                        string configurations = string.Empty;
                        foreach (int config in item.Robot_configuration)
                        {
                            configurations += config.ToString() + ",";
                        }
                        if (configurations.EndsWith(","))
                            configurations = configurations.Remove(configurations.Length - 1);
                        sb.Append(Get_valid_sql_row_value(configurations) + ",");

                        sb.Append(Get_valid_sql_row_value(item.Software_release_id) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Software_test_id) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Mainboard_id) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Api_version_id) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Button_text) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Button_image_path) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_in_tests) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_in_calibrations) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_in_bit_test) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_in_bit_calibration) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Test_image_path) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Test_message) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_on_debug_mode) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Required_loops) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Required_time) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_on_beta_version) + ",");
                        sb.Append(Get_valid_sql_row_value(item.Show_on_release_version));
                        sb.Append(") ");
                        // @@IDENTITY holds the identity generated by the Test Types insert, so the
                        // child rows below get this test's id. The next test in the loop
                        // overwrites it, so the final SELECT reports only the last test's id.
                        sb.Append("set @NewTestId = @@IDENTITY ");

                        // A test with no devices writes no device INSERT, as a bare VALUES is
                        // invalid SQL.
                        int devices_insert_start = sb.Length;
                        sb.Append("INSERT INTO [Test Devices]");
                        sb.Append(" (");
                        // Device columns start at index 0, because the first device column
                        // receives @NewTestId. The four values in each tuple follow the same
                        // order.
                        for (int i = 0; i < SqlServerTestDevicesTableColumnNames.Column_names.Count(); i++)
                        {
                            if (i == SqlServerTestDevicesTableColumnNames.Column_names.Count() - 1)
                                sb.Append(SqlServerTestDevicesTableColumnNames.Column_names[i]);
                            else
                                sb.Append(SqlServerTestDevicesTableColumnNames.Column_names[i] + ",");
                        }
                        sb.Append(") ");
                        sb.Append("VALUES");
                        // One tuple is written per device, with a comma between tuples. Two
                        // devices give "VALUES(@NewTestId,'a','COM3','1') ,(@NewTestId,...) ".
                        for (int i = 0; i < item.Devices.Count(); i++)
                        {
                            sb.Append("(");
                            sb.Append("@NewTestId,");
                            sb.Append(Get_valid_sql_row_value(item.Devices[i].Device_name) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Devices[i].Default_com) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Devices[i].Device_type.GetHashCode()));
                            sb.Append(") ");
                            if (i != item.Devices.Count() - 1)
                                sb.Append(",");
                        }
                        if (item.Devices.Count() == 0)
                            sb.Length = devices_insert_start;

                        // Commands get separate INSERT statements rather than one multi-row
                        // insert. This lets each command's results follow it directly in the
                        // batch.
                        for (int i = 0; i < item.Test_commands.Count(); i++)
                        {
                            sb.Append("INSERT INTO [Test Commands]");
                            sb.Append(" (");
                            for (int j = 0; j < SqlServerTestCommandsTableColumnNames.Column_names.Count(); j++)
                            {
                                if (j == SqlServerTestCommandsTableColumnNames.Column_names.Count() - 1)
                                    sb.Append(SqlServerTestCommandsTableColumnNames.Column_names[j]);
                                else
                                    sb.Append(SqlServerTestCommandsTableColumnNames.Column_names[j] + ",");
                            }
                            sb.Append(") ");

                            sb.Append("VALUES");

                            sb.Append("(");
                            sb.Append("@NewTestId,");
                            // After @NewTestId come 25 values, so the command column list must
                            // hold 26 names in this order. Numbers are sent as quoted text, for
                            // example 5 as '5'. SQL Server converts them to the column type, and a
                            // failed conversion ends in the CATCH.
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Command_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Loop_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Command_function.GetHashCode()) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Command_name) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Api_message_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Api_test_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Api_test_type) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Wait_for_result) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Parameters_to_change) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].User_message) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Image_path) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Pass_next_command) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Fail_next_command) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Pass_user_message) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Fail_user_message) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Pass_Image_Path) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Fail_Image_Path) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Ok_button_text) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Cancel_button_text) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Internal_command_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Internal_test_id) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Max_communication_retry) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Delay) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Is_cancel_button_stop_test) + ",");
                            sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Device_id));
                            sb.Append(") ");

                            // A command with no results writes no result INSERT, as for devices.
                            int results_insert_start = sb.Length;
                            sb.Append("INSERT INTO [Test Results]");
                            sb.Append(" (");
                            for (int j = 0; j < SqlServerTestResultsTableColumnNames.Column_names.Count(); j++)
                            {
                                if (j == SqlServerTestResultsTableColumnNames.Column_names.Count() - 1)
                                    sb.Append(SqlServerTestResultsTableColumnNames.Column_names[j]);
                                else
                                    sb.Append(SqlServerTestResultsTableColumnNames.Column_names[j] + ",");
                            }

                            sb.Append(") ");

                            sb.Append("VALUES");

                            // All results of one command go into a single multi-row insert. Each
                            // row takes its Command_id from the result object itself, not from the
                            // enclosing command.
                            for (int j = 0; j < item.Test_commands[i].Test_Results.Count(); j++)
                            {
                                sb.Append("(");
                                sb.Append("@NewTestId,");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Command_id) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Result_index) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Loop_id) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Result_name) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Min_expected_value) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Max_expected_value) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Analize_function.GetHashCode()) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Sampling_time) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Sampling_number) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Sampling_delay) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Sampling_timeout) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Required_value_min) + ",");
                                sb.Append(Get_valid_sql_row_value(item.Test_commands[i].Test_Results[j].Required_value_max) + ",");
                                // Expected values are joined like the configurations. For example,
                                // 10, 20 becomes '10,20', and an empty list becomes NULL.
                                string expected_values = string.Empty;
                                foreach (int exp_value in item.Test_commands[i].Test_Results[j].Expected_values)
                                {
                                    expected_values += exp_value.ToString() + ",";
                                }
                                if (expected_values.EndsWith(","))
                                    expected_values = expected_values.Remove(expected_values.Length - 1);
                                sb.Append(Get_valid_sql_row_value(expected_values));
                                sb.Append(") ");
                                if (j != item.Test_commands[i].Test_Results.Count() - 1)
                                    sb.Append(",");
                            }
                            if (item.Test_commands[i].Test_Results.Count() == 0)
                                sb.Length = results_insert_start;
                        }
                    }
                    // COMMIT is reached only if every statement in the TRY ran without error.
                    sb.Append("COMMIT TRAN ");
                    sb.Append("END TRY ");
                    // The CATCH swallows the SQL error instead of raising it, so failure only
                    // shows in the SELECT below: the CATCH keeps the error count and ERROR_MESSAGE()
                    // (which is NULL outside it) before the rollback.
                    sb.Append("BEGIN CATCH SET @ErrorCount = 1 SET @ErrorMessages = ERROR_MESSAGE() IF @@TRANCOUNT > 0 ROLLBACK TRAN END CATCH ");
                    // The SELECT sits after TRY/CATCH, so it runs on success and on failure alike.
                    // The batch therefore always returns one row with these three columns.
                    sb.Append("SELECT @NewTestId As NewTestId,@ErrorCount As ErrorCount,@ErrorMessages As ErrorMessages;");

                    // Only the first row of the returned table is read, and it is the one produced
                    // by the closing SELECT.
                    DataTable result = Database_api.Send_query(sb.ToString());

                    // NewTestId is NULL when the batch failed before the first identity was set.
                    int newTestId = result.Rows[0]["NewTestId"] != DBNull.Value ? (int)result.Rows[0]["NewTestId"] : -1;
                    // ErrorCount is 0 after a commit and 1 after the CATCH ran.
                    int errorCounts = (int)result.Rows[0]["ErrorCount"];
                    // On success ErrorMessages is DBNull, and DBNull's ToString gives an empty
                    // string.
                    string errorMessages = result.Rows[0]["ErrorMessages"].ToString();

                    // For a list of several tests, the published id is that of the last test
                    // inserted.
                    Publish(new Events.AddNewTestEvent(newTestId, errorCounts, errorMessages));
                }
                catch (Exception ex)
                {
                    // A failed query (e.g. a server gone meanwhile) stores nothing, which the
                    // caller is told.
                    Publish(new Events.AddNewTestEvent(-1, 1, ex.Message));
                }
            }
        }

        /// <summary>
        /// Turns any value into a T-SQL literal. A null value, or one whose text is empty, becomes
        /// the bare keyword NULL. Otherwise one leading and one trailing apostrophe are removed,
        /// inner apostrophes are doubled, and the text is quoted. For example, it's becomes
        /// 'it''s', 'abc' becomes 'abc', 0 becomes '0', and true becomes 'True'.
        /// </summary>
        private static string Get_valid_sql_row_value(object value)
        {
            string sql_row_value = string.Empty;

            if (value == null || value.ToString() == string.Empty)
                return "NULL";

            string text = value.ToString();
            if (text.StartsWith("'")) text = text.Substring(1);
            if (text.EndsWith("'")) text = text.Substring(0, text.Length - 1);
            sql_row_value = "'" + text.Replace("'", "''") + "'";

            return sql_row_value;
        }

        /// <summary>
        /// Fills each missing user setting with a default and saves it. It then copies the Excel
        /// and debug-window flags into statics and finally logs every setting. The two try blocks
        /// are separate, so an exception while filling defaults still lets the logging part run.
        /// </summary>
        private static void Check_for_user_setting_exist()
        {
            string com = string.Empty;
            try
            {
                if (Properties.Settings.Default.update_version_baud_rate == null)
                {
                    // The baud rate is stored as the string "19200", not as a number.
                    Properties.Settings.Default.update_version_baud_rate = "19200";
                    Properties.Settings.Default.Save();
                }
                if (Properties.Settings.Default.Last_used_com_ports == null)
                {

                    Properties.Settings.Default.Last_used_com_ports = new StringCollection();
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                // An empty port list gets the first port reported by the robot communication
                // device, or "COM1" if none is found. Either way, index 0 exists for the read that
                // follows.
                if (Properties.Settings.Default.Last_used_com_ports.Count == 0)
                {
                    if (Robot_api.Robot_communication_device.Get_ports_name().Count > 0)
                        Properties.Settings.Default.Last_used_com_ports.Add(Robot_api.Robot_communication_device.Get_ports_name()[0].ToString());
                    else
                        Properties.Settings.Default.Last_used_com_ports.Add("COM1");
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                // Only the first remembered port is added to Search_robot_com_ports.
                com = Properties.Settings.Default.Last_used_com_ports[0];
                Manager.Search_robot_com_ports.Add(com);
                if (Properties.Settings.Default.Dealer_logo_image_path == null)
                {
                    Properties.Settings.Default.Dealer_logo_image_path = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // The string indexer is used for the null check because typed properties such as
                // int or bool cannot be compared with null; the indexer returns an object.
                if (Properties.Settings.Default["Remote_access_session_id"] == null)
                {
                    Properties.Settings.Default.Remote_access_session_id = 0;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Remote_access_staion_name"] == null)
                {
                    Properties.Settings.Default.Remote_access_staion_name = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Remote_access_robot_serial_number"] == null)
                {
                    Properties.Settings.Default.Remote_access_robot_serial_number = "";
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Enable_excel_file"] == null)
                {
                    Properties.Settings.Default.Enable_excel_file = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Debug_window_show_raw_data"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_raw_data = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Debug_window_show_selection"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_selection = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }
                if (Properties.Settings.Default["Debug_window_show_graph"] == null)
                {
                    Properties.Settings.Default.Debug_window_show_graph = true;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.Upgrade();
                }

                // While a debugger is attached, Excel output is off whatever the saved setting
                // says.
                Enable_excel_file = !Get_debug_mode() && Properties.Settings.Default.Enable_excel_file;
                Debug_show_raw_data_window = Properties.Settings.Default.Debug_window_show_raw_data;
                Debug_show_selection_window = Properties.Settings.Default.Debug_window_show_selection;
                Debug_show_graph_window = Properties.Settings.Default.Debug_window_show_graph;
            }
            catch (Exception ex)
            {

            }
            try
            {
                string User_settings = string.Empty;
                // Settings whose value is a collection are logged as the name, a line break, their
                // items run together with no separator, and another line break. For example, COM3
                // and COM4 give "COM3COM4". All other settings are logged as "name: value" on one
                // line.
                foreach (SettingsProperty p in Properties.Settings.Default.Properties)
                {
                    ICollection var = Properties.Settings.Default[p.Name] as ICollection;
                    if (var != null)
                    {
                        User_settings += p.Name + ":";
                        User_settings += Environment.NewLine;
                        foreach (Object single_value in var)
                        {
                            User_settings += single_value.ToString();
                        }
                        User_settings += Environment.NewLine;

                    }
                    else
                    {
                        User_settings += p.Name + ": " + Properties.Settings.Default[p.Name];
                        User_settings += Environment.NewLine;
                    }
                }
                // The whole settings text goes into the log as a single entry under the title
                // "User Settings".
                Add_line_to_log_file("User Settings", User_settings);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds a ServerSettingsInfo from four saved settings: baud rate, port list, distance
        /// format and time format. The port list is copied into a new array, so the returned list
        /// is separate from the StringCollection in the settings.
        /// </summary>
        private static ServerSettingsInfo Get_server_settings_info()
        {
            ServerSettingsInfo info = new ServerSettingsInfo();
            // The array is sized to the current port count so that CopyTo fills it exactly.
            string[] com_array = new string[Properties.Settings.Default.Last_used_com_ports.Count];

            info.update_version_baud_rate = Properties.Settings.Default.update_version_baud_rate;
            Properties.Settings.Default.Last_used_com_ports.CopyTo(com_array, 0);
            info.Last_used_com_ports = com_array.ToList();
            info.distance_format_feet = Properties.Settings.Default.distance_format_feet;
            info.time_format_twelve_hours = Properties.Settings.Default.time_format_twelve_hours;

            return info;
        }

        /// <summary>
        /// Returns the cached object in GlobalVariables, not a fresh read of Properties.Settings.
        /// It reflects the last value assigned to Server_settings.
        /// </summary>
        public static ServerSettingsInfo Get_server_settings()
        {
            return GlobalVariables.Server_settings;
        }

        /// <summary>
        /// Writes the fields into Properties.Settings and saves them. Last_used_com_ports must not
        /// be null, because ToArray is called on it.
        /// </summary>
        private static void Set_server_settings_info(ServerSettingsInfo new_settings)
        {
            Properties.Settings.Default.update_version_baud_rate = new_settings.update_version_baud_rate;
            StringCollection com_ports_collection = new StringCollection();
            com_ports_collection.AddRange(new_settings.Last_used_com_ports.ToArray());
            Properties.Settings.Default.Last_used_com_ports = com_ports_collection;
            Properties.Settings.Default.distance_format_feet = new_settings.distance_format_feet;
            Properties.Settings.Default.time_format_twelve_hours = new_settings.time_format_twelve_hours;
            Properties.Settings.Default.Dealer_logo_image_path = new_settings.Dealer_logo_image_path;
            Properties.Settings.Default.Save();
            Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// The same object is kept in the global and then written to disk. Later changes made to
        /// that object through the global are not saved until this method is called again.
        /// </summary>
        public static void Set_server_settings(ServerSettingsInfo new_settings)
        {
            GlobalVariables.Server_settings = new_settings;
            Set_server_settings_info(GlobalVariables.Server_settings);
        }

        /// <summary>
        /// Runs only while Network_connection is true. Each file that is missing locally or differs
        /// from the remote copy is queued in Remote_server_files_to_download, keyed by its HTTP URL
        /// and mapped to its local path.
        /// </summary>
        private static void Check_for_new_files_to_download(ProjectType project_type)
        {
            if (Network_connection)
            {
                FtpAPI ftp = new FtpAPI("<FTP_USER>", "<FTP_PASSWORD>");

                // A new dictionary is made on each call, so entries queued by an earlier call are
                // dropped. A key that repeats makes Add throw, which ends the scan through the
                // catch below.
                Remote_server_files_to_download = new Dictionary<string, string>();

                List<FtpFileInfoType> remote_file_date_time_list = new List<FtpFileInfoType>();
                try
                {
                    remote_file_date_time_list = ftp.Get_info_files(Ftp_server_folder_path);
                    foreach (FtpFileInfoType item in remote_file_date_time_list)
                    {
                        FileInfo fi = new FileInfo(Application_local_folder_path + item.Path.Trim('/'));

                        // web.config is skipped; the files listed after it are still checked.
                        if (fi.Name == "web.config")
                        {
                            continue;
                        }

                        //check if file not exsist in local folder
                        if (!File.Exists(Application_local_folder_path + item.Path))
                        {
                            Remote_server_files_to_download.Add(Http_server_folder_path + item.Path,
                                Application_local_folder_path + item.Path);
                        }
                        // check if file on remote server was modifyed or file lenth has changed
                        else if ((fi.LastWriteTime < item.Date_time) ||
                                (fi.Length != item.Size))
                        {
                            // A local file counts as stale when it is older than the remote
                            // timestamp or when its size differs. The local copy is deleted at
                            // once, before any download happens.
                            fi.Delete();
                            Remote_server_files_to_download.Add(Http_server_folder_path + item.Path,
                                Application_local_folder_path + item.Path);

                            //cleanup the local db folder
                            if (item.Path == LOCAL_ZIP_FILE_NAME_LOCAL_DB_TAMPLATE)
                            {
                                // When the changed file is the local DB template zip, every file
                                // in the Local DB folder is cleared as well.
                                Delete_all_files(Application_local_folder_path + "Local DB/");
                            }
                        }
                    }

                    // Folders in Folders_to_download_from_remote_server are listed with
                    // Get_all_files and use the same staleness test, but stale files in them are
                    // not deleted here.
                    foreach (string folder in Manager.Folders_to_download_from_remote_server)
                    {
                        remote_file_date_time_list = ftp.Get_all_files(Ftp_server_folder_path + folder + "/");
                        foreach (FtpFileInfoType item in remote_file_date_time_list)
                        {
                            FileInfo fi = new FileInfo(Application_local_folder_path + folder + "/" + item.Path.Trim('/'));
                            if (File.Exists(Application_local_folder_path + folder + "/" + item.Path.Trim('/')))
                            {
                                if (fi.LastWriteTime < item.Date_time ||
                                    fi.Length != item.Size)
                                {
                                    Remote_server_files_to_download.Add(Http_server_folder_path + folder + "/" + item.Path,
                                    Application_local_folder_path + folder + "/" + item.Path);
                                }
                            }
                            else
                            {
                                Remote_server_files_to_download.Add(Http_server_folder_path + folder + "/" + item.Path,
                                Application_local_folder_path + folder + "/" + item.Path);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the network flag is cleared and the view is told that the FTP
                    // connection failed. Entries queued before the error remain in the dictionary.
                    Network_connection = false;
                    Publish(new Events.ServerPropertiesEvent(GlobalVariables.Tests_type_table, GlobalVariables.Software_version_table, "FTP Connection Failed", Network_connection, Work_offline));

                }
                // The pause event is set after the scan whether it succeeded or failed, but only
                // when Network_connection was true on entry.
                Robot_background_thread_pause_event.Set();
            }
        }

        /// <summary>
        /// check if the running instance of the application attached to a debugger
        /// </summary>
        /// <returns>true - attached to debugger disable debug saving feature.</returns>
        public static bool Get_debug_mode()
        {
            return Debugger.IsAttached;
        }
        #endregion
    }
}
