using System;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// One RC robot stand-in, found and connected through Manager as the start program does.
    /// </summary>
    public sealed class ConnectedRobot : IDisposable
    {
        public const string SERIAL = "RC0007788";
        public StandIn Robot { get; }

        public StandIn Sql { get; }

        public ConnectedRobot()
        {
            Sql = new SqlServer().Server;
            Robot = new StandIn("stubs/robot/robot.py", "--type RC --verbose --serial " + SERIAL, "/tmp/server-tests-robot");
            // Clearing first means later Wait_for calls can only match events raised from here on.
            Published.Clear();
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
            Manager.last_mainboard_serial = null;  // a robot new to the station, see UpdateStation.Connect
            // The search is started here and the constructor polls for its result instead of
            // blocking on the call.
            Manager.Find_robot(true, Robot.Link);
            Wait_until_connected();
            // The station tables (tests, BITs, software versions) come from the SQL stand-in; the
            // background thread then looks the robot's configuration up.
            Manager.Check_network_connection();
            Read_settings_again();
            // Polls up to 100 times at 50 ms, about 5 s, for the configuration flag; on timeout it
            // falls through silently and the tests' own asserts report the failure.
            for (int i = 0; i < 100 && !Manager.Robot_info.Robot_configuration_recived; i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Waits for the robot and for the background settings read to finish.
        /// </summary>
        public static void Wait_until_connected()
        {
            // Polls up to 300 times at 50 ms, about 15 s, for both the connection and the full
            // settings flag; it returns without error on timeout, so a failure shows in the
            // caller's asserts.
            for (int i = 0; i < 300 && !(Manager.Robot_info.Is_connected && GlobalVariables.Received_all_robot_settings); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Reads the robot's strings and parameters again, as after a connect.
        /// </summary>
        public static void Read_settings_again()
        {
            // This raises Robot_get_setting_enable; the loop below waits up to 10 s for it to drop
            // back to false, which marks the read as finished.
            Manager.Robot_enable_get_settings();
            for (int i = 0; i < 200 && Manager.Robot_get_setting_enable; i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            Robot.Stop();
            Sql.Stop();
        }
    }

    /// <summary>
    /// Every class marked [Collection("Robot")] shares one ConnectedRobot instance, and xUnit runs
    /// their tests one at a time.
    /// </summary>
    [CollectionDefinition("Robot")]
    public class RobotCollection : ICollectionFixture<ConnectedRobot> { }

    /// <summary>
    /// Robot link and EEPROM settings.
    /// </summary>
    [Collection("Robot")]
    public class RobotLinkTests
    {
        private readonly ConnectedRobot robot;

        public RobotLinkTests(ConnectedRobot robot)
        {
            this.robot = robot;
            ConnectedRobot.Wait_until_connected();
        }

        [Fact]
        public void Found_robot_is_connected_with_its_serial_and_all_its_settings()
        {
            Assert.True(Manager.Robot_info.Is_connected);
            Assert.Equal(GlobalVariables.RobotType.RC_robot, Manager.Robot_info.Robot_type);
            Assert.IsType<RcAPI>(Manager.Robot_api);
            Assert.Equal(ConnectedRobot.SERIAL, Manager.Robot_info.Robot_serial_number);
            Assert.True(GlobalVariables.Received_all_robot_settings);
            // The stand-in's table: the GSM flag (id 2) is 1, its default too.
            var gsm = GlobalVariables.Eeprom_param_values.Single(p => p.Parameter_name == "API_EEPROM_PARAM_ID_ENABLE_GSM");
            Assert.Equal(1, gsm.Parameter_value);
            Assert.Equal(1, gsm.Parameter_default_value);
            Assert.Equal(robot.Robot.Link, Manager.Get_com_setting());
        }

        [Fact]
        public void Written_parameter_and_string_are_read_back()
        {
            // The GSM parameter is addressed by its index in the EepromParameterId enum, kept as a
            // short for both the setter and the getter below.
            short gsm = (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            // Writes 0 and then 1, so the flag ends at 1, the value the first test expects,
            // whatever order the tests run in.
            Assert.True(Manager.Set_robot_eeprom_param(gsm, 0, true));
            Assert.Equal(0, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));
            Assert.True(Manager.Set_robot_eeprom_param(gsm, 1, true));
            Assert.Equal(1, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));

            int name = Manager.Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_NAME");
            Assert.True(Manager.Set_robot_eeprom_string(name, "Meadow"));
            Assert.Equal("Meadow", Manager.Get_robot_eeprom_string_value_by_id(name));
        }

        [Fact]
        public void Lost_robot_is_noticed_and_found_again_when_it_is_back()
        {
            // Clearing before the stop keeps Wait_for from matching a change event from an earlier
            // test.
            Published.Clear();
            robot.Robot.Stop();
            // Waits up to 15 s for the event that reports robot type None.
            Assert.NotNull(Published.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.None, 15000));
            Assert.False(Manager.Robot_info.Is_connected);
            // After the disconnect, a telemetry read by index gives -1.
            Assert.Equal(-1, Manager.Get_robot_telemetry_by_index(Manager.Get_index_of_enum_value("TelemetryIndex", "battery_state"), true));

            robot.Robot.Start();
            Assert.NotNull(Published.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RC_robot, 15000));
            ConnectedRobot.Wait_until_connected();
            Assert.Equal(ConnectedRobot.SERIAL, Manager.Robot_info.Robot_serial_number);
        }

        [Fact]
        public void Closed_port_is_reopened()
        {
            // Close_com_port(true) closes the port and Close_com_port(false) opens it again, as
            // the two Is_open checks show.
            Manager.Close_com_port(true);
            Assert.False(Manager.Robot_api.Robot_communication_device.Is_open());
            Manager.Close_com_port(false);
            Assert.True(Manager.Robot_api.Robot_communication_device.Is_open());
            // A configuration request with the short response time must come back RC_robot,
            // showing that the reopened port carries traffic and is not merely open.
            Assert.Equal(GlobalVariables.RobotType.RC_robot, Manager.Robot_api.Robot_get_configuration(true, Manager.SHORT_TIME_FOR_ROBOT_RESPONSE));
        }

        [Fact]
        public void Frame_with_a_bad_checksum_is_ignored()
        {
            // The message id of Eeprom_string_get and the index of the robot-name string select
            // the Response_info slot an incoming frame of this kind fills.
            int string_get = Manager.Get_robot_api_message_id("Eeprom_string_get");
            int name = Manager.Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_NAME");
            var slot = Manager.Response_info[string_get].api_parameters[name];
            // A nine-byte frame whose second byte is its length; it carries 'X' and 'Y', and its
            // last byte is left for the checksum set next.
            byte[] frame = { 0xAA, 9, (byte)GlobalVariables.Device_types.Robot, (byte)string_get, 0x46, (byte)name, (byte)'X', (byte)'Y', 0 };
            // The checksum over the nine bytes plus one, so the frame's checksum is off by exactly
            // one.
            frame[8] = (byte)(GlobalFunctions.Check_sum(frame, 9) + 1);
            string before = slot.parameter_string;

            // The frame with the wrong checksum must leave the slot's string as it was.
            Manager.Robot_api.Analyze_incoming_communication_packet(frame);
            Assert.Equal(before, slot.parameter_string);

            // With the correct checksum the same frame is accepted and writes "XY" into the slot.
            frame[8] = GlobalFunctions.Check_sum(frame, 9);
            Manager.Robot_api.Analyze_incoming_communication_packet(frame);
            Assert.Equal("XY", slot.parameter_string);
        }
    }
}
