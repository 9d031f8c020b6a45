using System;
using System.IO;
using System.Linq;
using System.Threading;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The station on line (SQL, file servers, the Priority ERP), with a robot stand-in whose type
    /// each test picks.
    /// </summary>
    public sealed class UpdateStation : IDisposable
    {
        public const string LINK = "/tmp/server-tests-update-robot";
        /// <summary>
        /// The property initializers start the three servers before the constructor body runs, so
        /// Check_network_connection finds them up.
        /// </summary>
        public StandIn Sql { get; } = new SqlServer().Server;
        public StandIn Files { get; } = new StandIn("stubs/files/file_servers.py", "--root /tmp/server-tests-update-files", "/tmp/server-tests-update-files.link", "/usr/bin/python3");
        public StandIn Erp { get; } = new StandIn("stubs/priority/priority.py", "", "/tmp/server-tests-erp.link");
        public StandIn Robot { get; private set; }

        public UpdateStation()
        {
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
            // Connects once for the whole collection; the station tables it loads feed every
            // Update_check below.
            Manager.Check_network_connection();
        }

        /// <summary>
        /// Puts a robot stand-in of this type (serial TYPE0001234 unless given) on the link and waits
        /// until the station has read it.
        /// </summary>
        public void Connect(string type, GlobalVariables.RobotType robot_type, string serial = null)
        {
            // Without a given serial the type is followed by "0001234"; for example, "RX" gives
            // "RX0001234".
            serial = serial ?? type + "0001234";
            // The old robot is stopped and its disconnect waited for before the new one starts, so
            // the station cannot read the old robot as the new one.
            Disconnect();
            Published.Clear();
            Robot = new StandIn("stubs/robot/robot.py", "--type " + type + " --serial " + serial, LINK);
            // Set_robot_type takes a robot for another one when the mainboard serial it last read
            // differs from the one before; each test's robot is new to the station.
            // A search still running on the last collection's port can take the new robot for
            // another type; a second search then finds it.
            for (int attempt = 0; attempt < 2 && Manager.Robot_info.Robot_type != robot_type; attempt++)
            {
                // Each of the at most two attempts clears the last mainboard serial, searches LINK
                // and polls up to 10 s for both the expected type and serial; the outer loop stops
                // once the type matches.
                Manager.last_mainboard_serial = null;
                Manager.Find_robot(true, LINK);
                for (int i = 0; i < 200 && !(Manager.Robot_info.Robot_type == robot_type && Manager.Robot_info.Robot_serial_number == serial); i++)
                    Thread.Sleep(50);
            }
            // Reads the settings again so the tests see this robot's EEPROM values.
            ConnectedRobot.Read_settings_again();
            // If a second search also misses, the failure message shows the type and serial that
            // were actually read.
            Assert.True(robot_type == Manager.Robot_info.Robot_type, Manager.Robot_info.Robot_type + " " + Manager.Robot_info.Robot_serial_number);
            // The test id comes with the telemetry; every stand-in starts at 7.
            for (int i = 0; i < 50 && Manager.Robot_info.Software_test_id != 7; i++)
            {
                // Telemetry is requested every 100 ms, up to 50 times (about 5 s), until the test
                // id reads 7.
                Manager.Robot_enable_telemetry(null, 0);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Stops the robot stand-in and waits until the station has noticed it is gone.
        /// </summary>
        public void Disconnect()
        {
            // The null-conditional covers the first Connect, when no robot has been started yet.
            Robot?.Stop();
            // Waits up to 15 s, at 50 ms a poll, for the station to mark the robot as
            // disconnected.
            for (int i = 0; i < 300 && Manager.Robot_info.Is_connected; i++)
                Thread.Sleep(50);
        }

        public void Dispose()
        {
            // Stops the robot first, then the servers in the reverse of their start order.
            Disconnect();
            Erp.Stop();
            Files.Stop();
            Sql.Stop();
        }
    }

    [CollectionDefinition("Software update")]
    public class SoftwareUpdateCollection : ICollectionFixture<UpdateStation> { }

    /// <summary>
    /// Software update check, firmware burn and mainboard replacement.
    /// </summary>
    [Collection("Software update")]
    public class SoftwareUpdateTests
    {
        private readonly UpdateStation station;

        public SoftwareUpdateTests(UpdateStation station)
        {
            this.station = station;
        }

        /// <summary>
        /// esb is passed straight to Check_for_software_update; it is null while a robot is
        /// connected, and a name such as "ESB-4" once none is.
        /// </summary>
        private static SoftwareUpdatesEvent Update_check(string esb = null)
        {
            Published.Clear();
            Manager.Check_for_software_update(esb);
            return Published.Wait_for<SoftwareUpdatesEvent>();
        }

        /// <summary>
        /// Burns and waits for the result, then for the robot to report its version.
        /// </summary>
        private static BurningResponseEvent Burn(GlobalVariables.RobotType robot_type, string path = null)
        {
            Published.Clear();
            // Periodic communication is turned off before the burn. A null path burns the file at
            // Software_update_version_path, the one the update check found.
            Manager.Robot_enable_periodic_communication(false);
            Manager.Robot_burnning(robot_type, "115200", path);
            // A burn gets up to 30 s to publish its result.
            return Published.Wait_for<BurningResponseEvent>(timeout_ms: 30000);
        }

        [Fact]
        public void Update_check_follows_the_table_the_robot_and_the_chosen_esb()
        {
            // An RC robot with the default serial RC0001234.
            station.Connect("RC", GlobalVariables.RobotType.RC_robot);
            // The new robot is told of its update once.
            Func<UserNotificationEvent, bool> update_notice = e => e.Notification == "A new robot software is available";
            Assert.NotNull(Published.Wait_for(update_notice));
            // A second notification check, followed by a 500 ms pause, must still leave only one
            // update notice.
            Manager.Check_for_notifications();
            Thread.Sleep(500);
            Assert.Equal(1, Published.All().OfType<UserNotificationEvent>().Count(update_notice));
            var update = Update_check();
            Assert.True(update.Have_update);
            // The table entry for this robot gives version 261.8 and the local file RC_261_8.hex.
            Assert.Equal("261.8", update.Version);
            // Even when an update is found, Error_message carries the recorded mainboard serial
            // and version.
            Assert.Contains("mainboard MBRC0001234 version 4 recorded", update.Error_message);
            Assert.EndsWith("Software Versions/RC_261_8.hex", Manager.Robot_info.Software_update_version_path);

            // Keeps the original table so the finally block can restore it for later tests,
            // because GlobalVariables is shared.
            var table = GlobalVariables.Software_version_table;
            try
            {
                // Rebuilds every row with each mainboard version raised by 10, so no row lists
                // version 4, the version the message above reports for this robot.
                GlobalVariables.Software_version_table = table.Select(row => new GlobalVariables.SoftwareVerions
                {
                    Robot_type = row.Robot_type, Mainboard_versions = row.Mainboard_versions.Select(version => version + 10).ToList(),
                    Software_version_path = row.Software_version_path, esb = row.esb,
                }).ToList();
                update = Update_check();
                Assert.True(update.Check_Fail);
                Assert.StartsWith("Unsupported Mainboard Version", update.Error_message);

                // With an empty table, the check reports that there is no SQL or local database
                // connection.
                GlobalVariables.Software_version_table = new System.Collections.Generic.List<GlobalVariables.SoftwareVerions>();
                Assert.Equal("there is no Connection to the sql server or local DB", Update_check().Error_message);
            }
            finally
            {
                GlobalVariables.Software_version_table = table;
            }

            // With no robot, the ESB chosen by hand picks the version.
            station.Disconnect();
            // With no robot connected, "ESB-4" selects version 262.1 and the RX file, while
            // "ESB-9" matches no row.
            update = Update_check("ESB-4");
            Assert.Equal("262.1", update.Version);
            Assert.EndsWith("Software Versions/RX_262_1.hex", Manager.Robot_info.Software_update_version_path);
            Assert.Equal("Invalid ESB", Update_check("ESB-9").Error_message);
        }

        [Fact]
        public void Rx_update_is_downloaded_and_burned_and_the_robot_answers_with_it()
        {
            // An RX robot with the default serial RX0001234.
            station.Connect("RX", GlobalVariables.RobotType.RX_robot);
            Assert.True(Update_check().Have_update);
            File.Delete(Manager.Application_local_folder_path + "Software Versions/RX_262_1.hex");

            // A file the server lacks is reported, neither burned nor kept.
            string found = Manager.Robot_info.Software_update_version_path;
            Manager.Robot_info.Software_update_version_path = found.Replace("RX_262_1", "RX_262_9");
            File.Delete(Manager.Application_local_folder_path + "Software Versions/RX_262_9.hex");
            Published.Clear();
            Manager.Robot_burnning(GlobalVariables.RobotType.RX_robot, "115200");
            // The missing file shows up only as a progress message; 500 ms later there must be no
            // burn result and no file left on disk.
            Assert.NotNull(Published.Wait_for<UpdateProgressBarEvent>(e => e.Message.StartsWith("Can't Find the file")));
            Thread.Sleep(500);
            Assert.Empty(Published.All().OfType<BurningResponseEvent>());
            Assert.False(File.Exists(Manager.Application_local_folder_path + "Software Versions/RX_262_9.hex"));
            // Restores the path that was found, so the real burn below uses it.
            Manager.Robot_info.Software_update_version_path = found;

            var burned = Burn(GlobalVariables.RobotType.RX_robot);
            Assert.True(burned.Success, burned.Message);
            for (int i = 0; i < 100 && Manager.Robot_info.Software_release_id != 262; i++)
                Thread.Sleep(50);
            Assert.Equal(262, Manager.Robot_info.Software_release_id);
        }

        [Fact]
        public void Cr_burn_reports_pages_and_a_corrupt_file_fails_with_the_programmer_text()
        {
            station.Connect("CR", GlobalVariables.RobotType.CR_robot);
            Assert.True(Update_check().Have_update);
            string corrupt = Path.Combine(Path.GetTempPath(), "corrupt.hex");
            File.WriteAllLines(corrupt, new[] { ":10000000010601000102030405060708090A0B0C9A", ":1000100000000000000000000000000000000000F1" });
            // An explicit path replaces the version path, and the failure must come back with the
            // programmer's text.
            var failed = Burn(GlobalVariables.RobotType.CR_robot, corrupt);
            Assert.False(failed.Success);
            Assert.Equal("Checksum error in line 2 of the hex file", failed.Message);

            // Burns the file the update check found; every progress event published in the burn
            // state must stay within 0 to 100.
            var burned = Burn(GlobalVariables.RobotType.CR_robot);
            Assert.True(burned.Success, burned.Message);
            var progress = Published.All().OfType<UpdateProgressBarEvent>().Where(e => e.State == GlobalVariables.ProccesState.burn).ToList();
            Assert.NotEmpty(progress);
            Assert.All(progress, e => Assert.InRange(e.Progress, 0, 100));
            for (int i = 0; i < 100 && Manager.Robot_info.Software_release_id != 262; i++)
                Thread.Sleep(50);
            Assert.Equal(262, Manager.Robot_info.Software_release_id);
        }

        [Fact]
        public void Mainboard_replacement_writes_the_erp_version_and_an_unknown_serial_is_refused()
        {
            // A new mainboard, not yet carrying the robot's serial number.
            station.Connect("RS", GlobalVariables.RobotType.RS_robot, "RS0000000");
            Published.Clear();
            // A serial the station does not know must be refused; the message, Check_fail and
            // Have_update are shown if the check fails.
            Manager.Robot_mainboard_replacement("XX0000001");
            var refused = Published.Wait_for<MainboardReplecementEvent>();
            Assert.True(refused.Message.Contains("Replacement procedure was: Unsuccessful"), refused.Message + refused.Check_fail + refused.Have_update);

            Published.Clear();
            // The serial in the type plus "0001234" form is accepted and becomes the robot's
            // serial number.
            Manager.Robot_mainboard_replacement("RS0001234");
            var done = Published.Wait_for<MainboardReplecementEvent>();
            Assert.StartsWith("Mainboard Replacement procedure Finished Successfully.", done.Message);
            // The version number puts 261 above the low eight bits and 7 in them, (261 << 8) | 7 =
            // 66823, and the message must show it as a string.
            Assert.Contains("Software model: " + GlobalFunctions.Convert_robot_software_version_to_string((261 << 8) | 7) + " was updated.", done.Message);
            Assert.Contains("4. Tilt Calibration.", done.Message);
            Assert.Equal("RS0001234", Manager.Robot_info.Robot_serial_number);
        }
    }
}
