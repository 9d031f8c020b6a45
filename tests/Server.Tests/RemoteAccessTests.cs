using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Remote access: a second RC robot reached through the remote-access server, while the
    /// station's own robot stays on its serial port.
    /// </summary>
    [Collection("Robot")]
    public class RemoteAccessTests
    {
        private const string REMOTE_SERIAL = "RC0009911";

        private static StandIn Remote_robot() => new StandIn("stubs/robot/robot.py", "--type RC --serial " + REMOTE_SERIAL, "/tmp/server-tests-remote-robot");

        private static StandIn Remote_server() => new StandIn("stubs/remote/remote_access.py", "--robot " + REMOTE_SERIAL + "=/tmp/server-tests-remote-robot", "/tmp/server-tests-remote.link");

        /// <summary>
        /// Waits for the connection's first reads (events published since the last Clear), which
        /// end with the robot's debug bitmap, and for the settings read they ask for; then checks
        /// the robot's serial and a parameter written to it, read afresh.
        /// </summary>
        private static void Assert_robot_answers(string serial, uint gsm_value)
        {
            Assert.NotNull(Published.Wait_for<EepromParameterResponseEvent>(e => e.Param_name == "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP", 20000));
            for (int i = 0; i < 400 && Manager.Robot_get_setting_enable; i++)
                Thread.Sleep(50);
            Assert.False(Manager.Robot_get_setting_enable);
            Assert.Equal(serial, Manager.Robot_info.Robot_serial_number);
            short gsm = (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            Assert.True(Manager.Set_robot_eeprom_param(gsm, gsm_value, true));
            Assert.Equal(gsm_value, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));
        }

        /// <summary>
        /// The switch back to the serial port goes through None: the search publishes the serial
        /// robot's type again and reads it.
        /// </summary>
        private static void Assert_serial_robot_is_back()
        {
            Assert.NotNull(Published.Wait_for<ConnectedRobotChangeEvent>(e => e.Robot_type == GlobalVariables.RobotType.RC_robot && e.Connection_type == GlobalVariables.ConnectionType.Serial_port, 20000));
            Assert_robot_answers(ConnectedRobot.SERIAL, 1);
        }

        public RemoteAccessTests(ConnectedRobot robot) { }

        /// <summary>
        /// A session with the remote robot, then the serial robot; each read and written afresh.
        /// </summary>
        private static void Session_then_serial_robot()
        {
            Published.Clear();
            Manager.Remote_access(true, REMOTE_SERIAL, "Station 1");
            var opened = Published.Wait_for<RemoteAccessEvent>(e => !e.In_progress);
            Assert.True(opened.Is_open);
            Assert.Equal(REMOTE_SERIAL, Properties.Settings.Default.Remote_access_robot_serial_number);
            Assert.Equal(opened.Session_id, Properties.Settings.Default.Remote_access_session_id);
            Assert_robot_answers(REMOTE_SERIAL, 0);
            Assert.NotNull(Published.Wait_for<RemoteAccessEvent>(e => e.In_progress));

            Published.Clear();
            Manager.Remote_access(false, REMOTE_SERIAL, "Station 1");
            Assert_serial_robot_is_back();
        }

        [Fact]
        public void Remote_robot_is_read_and_written_through_the_session_then_the_serial_robot_is_back()
        {
            using (Remote_robot())
            using (Remote_server())
                Session_then_serial_robot();
        }

        [Fact]
        public void After_a_session_a_refused_session_and_an_empty_station_the_serial_robot_is_back()
        {
            using (Remote_robot())
            using (Remote_server())
            {
                Session_then_serial_robot();

                // The refused session and the empty station follow one another, as a user's tries
                // do, while the station is still finding its serial robot again; neither needs
                // the switch back.
                Published.Clear();
                Manager.Remote_access(true, "RC0000404", "Station 1");
                Assert.False(Published.Wait_for<RemoteAccessEvent>(e => !e.In_progress).Is_open);
                Manager.Remote_access(true, REMOTE_SERIAL, "");
                Assert.Equal("Please enter a vaild robot serial and station name", Published.Wait_for<UserMessageEvent>().Message);
                Assert_serial_robot_is_back();

                // A refused session alone goes back to the serial robot too.
                Published.Clear();
                Manager.Remote_access(true, "RC0000404", "Station 1");
                Assert.False(Published.Wait_for<RemoteAccessEvent>(e => !e.In_progress).Is_open);
                Assert_serial_robot_is_back();
            }
        }
    }
}
