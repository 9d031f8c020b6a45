using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Remote access (J12): a second RC robot reached through the remote-access server, while the
    /// station's own robot stays on its serial port.
    /// </summary>
    [Collection("Robot")]
    public class RemoteAccessTests
    {
        private const string REMOTE_SERIAL = "RC0009911";

        private static StandIn Remote_robot() => new StandIn("stubs/robot/robot.py", "--type RC --serial " + REMOTE_SERIAL, "/tmp/server-tests-remote-robot");

        private static StandIn Remote_server() => new StandIn("stubs/remote/remote_access.py", "--robot " + REMOTE_SERIAL + "=/tmp/server-tests-remote-robot", "/tmp/server-tests-remote.link");

        /// <summary>
        /// Waits until the search after a switch has found a robot and read its settings, then
        /// reads them once more (over HTTP the connection thread's own read runs beside the
        /// background thread's) and checks the robot's serial.
        /// </summary>
        private static void Wait_for_serial(string serial)
        {
            Thread.Sleep(200);
            for (int i = 0; i < 400 && (Manager.Search_robot_enable || !Manager.Robot_info.Is_connected || Manager.Robot_get_setting_enable); i++)
                Thread.Sleep(50);
            ConnectedRobot.Read_settings_again();
            Assert.Equal(serial, Manager.Robot_info.Robot_serial_number);
        }

        public RemoteAccessTests(ConnectedRobot robot) { }

        [Fact]
        public void Remote_robot_is_read_and_written_through_the_session_then_the_serial_robot_is_back()
        {
            using (Remote_robot())
            using (Remote_server())
            {
                Published.Clear();
                Manager.Remote_access(true, REMOTE_SERIAL, "Station 1");
                var opened = Published.Wait_for<RemoteAccessEvent>(e => !e.In_progress);
                Assert.True(opened.Is_open);
                Assert.Equal(REMOTE_SERIAL, Properties.Settings.Default.Remote_access_robot_serial_number);
                Assert.Equal(opened.Session_id, Properties.Settings.Default.Remote_access_session_id);
                Wait_for_serial(REMOTE_SERIAL);
                Assert.NotNull(Published.Wait_for<RemoteAccessEvent>(e => e.In_progress));

                short gsm = (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
                Assert.True(Manager.Set_robot_eeprom_param(gsm, 0, true));
                Assert.Equal(0, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));

                Manager.Remote_access(false, REMOTE_SERIAL, "Station 1");
                Wait_for_serial(ConnectedRobot.SERIAL);
            }
        }

        [Fact]
        public void Unknown_serial_and_empty_station_go_back_to_the_serial_robot()
        {
            using (Remote_robot())
            using (Remote_server())
            {
                Published.Clear();
                Manager.Remote_access(true, "RC0000404", "Station 1");
                Assert.False(Published.Wait_for<RemoteAccessEvent>().Is_open);
                Wait_for_serial(ConnectedRobot.SERIAL);

                Published.Clear();
                Manager.Remote_access(true, REMOTE_SERIAL, "");
                Assert.Equal("Please enter a vaild robot serial and station name", Published.Wait_for<UserMessageEvent>().Message);
                Manager.Remote_access(false, REMOTE_SERIAL, "");
                Wait_for_serial(ConnectedRobot.SERIAL);
            }
        }
    }
}
