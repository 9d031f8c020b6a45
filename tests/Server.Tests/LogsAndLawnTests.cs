/*
 * Reads and changes operation logs, battery run-time logs and lawn options through Manager for
 * both robot families. The RC tests share the Robot collection's ConnectedRobot and wait for its
 * connection. Each re-reads the robot's settings, clears Published, then waits for the event
 * Manager publishes with the tables. ConnectedRsRobot is a separate collection fixture: it starts
 * an RS StandIn, points Find_robot at its link and waits until the robot type is RS and the first
 * operation log date has arrived. Changes are sent, settings are read again and the data is
 * fetched a second time to show the robot kept them.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Operation and battery logs and lawn options of the RC robot stand-in.
    /// </summary>
    [Collection("Robot")]
    public class LogsAndLawnTests
    {
        /// <summary>
        /// Taking ConnectedRobot joins the Robot collection fixture; each test then blocks until
        /// the robot link is up.
        /// </summary>
        public LogsAndLawnTests(ConnectedRobot robot)
        {
            ConnectedRobot.Wait_until_connected();
        }

        /// <summary>
        /// Turns a day offset into the text the tables show for a robot date; Robot_date(5) is the
        /// expected newest operation row.
        /// </summary>
        private static string Robot_date(int day) => GlobalFunctions.Convert_date_robot_to_pc(9400 + day);

        [Fact]
        public void Rc_logs_are_read_newest_first_and_erased()
        {
            // Settings are read again so the logs reflect the robot's current state. Published is
            // cleared so Wait_for cannot pick up an older OperationLogResponseEvent.
            ConnectedRobot.Read_settings_again();
            Published.Clear();
            Manager.Get_operation_log_data();
            var logs = Published.Wait_for<OperationLogResponseEvent>();
            DataTable operations = logs.Operation_events_log_table, batteries = logs.Battery_run_time_log_table;
            // Ten rows, newest first: row 0 holds the Robot_date(5) entry with Index 1, and four
            // undated rows read Not Set.
            Assert.Equal(10, operations.Rows.Count);
            Assert.Equal(Robot_date(5), operations.Rows[0]["Operation Date"]);
            Assert.Equal("1", operations.Rows[0]["Index"].ToString());
            Assert.Equal(4, operations.Rows.Cast<DataRow>().Count(row => (string)row["Operation Date"] == "Not Set"));
            // The battery table starts at Robot_date(0) and its last row, 9, is Not Set.
            Assert.Equal(Robot_date(0), batteries.Rows[0]["Date"]);
            Assert.Equal("Not Set", batteries.Rows[9]["Date"]);

            Published.Clear();
            Manager.Erase_battery_run_time_log_data();
            // The erase is followed by a fresh log event, allowed up to 20 s; every battery row,
            // date and voltage alike, must then read Not Set.
            batteries = Published.Wait_for<OperationLogResponseEvent>(timeout_ms: 20000).Battery_run_time_log_table;
            Assert.All(batteries.Rows.Cast<DataRow>(), row => Assert.Equal("Not Set", row["Date"]));
            Assert.All(batteries.Rows.Cast<DataRow>(), row => Assert.Equal("Not Set", row["Battery Voltage"]));
        }

        [Fact]
        public void Rc_schedule_is_read_changed_and_read_back()
        {
            ConnectedRobot.Read_settings_again();
            Published.Clear();
            Manager.Get_lawn_options_data();
            var lawn = Published.Wait_for<LawnOptionsResponseEvent>();
            // RC lawn options come as seven rows plus the alternative schedule, and
            // Lawn_options_info stays null, the reverse of the RS test below.
            Assert.Equal(7, lawn.Lawn_options_table.Rows.Count);
            Assert.Equal("Zone Main", lawn.Lawn_options_table.Rows[0]["Zone Name"]);
            Assert.Equal("Active", lawn.Lawn_options_table.Rows[0]["Active/ Inactive"]);
            Assert.Equal("Not Set", lawn.Lawn_options_table.Rows[3]["Active/ Inactive"]);
            // The Area text depends on the saved distance_format_feet setting, so the expected
            // range follows it.
            Assert.Equal(Server.Properties.Settings.Default.distance_format_feet ? "0-500" : "0-50", lawn.Lawn_options_table.Rows[0]["Area"]);
            Assert.Null(lawn.Lawn_options_info);
            var schedule = lawn.Lawn_options_alternative_info;
            // Days 0 and 6 are off, day 1 leaves at 09:00 for 01:30, and an inactive day has an
            // empty mow time.
            Assert.Equal(new[] { false, true, true, true, true, true, false }, schedule.active_days);
            Assert.Equal(TimeSpan.FromHours(9), schedule.departure_time[1]);
            Assert.Equal("01:30", schedule.mow_time_required[1]);
            Assert.Equal("", schedule.mow_time_required[0]);

            // Day 0 is turned from inactive to active at 08:15 for 45 minutes in zone 2. Settings
            // are re-read before fetching, so the check sees what the robot stored, not the local
            // copy.
            schedule.active_days[0] = true;
            schedule.departure_time[0] = new TimeSpan(8, 15, 0);
            schedule.mow_time_required[0] = "00:45";
            schedule.active_zones[0] = 2;
            Assert.True(Manager.Send_lawn_options_data(schedule));
            ConnectedRobot.Read_settings_again();
            Published.Clear();
            Manager.Get_lawn_options_data();
            var changed = Published.Wait_for<LawnOptionsResponseEvent>().Lawn_options_alternative_info;
            Assert.True(changed.active_days[0]);
            Assert.Equal(new TimeSpan(8, 15, 0), changed.departure_time[0]);
            Assert.Equal("00:45", changed.mow_time_required[0]);
            Assert.Equal(2, changed.active_zones[0]);
        }
    }

    /// <summary>
    /// An RS robot stand-in, found and connected through Manager.
    /// </summary>
    public sealed class ConnectedRsRobot : IDisposable
    {
        public StandIn Robot { get; } = new StandIn("stubs/robot/robot.py", "--type RS --serial RS0004455", "/tmp/server-tests-rs-robot");

        public ConnectedRsRobot()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
            // Passing true starts a search limited to the StandIn's link; the loop polls every 50
            // ms, up to 15 s, until Robot_info reports an RS robot.
            Manager.Find_robot(true, Robot.Link);
            for (int i = 0; i < 300 && Manager.Robot_info.Robot_type != GlobalVariables.RobotType.RS_robot; i++)
                Thread.Sleep(50);
            // Done once the first operation log date (EEPROM id 160) has been read.
            for (int i = 0; i < 300 && GlobalFunctions.Get_eeprom_value_by_id(160, GlobalVariables.Eeprom_param_values) <= 0; i++)
            {
                // Every 50th pass (i = 0, 50, 100, ...) asks for the settings again while waiting;
                // after 300 passes, 15 s, the constructor returns anyway.
                if (i % 50 == 0)
                    Manager.Robot_enable_get_settings();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Stops the RS StandIn after the last test of the RS robot collection.
        /// </summary>
        public void Dispose() => Robot.Stop();
    }

    [CollectionDefinition("RS robot")]
    public class RsRobotCollection : ICollectionFixture<ConnectedRsRobot> { }

    /// <summary>
    /// Logs and lawn options of an RS robot.
    /// </summary>
    [Collection("RS robot")]
    public class RsLogsAndLawnTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit create ConnectedRsRobot before these tests.
        /// </summary>
        public RsLogsAndLawnTests(ConnectedRsRobot robot) { }

        [Fact]
        public void Rs_logs_and_schedule_follow_the_robot()
        {
            // The search must have switched Manager.Robot_api to RsAPI; the EEPROM parameters are
            // then refreshed before the logs are fetched.
            Assert.IsType<RsAPI>(Manager.Robot_api);
            Assert.True(Manager.Get_robot_eeprom_parameters());
            Published.Clear();
            Manager.Get_operation_log_data();
            var logs = Published.Wait_for<OperationLogResponseEvent>();
            Assert.Equal(Robot_date(5), logs.Operation_events_log_table.Rows[0]["Operation Date"]);
            // For RS the newest row also names its stop reason, and battery row 5 is Not Set.
            Assert.Equal("Charge Problem", logs.Operation_events_log_table.Rows[0]["Operation Stop Reason"]);
            Assert.Equal("Not Set", logs.Battery_run_time_log_table.Rows[5]["Date"]);

            Published.Clear();
            // Here the operation log is erased, the one the RC test leaves alone, and the emptied
            // table must arrive within 20 s.
            Manager.Erase_operation_log_data();
            logs = Published.Wait_for<OperationLogResponseEvent>(timeout_ms: 20000);
            Assert.All(logs.Operation_events_log_table.Rows.Cast<DataRow>(), row => Assert.Equal("Not Set", row["Operation Date"]));

            Published.Clear();
            Manager.Get_lawn_options_data();
            var lawn = Published.Wait_for<LawnOptionsResponseEvent>();
            // RS lawn options have ten columns and come as Lawn_options_info, with the alternative
            // schedule null.
            Assert.Equal(10, lawn.Lawn_options_table.Columns.Count);
            Assert.Null(lawn.Lawn_options_alternative_info);
            var info = lawn.Lawn_options_info;
            Assert.True(info.program_enable);
            Assert.Equal(TimeSpan.FromHours(10), info.inactive_hour_from_1);
            Assert.True(info.inactive_days[0] && info.inactive_days[6] && !info.inactive_days[3]);

            // Day 3 becomes inactive and the first inactive period now ends at 13:30. The EEPROM
            // is read again before fetching, so the check sees the robot's values.
            info.inactive_days[3] = true;
            info.inactive_hour_to_1 = new TimeSpan(13, 30, 0);
            Assert.True(Manager.Send_lawn_options_data(info));
            Assert.True(Manager.Get_robot_eeprom_parameters());
            Published.Clear();
            Manager.Get_lawn_options_data();
            var changed = Published.Wait_for<LawnOptionsResponseEvent>().Lawn_options_info;
            Assert.True(changed.inactive_days[3]);
            Assert.Equal(new TimeSpan(13, 30, 0), changed.inactive_hour_to_1);
        }

        /// <summary>
        /// Same conversion as in LogsAndLawnTests, so both robot types are compared against the
        /// same dates.
        /// </summary>
        private static string Robot_date(int day) => GlobalFunctions.Convert_date_robot_to_pc(9400 + day);
    }
}
