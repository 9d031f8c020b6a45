/*
 * Drives three serial test fixtures (ATE, docking station, multimeter) against StandIn processes
 * while the robot link is paused for the whole collection. FixtureStation is an xUnit collection
 * fixture. Its constructor brings the station up, adds a serial robot device, switches off robot
 * search and periodic communication, then waits so the connection thread lets go of the port.
 * Dispose turns periodic communication back on after the last test. Each test adds its device and
 * checks Manager keeps the same instance in Devices. It then opens the link through
 * FixtureStation.Open, drives the device and closes it before the StandIn is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Server.API;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The station with its robot link paused, so a test fixture can have the serial port.
    /// </summary>
    public sealed class FixtureStation : IDisposable
    {
        public FixtureStation()
        {
            // Starts the session the tests run in; the robot device is added before its search and
            // periodic traffic are switched off, leaving its serial port free for the fixtures.
            Manager.Client_up(GlobalVariables.ProjectType.Robotools, "test");
            Manager.Add_new_device(GlobalVariables.DeviceType.Robot, GlobalVariables.ConnectionType.Serial_port);
            // Passing false keeps the robot search off, so no search takes the port while the
            // fixtures use it.
            Manager.Find_robot(false);
            Manager.Robot_enable_periodic_communication(false);
            // A robot search already under way (every robot type on the last robot's port) ends
            // before the connection thread pauses.
            Thread.Sleep(4000);
        }

        /// <summary>
        /// Points the station's serial port at the stand-in and opens it.
        /// </summary>
        public static void Open(CommunicationType device, StandIn stand_in, GlobalVariables.DeviceType device_type)
        {
            // Points the device at the StandIn's Link with RobotType.None. Open must then succeed,
            // so a test stops here instead of failing later on a closed port.
            device.Update_port_parameters(stand_in.Link, device_type, GlobalVariables.RobotType.None);
            Assert.True(device.Open());
        }

        /// <summary>
        /// Runs once after the last test of the collection, handing the serial line back to the
        /// robot's periodic communication.
        /// </summary>
        public void Dispose() => Manager.Robot_enable_periodic_communication(true);
    }

    /// <summary>
    /// xUnit builds one FixtureStation before the first test of this collection and disposes it
    /// after the last. Tests in one collection do not run in parallel, so two fixtures never hold
    /// the port at once.
    /// </summary>
    [CollectionDefinition("Test fixtures")]
    public class FixturesCollection : ICollectionFixture<FixtureStation> { }

    /// <summary>
    /// Test fixtures: ATE, docking station and bench multimeter, each added with
    /// Add_new_device.
    /// </summary>
    [Collection("Test fixtures")]
    public class FixturesTests
    {
        /// <summary>
        /// The unused FixtureStation parameter is what makes xUnit create the shared station before
        /// these tests run.
        /// </summary>
        public FixturesTests(FixtureStation station) { }

        /// <summary>
        /// Polls every 50 ms, at most 100 times (about five seconds), then asserts once more, so a
        /// condition that never turns true fails the test.
        /// </summary>
        private static void Wait_until(Func<bool> check)
        {
            for (int i = 0; i < 100 && !check(); i++)
                Thread.Sleep(50);
            Assert.True(check());
        }

        [Fact]
        public void Ate_opens_and_closes_gardens_drives_and_reads_its_a2d_and_an_unacknowledged_command_fails()
        {
            // The using block disposes the StandIn even when an assertion throws.
            using (var ate = new StandIn("stubs/robot/robot.py", "--type ATE", "/tmp/server-tests-ate"))
            {
                Manager.Add_new_device(GlobalVariables.DeviceType.ATE, GlobalVariables.ConnectionType.Serial_port);
                // Manager.Ate_api must be the very object stored under the ATE index in Devices,
                // so calls through Ate_api reach the device opened next.
                Assert.Same(Manager.Ate_api, Manager.Devices[(int)GlobalVariables.DeviceType.ATE]);
                FixtureStation.Open(Manager.Ate_api.Robot_communication_device, ate, GlobalVariables.DeviceType.ATE);

                // Each command is checked twice: its return value, then the line the StandIn
                // prints once it has acted on the frame.
                Assert.True(Manager.Ate_api.Open_garden(AteAPI.GardenType.A, AteAPI.GardenLength.Three_hundred_meter, AteAPI.WireThickness.One_ohm));
                Assert.NotNull(ate.Wait_for_output(line => line.StartsWith("gardens open: A 300m 1 ohm;")));
                Assert.True(Manager.Ate_api.Open_leds(new[] { true, false, true, false, true }));
                Assert.NotNull(ate.Wait_for_output(line => line.Contains("leds [1, 0, 1, 0]")));
                // Drive_motors_enable returns nothing, so only the StandIn's output shows the
                // speeds 60 and 40 arrived.
                Manager.Ate_api.Drive_motors_enable(1, 1, 60, 40);
                Assert.NotNull(ate.Wait_for_output(line => line.EndsWith("drive [60, 40]")));

                // The reply arrives asynchronously. The test waits for a garden current of 450,
                // then reads the other A2d values from the same reply without waiting.
                Manager.Ate_api.Robot_get_analog_data();
                Wait_until(() => Manager.Ate_api.A2d_parameters[(int)AteAPI.A2dType.Garden_current] == 450);
                Assert.Equal(600, Manager.Ate_api.A2d_parameters[(int)AteAPI.A2dType.Drive_motor_1_current]);
                Assert.Equal(25200, Manager.Ate_api.A2d_parameters[(int)AteAPI.A2dType.Battery_volt]);

                Assert.True(Manager.Ate_api.Close_all_gardens());
                Assert.NotNull(ate.Wait_for_output(line => line.StartsWith("gardens open: none;")));

                // After ack 0 the next garden command goes unacknowledged, so Open_garden must
                // return false.
                ate.Send("ack 0");
                Assert.False(Manager.Ate_api.Open_garden(AteAPI.GardenType.B, AteAPI.GardenLength.One_hundred_meter));
                // Closes the port before the StandIn is disposed at the end of the using block.
                Manager.Ate_api.Robot_communication_device.Close("test");
            }
        }

        [Fact]
        public void Docking_station_takes_a_signal_type_and_reports_its_parameters()
        {
            using (var dock = new StandIn("stubs/robot/robot.py", "--type DOCK", "/tmp/server-tests-dock"))
            {
                Manager.Add_new_device(GlobalVariables.DeviceType.DockingStation, GlobalVariables.ConnectionType.Serial_port);
                var docking_station = Manager.Docking_station_api;
                Assert.Same(docking_station, Manager.Devices[(int)GlobalVariables.DeviceType.DockingStation]);
                FixtureStation.Open(docking_station.Robot_communication_device, dock, GlobalVariables.DeviceType.DockingStation);

                // After set_signal_type C, the get_parameters reply fills
                // docking_station_parameters, where the signal type then reads 3 alongside the
                // other reported values.
                Assert.True(docking_station.Robot_send_miscellaneous((int)DockingStationAPI.MiscellaneousType.set_signal_type, new List<byte> { (byte)DockingStationAPI.Wire_signal_type.C }, true));
                Assert.True(docking_station.Robot_send_miscellaneous((int)DockingStationAPI.MiscellaneousType.get_parameters, new List<byte>(), true));
                var parameters = docking_station.docking_station_parameters;
                Assert.Equal(0x0203u, parameters[(int)DockingStationAPI.Docking_station_parameters.software_version_release_id]);
                Assert.Equal(3u, parameters[(int)DockingStationAPI.Docking_station_parameters.monitor_get_signal_type]);
                Assert.Equal(95u, parameters[(int)DockingStationAPI.Docking_station_parameters.amplitude_percent]);
                Assert.Equal(300u, parameters[(int)DockingStationAPI.Docking_station_parameters.garden_length]);
                Assert.Equal(3000u, parameters[(int)DockingStationAPI.Docking_station_parameters.frequency_peak]);
                docking_station.Robot_communication_device.Close("test");
            }
        }

        [Fact]
        public void Multimeter_reads_volts_with_sign_and_point_then_amperes_after_clear()
        {
            using (var meter = new StandIn("stubs/robot/robot.py", "--type METER", "/tmp/server-tests-meter"))
            {
                Manager.Add_new_device(GlobalVariables.DeviceType.Mulitimeter, GlobalVariables.ConnectionType.Serial_port);
                var multimeter = Manager.Multimeter_api;
                Assert.Same(multimeter, Manager.Devices[(int)GlobalVariables.DeviceType.Mulitimeter]);
                // Clearing before the port opens drops any reading left over from an earlier test.
                multimeter.Measurement_clear();
                FixtureStation.Open(multimeter.Multimeter_communication_device, meter, GlobalVariables.DeviceType.Mulitimeter);

                // The first reading of a unit is kept until the next clear.
                meter.Send("value 12.34 V");
                // The pause lets the new value arrive before the clear, so the first reading kept
                // after the clear is 12.34 and not an older one.
                Thread.Sleep(300);
                multimeter.Measurement_clear();
                Wait_until(() => multimeter.Measurement_get_voltage() == 12.34);
                // A blank leading digit counts as 0.
                meter.Send("value 500 V");
                Thread.Sleep(300);
                multimeter.Measurement_clear();
                Wait_until(() => multimeter.Measurement_get_voltage() == 500);
                // Checks the sign and decimal point: -0.500 must come out as exactly -0.5.
                meter.Send("value -0.500 V");
                Thread.Sleep(300);
                multimeter.Measurement_clear();
                Wait_until(() => multimeter.Measurement_get_voltage() == -0.5);
                // With only volts kept, the ampere reading is null and the setup counts as invalid
                // for amperes; the section below shows both flip once amperes are kept.
                Assert.True(multimeter.Measurement_valid_voltage());
                Assert.Null(multimeter.Measurement_get_ampere());
                Assert.True(multimeter.Measurement_invalid_setup_ampere());

                // The volts kept stay the voltage reading while amperes come in.
                meter.Send("value 1.500 A");
                Wait_until(() => multimeter.Measurement_valid_ampere());
                Assert.Equal(-0.5, multimeter.Measurement_get_voltage());
                // Only after a clear does the voltage turn invalid and the ampere reading 1.5 take
                // its place.
                multimeter.Measurement_clear();
                Wait_until(() => multimeter.Measurement_get_ampere() == 1.5);
                Assert.False(multimeter.Measurement_valid_voltage());
                Assert.False(multimeter.Measurement_invalid_setup_ampere());

                // The ohm flag lies in the high nibble of the units: an ohm reading is no voltage.
                meter.Send("value 1.000 Ohms");
                Thread.Sleep(300);
                multimeter.Measurement_clear();
                Wait_until(() => multimeter.Measurement_invalid_setup_ampere());
                Assert.False(multimeter.Measurement_valid_voltage());
                multimeter.Multimeter_communication_device.Close("test");
            }
        }
    }
}
