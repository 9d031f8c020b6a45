/*
 * Exercises the connected RC robot StandIn through Manager: telemetry and analog readings,
 * commands and the lines the StandIn prints for them, ROM CRC checks against a software versions
 * table, user messages and notifications, and settings files. Every test shares the Robot
 * collection's ConnectedRobot and waits for its connection in the constructor. Replies arrive on
 * the communication thread, so tests clear Published, trigger a request and wait for the matching
 * event, or poll a field with Read_telemetry_until. Telemetry fields are found by name, so no test
 * depends on enum positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Server;
using Server.Events;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// Telemetry and analog readings, robot commands, robot messages and settings
    /// files, on the connected robot stand-in.
    /// </summary>
    [Collection("Robot")]
    public class RobotCommandsTests
    {
        private readonly ConnectedRobot robot;

        public RobotCommandsTests(ConnectedRobot robot)
        {
            this.robot = robot;
            ConnectedRobot.Wait_until_connected();
        }

        /// <summary>
        /// Looks up a field's index in the TelemetryIndex enum by its name.
        /// </summary>
        private static int Telemetry(string name) => Manager.Get_index_of_enum_value("TelemetryIndex", name);

        /// <summary>
        /// A new reading of the field until it passes the check (another reply can end a
        /// telemetry wait before the telemetry itself arrives), at most ten readings.
        /// </summary>
        private static long Read_telemetry_until(string name, Func<long, bool> check)
        {
            long value = 0;
            // Each pass asks for a fresh reading (true) and stops once check passes; after ten
            // passes the last value is returned anyway, so the caller's own assert reports the
            // failure.
            for (int i = 0; i < 10 && !check(value = Manager.Get_robot_telemetry_by_index(Telemetry(name), true)); i++)
                Thread.Sleep(50);
            return value;
        }

        [Fact]
        public void Telemetry_follows_the_robot_once_and_periodically()
        {
            Assert.True(Manager.Get_robot_telemetry());
            // One telemetry request must fill Robot_info, whose test id then reads 7.
            Assert.Equal(7, Manager.Robot_info.Software_test_id);
            robot.Robot.Send("battery 3");
            Assert.Equal(3, Read_telemetry_until("battery_state", value => value == 3));
            // Without a new request the last reading is kept.
            robot.Robot.Send("battery 1");
            Thread.Sleep(100);
            Assert.Equal(3, Manager.Get_robot_telemetry_by_index(Telemetry("battery_state")));

            Manager.Robot_drive_motors_enable(1, 1, 120, 120);
            Thread.Sleep(100);
            // Driving at 120 must push the left drive current over 300. Periodic telemetry with
            // 100 must then raise the left odometer past the value read before it started.
            Assert.True(Read_telemetry_until("drive_left_current", value => value > 300) > 300);
            long ticks = Manager.Get_robot_telemetry_by_index(Telemetry("drive_odo_left_ticks"));
            Published.Clear();
            Manager.Robot_enable_telemetry(true, 100);
            Assert.NotNull(Published.Wait_for<TelemetryResponseEvent>(e => Manager.Get_robot_telemetry_by_index(Telemetry("drive_odo_left_ticks")) > ticks));
            Manager.Robot_enable_telemetry(false);
            Manager.Robot_drive_motors_enable(1, 1, 0, 0);
            Thread.Sleep(100);
            // After stopping, a fresh reading shows 0 current and also the battery value 1 sent
            // earlier without a request.
            Assert.Equal(0, Read_telemetry_until("drive_left_current", value => value == 0));
            Assert.Equal(1, Manager.Get_robot_telemetry_by_index(Telemetry("battery_state")));
        }

        [Fact]
        public void Short_telemetry_frame_is_read_up_to_its_length()
        {
            // Builds a frame shorter than the telemetry layout: four header bytes, zeros up to
            // wire_state, which holds 5, and a checksum in the last byte. For wire_state 20 the
            // frame is 22 bytes with the checksum at index 21. The software test id, preset to 77,
            // lies past the frame's end and must keep its value.
            var slots = Manager.Response_info[Manager.Get_robot_api_message_id("Telemetry")].api_parameters;
            int state = Telemetry("wire_state"), test_id = Telemetry("software_version_test_id");
            slots[test_id].parameter = 77;
            var frame = new byte[state + 2];
            frame[0] = 0xAA;
            frame[1] = (byte)frame.Length;
            frame[2] = (byte)GlobalVariables.Device_types.Robot;
            frame[3] = (byte)Manager.Get_robot_api_message_id("Telemetry");
            frame[state] = 5;
            frame[frame.Length - 1] = GlobalFunctions.Check_sum(frame, frame.Length);

            Manager.Robot_api.Analyze_incoming_communication_packet(frame);
            Assert.Equal(5, slots[state].parameter);
            Assert.Equal(77, slots[test_id].parameter);
        }

        [Fact]
        public void Analog_readings_follow_the_mow_motor()
        {
            Manager.Robot_mow_motors_enable(2, 100, 100, 1, 1);
            Thread.Sleep(100);
            Published.Clear();
            Manager.Robot_enable_analog_data(false, 0);
            // Analog_data_dictionary gives the mow current's position in the A2d reply's
            // parameters.
            int mow_current = GlobalVariables.Analog_data_dictionary["mow_current"];
            // With the mow motor running, one analog request must bring an A2d reply with mow
            // current over 800, and telemetry must agree.
            Assert.NotNull(Published.Wait_for<AnalogDataResponseEvent>(e => e.Response_info[Manager.Get_robot_api_message_id("A2d")].api_parameters[mow_current].parameter > 800));
            Assert.True(Read_telemetry_until("mow_current", value => value > 800) > 800);
        }

        [Fact]
        public void Commands_reach_the_robot_and_act_on_it()
        {
            // The GSM enable flag is the probe: set to 0, brought back to 1 by the hardware
            // factory default, then moved between 0 and 1 by the calls below.
            short setting = (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            Assert.True(Manager.Set_robot_eeprom_param(setting, 0, true));
            Published.Clear();
            Manager.Robot_factory_default(RobotAPI.FactoryDefaultType.Factory_default_hardware, true, 1000, true);
            var factory = Published.Wait_for<FactoryDefaultEvent>();
            Assert.True(factory.Result);
            Assert.Equal("Factory default hardware Success.", factory.Message);
            Assert.Equal(1, Manager.Get_robot_eeprom_parameter_value_by_index(setting));

            Assert.True(Manager.Robot_reset(true, true));
            Assert.True(Manager.Robot_dummy());
            Assert.True(Manager.Robot_set_gsm_enable_flag(false));
            Assert.Equal(0, Manager.Get_robot_eeprom_parameter_value_by_index(setting));
            // The generic message call by name must also set the flag, here back to 1.
            Manager.Robot_api_message("Eeprom_param_set", new List<uint> { 1 }, setting, 0, true);
            Assert.Equal(1, Manager.Get_robot_eeprom_parameter_value_by_index(setting));
            Assert.True(Manager.Robot_miscellaneous("eeprom_param_id_number", null, false));

            // These calls return nothing, so the StandIn's printed lines show each one arrived
            // with its message id and data. The date line must carry today's day as two hex
            // digits.
            Manager.Final_test_enable();
            Manager.Robot_fake_button_press(2);
            Manager.Robot_remote_control(true, false, true, false, false);
            Manager.Set_robot_date_time();
            Assert.NotNull(robot.Robot.Wait_for_output(line => line.StartsWith("got id 13")));
            Assert.NotNull(robot.Robot.Wait_for_output(line => line == "got id 11 data 02fe"));
            Assert.NotNull(robot.Robot.Wait_for_output(line => line.StartsWith("got id 26 data 64")));
            Assert.NotNull(robot.Robot.Wait_for_output(line => line.StartsWith("got id 28 data 0001" + DateTime.Now.Day.ToString("x2"))));
            // An RC robot also gets the stop/cancel button after the date.
            Assert.NotNull(robot.Robot.Wait_for_output(line => line == "got id 11 data 04fe"));

            Published.Clear();
            Manager.Wait_for_robot_response(true, 2000);
            Assert.NotNull(Published.Wait_for<RobotResponseEvent>());
        }

        private static DataTable Software_versions(int rom_crc)
        {
            var table = new DataTable();
            foreach (string column in new[] { "Robot Type", "Configuration", "Software Version Release Id", "Software Version Test Id", "ROM CRC" })
                table.Columns.Add(column, typeof(int));
            foreach (string column in new[] { "Mainboard Versions", "Software Version Path", "ESB", "Comments" })
                table.Columns.Add(column, typeof(string));
            table.Rows.Add(2, 4, 261, 8, rom_crc, "3,4", "Software Versions/RC_261_8.hex", "ESB-2", "RC");
            return table;
        }

        [Fact]
        public void Rom_crc_check_compares_the_robot_with_its_software_version_row()
        {
            // The StandIn's ROM CRC must match 0x1234, so that case passes and 0x4321 fails.
            // Rom_crc is reset and re-read through Check_for_notifications, polled up to 2.5 s, so
            // each case compares a fresh value.
            foreach (var (rom_crc, pass) in new[] { (0x1234, true), (0x4321, false) })
            {
                Manager.Insert_software_versions_table_to_list(Software_versions(rom_crc));
                Manager.Robot_info.Rom_crc = null;
                Manager.Check_for_notifications();
                for (int i = 0; i < 50 && Manager.Robot_info.Rom_crc == null; i++)
                    Thread.Sleep(50);
                Published.Clear();
                Manager.Robot_check_rom_crc();
                Assert.Equal(pass, Published.Wait_for<RomCrcTestEvent>().Result);
            }
        }

        [Fact]
        public void Robot_messages_from_the_table_are_notified_once()
        {
            var table = new DataTable();
            foreach (string column in new[] { "Message Type", "Robot Type", "Message Id" })
                table.Columns.Add(column, typeof(int));
            table.Columns.Add("Message", typeof(string));
            table.Rows.Add(0, 2, 1, "Lift the robot to the station");
            table.Rows.Add(2, 2, 4, "Rain detected");
            Manager.Insert_robot_user_messages_table_to_list(table);
            // Clears earlier notifications so the ones below are counted afresh.
            Manager.Clear_notification();

            Published.Clear();
            // The StandIn's message line carries ids 1 and 4, matching the two rows. A second
            // request with the same ids must not notify again, leaving one robot message.
            robot.Robot.Send("message 5 1 4 0");
            Manager.Robot_get_user_messages_enable(null, 0);
            Assert.NotNull(Published.Wait_for<UserNotificationEvent>(e => e.Robot_message == "Lift the robot to the station"));
            Assert.NotNull(Published.Wait_for<UserNotificationEvent>(e => e.Stop_reason == "Rain detected"));
            Manager.Robot_get_user_messages_enable(null, 0);
            Thread.Sleep(300);
            Assert.Single(Published.All().OfType<UserNotificationEvent>().Where(e => e.Robot_message != ""));

            // An id the table does not hold is not shown.
            Published.Clear();
            // Id 9 has no table row, so nothing is published.
            robot.Robot.Send("message 1 9 0 0");
            Manager.Robot_get_user_messages_enable(null, 0);
            Thread.Sleep(300);
            Assert.Empty(Published.All().OfType<UserNotificationEvent>());
            robot.Robot.Send("message 0 0 0 0");

            // The same notification text sent twice yields only one UserNotificationEvent.
            Manager.Send_notifications("Check the blades");
            Manager.Send_notifications("Check the blades");
            Assert.Single(Published.All().OfType<UserNotificationEvent>().Where(e => e.Notification == "Check the blades"));
        }

        [Fact]
        public void Settings_saved_to_file_are_loaded_back_onto_the_robot()
        {
            // Deleting every saved settings file makes the first load fail, so the later success
            // can only come from the file this test saves.
            foreach (string file in Manager.Get_robot_settings_List().Values)
                File.Delete(file);
            Published.Clear();
            Manager.Load_robot_settings();
            Assert.False(Published.Wait_for<LoadSettingsResultEvent>().Result);

            short gsm = (short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            Assert.True(Manager.Set_robot_eeprom_param(gsm, 1, true));
            ConnectedRobot.Read_settings_again();
            // Saves the EEPROM and the setting, leaving exactly one settings file that lists the
            // GSM flag as 1.
            Assert.True(Manager.Save_robot_eeprom_to_file());
            Assert.True(Manager.Save_robot_setting());
            var saved = Assert.Single(Manager.Get_robot_settings_List());
            Assert.Contains(",API_EEPROM_PARAM_ID_ENABLE_GSM,1", File.ReadAllText(saved.Value));

            // With the flag set to 0, loading with no path restores 1 from the single saved file;
            // loading by explicit path must do the same.
            Assert.True(Manager.Set_robot_eeprom_param(gsm, 0, true));
            Published.Clear();
            Manager.Load_robot_settings();
            Assert.True(Published.Wait_for<LoadSettingsResultEvent>().Result);
            Assert.Equal(1, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));

            Assert.True(Manager.Set_robot_eeprom_param(gsm, 0, true));
            Manager.Load_robot_settings(saved.Value);
            Assert.Equal(1, Manager.Get_robot_eeprom_parameter_value_by_index(gsm));
        }

    }
}
