using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The SQL Server stand-in on the port the code names (sql-*.example point here).
    /// </summary>
    public sealed class SqlServer : IDisposable
    {
        public StandIn Server { get; } = new StandIn("stubs/sqlserver/sqlserver.py", "--data /tmp/server-tests-sql", "/tmp/server-tests-sql.link");

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("Station tables")]
    public class StationTablesCollection : ICollectionFixture<SqlServer> { }

    /// <summary>
    /// Station tables and test authoring.
    /// </summary>
    [Collection("Station tables")]
    public class StationTablesTests
    {
        private readonly SqlServer sql;

        public StationTablesTests(SqlServer sql)
        {
            this.sql = sql;
        }

        /// <summary>
        /// The backup for a catalog sits under the local folder as "Local DB/&lt;catalog&gt;.mdb".
        /// </summary>
        private static string Local_db_file(string catalog) => Manager.Application_local_folder_path + "Local DB/" + catalog + ".mdb";

        private static void Load_robotools_tables_and_back_them_up()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            // No robot: the background thread then has no robot settings to read first.
            Manager.Find_robot(false);
            // Waits up to 10 s for any robot left connected by earlier tests to drop off.
            for (int i = 0; i < 200 && Manager.Robot_info.Is_connected; i++)
                Thread.Sleep(50);
            // The background thread's first connection check ends before this one starts.
            for (int i = 0; i < 200 && Manager.Renew_communication_retry == 0; i++)
                Thread.Sleep(50);
            // Deleting the backup means the File.Exists check in the wait loop can only be met by
            // a new backup.
            File.Delete(Local_db_file("SW_ROBOTOOLS"));
            // Clearing here means the ServerPropertiesEvent the tests read comes from this
            // connection check.
            Published.Clear();
            Manager.Check_network_connection();
            // The background thread backs the loaded tables up when it next runs.
            Manager.Robot_enable_get_settings();
            // Waits up to 30 s until the backup file exists and no table is left waiting to be
            // backed up.
            for (int i = 0; i < 600 && !(File.Exists(Local_db_file("SW_ROBOTOOLS")) && Manager.Remote_sql_server_tables_to_backup.Count == 0); i++)
                Thread.Sleep(50);
        }

        private static void Assert_robotools_tables_loaded()
        {
            var test = GlobalVariables.Tests_type_table.Single(t => t.Test_name == "Battery check");
            Assert.Equal("Battery check", test.Test_name);
            Assert.Equal(TimeSpan.FromMinutes(2), test.Required_time);
            Assert.True(test.Show_in_tests);
            // Reversed, the command ids are 2 then 1, so the test holds its commands in the order
            // 1, 2.
            Assert.Equal(new[] { 2, 1 }, test.Test_commands.Select(c => c.Command_id).Reverse());
            Assert.Equal(91, test.Test_commands.Single(c => c.Command_id == 2).Test_Results.Single().Result_index);
            // Robot type 2 lists mainboard versions 3 and 4.
            Assert.Equal(new[] { 3, 4 }, GlobalVariables.Software_version_table.Single(v => v.Robot_type == 2).Mainboard_versions);
            Assert.Equal(new[] { "left speed", "right speed", "mow current", "spare" }, GlobalVariables.Debug_info_Table.Single(d => d.Debug_id == 1).Debug_data.Select(p => p.Name));
            Assert.Equal("speed", GlobalVariables.Bit_input_params_table.Single(p => p.robot_type == 2).input_params[0].param_name);
            Assert.Equal(2, GlobalVariables.Bit_error_messages_table.Count(m => m.robot_type == 2));
            Assert.Contains(GlobalVariables.Robot_user_messages, m => m.Message == "Rain detected" && m.Message_type == GlobalVariables.RobotMessageType.Stop_reason);
        }

        [Fact]
        public void Tables_load_from_sql_server_and_are_backed_up_locally()
        {
            Load_robotools_tables_and_back_them_up();

            Assert.True(Manager.Remote_sql_server_connection);
            Assert.False(Manager.Work_offline);
            Assert.Contains("SQL Connection OK", Published.Wait_for<ServerPropertiesEvent>().Message);
            Assert_robotools_tables_loaded();
            Assert.True(File.Exists(Local_db_file("SW_ROBOTOOLS")));
            Assert.True(File.Exists(Local_db_file("SW_ROBOT_BIT_TESTS")));
        }

        [Fact]
        public void Without_sql_server_the_station_works_offline_from_the_backup()
        {
            Load_robotools_tables_and_back_them_up();
            // Emptying the tests table means the later assert can pass only if the offline load
            // fills it again from the local backup.
            GlobalVariables.Tests_type_table = new List<GlobalVariables.TestType>();
            // The server is restarted in finally so later tests in the collection find it up.
            sql.Server.Stop();
            try
            {
                // A test written to the server that answered before fails, and the caller is told.
                Manager.Insert_new_test(new List<GlobalVariables.TestType> { New_test("Wire left", true) });
                Assert.Equal(1, Published.Wait_for<AddNewTestEvent>().Error_counts);
                // That server is not asked for the next test id once it is gone.
                Assert.Equal(-1, Manager.Get_last_test_id());
                Published.Clear();
                // With the server down, this check switches the station to offline work.
                Manager.Check_network_connection();

                Assert.False(Manager.Remote_sql_server_connection);
                Assert.True(Manager.Work_offline);
                Assert.Contains("SQL connection error", Published.Wait_for<ServerPropertiesEvent>().Message);
                // The same values must now come from the local backup files.
                Assert_robotools_tables_loaded();
            }
            finally
            {
                sql.Server.Start();
            }
        }

        private static GlobalVariables.TestType New_test(string name, bool with_device)
        {
            // Robot type 2, configurations 3 and 4, and release 261; with_device adds one device
            // named "Robot", and the single command has one result that expects the value 1.
            var test = new GlobalVariables.TestType { Test_name = name, Robot_type = 2, Robot_configuration = new List<int> { 3, 4 }, Software_release_id = 261, Show_in_tests = true };
            test.Devices = with_device ? new List<GlobalVariables.TestDeviceType> { new GlobalVariables.TestDeviceType { Device_name = "Robot", Default_com = "/tmp/robot" } } : new List<GlobalVariables.TestDeviceType>();
            var command = new GlobalVariables.TestCommandType { Command_id = 1, Command_name = "Ask", Command_function = GlobalVariables.CommandFunctions.User_message, User_message = "Ready?" };
            command.Test_Results = new List<GlobalVariables.TestResultType> { new GlobalVariables.TestResultType { Command_id = 1, Result_name = "answer", Expected_values = new List<int> { 1 } } };
            test.Test_commands = new List<GlobalVariables.TestCommandType> { command };
            return test;
        }

        [Fact]
        public void New_tests_are_written_together_a_test_without_devices_or_results_too_and_a_failed_insert_rolls_back()
        {
            // As Robotest, then waits up to 10 s for the background thread's first connection
            // check to finish.
            Manager.Client_up(GlobalVariables.ProjectType.Robotest, "test");
            for (int i = 0; i < 200 && Manager.Renew_communication_retry == 0; i++)
                Thread.Sleep(50);
            // Get_last_test_id gives the id the next test will take. With N as this value, a batch
            // of two takes N and N+1, reports N+1 and moves the counter to N+2. The bare test then
            // takes N+2 and the counter moves to N+3, and the failed batch leaves it at N+3.
            int next_id = Manager.Get_last_test_id();
            Assert.True(next_id > 1);

            Published.Clear();
            Manager.Insert_new_test(new List<GlobalVariables.TestType> { New_test("Wire left", true), New_test("Wire right", true) });
            var added = Published.Wait_for<AddNewTestEvent>();
            Assert.Equal(next_id + 1, added.New_test_id);
            // A batch written without errors reports an empty error text.
            Assert.Equal("", added.Error_messages);
            Assert.Equal(next_id + 2, Manager.Get_last_test_id());

            var bare = New_test("No devices", false);
            // The bare test has no devices and a command with no results, and it must still be
            // written.
            bare.Test_commands[0].Test_Results.Clear();
            Published.Clear();
            Manager.Insert_new_test(new List<GlobalVariables.TestType> { bare });
            added = Published.Wait_for<AddNewTestEvent>();
            Assert.Equal(next_id + 2, added.New_test_id);
            Assert.Equal(0, added.Error_counts);
            Assert.Equal(next_id + 3, Manager.Get_last_test_id());

            // A name longer than its column fails the second test's insert: neither is kept.
            Published.Clear();
            // The second test's 300-character name fails its insert, so the first test is rolled
            // back too and the counter stays at N+3.
            Manager.Insert_new_test(new List<GlobalVariables.TestType> { New_test("Wire back", true), New_test(new string('x', 300), true) });
            var failed = Published.Wait_for<AddNewTestEvent>();
            Assert.Equal(1, failed.Error_counts);
            Assert.Contains("length", failed.Error_messages);
            Assert.Equal(next_id + 3, Manager.Get_last_test_id());
        }

        [Fact]
        public void Api_messages_and_enums_are_listed_for_rs_and_rc()
        {
            Assert.Contains("Robot_configuration", Manager.Get_all_api_messages(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RS_robot));
            Assert.Equal(34, Manager.Get_all_api_messages(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot).Count);
            Assert.Contains("eeprom_param_id_number", Manager.Get_api_message_details(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot, "Miscellaneous"));
            // RC's Telemetry message has no parameter details.
            Assert.Empty(Manager.Get_api_message_details(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot, "Telemetry"));
            Assert.Contains("humidity", Manager.Get_sub_enum_as_list(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RS_robot, "A2d"));
            Assert.Contains("battery_state", Manager.Get_sub_enum_as_list(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot, "Telemetry"));
            // Key 5 of BitNormalType is "test_drive", the same id as TEST_DRIVE in TestingTests.
            Assert.Equal("test_drive", Manager.Get_enum_as_dictionary(GlobalVariables.DeviceType.Robot, GlobalVariables.RobotType.RC_robot, "BitNormalType")[5]);
            // Docking-station enums are looked up with robot type None.
            Assert.Contains("get_parameters", Manager.Get_enum_as_list(GlobalVariables.DeviceType.DockingStation, GlobalVariables.RobotType.None, "MiscellaneousType"));
        }
    }
}
