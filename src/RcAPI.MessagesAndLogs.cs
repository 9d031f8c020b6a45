/*
 * Turns two ten-slot history logs, kept as EEPROM parameter values in
 * GlobalVariables.Eeprom_param_values, into DataTables for display, and wipes them by writing back
 * the sentinel values that the readers show as unset. Each reader and its eraser use the same id
 * arithmetic, a base id plus slot 0–9, so a base id changed in one must also be changed in the
 * other. The operation events table is also sorted by day count and time, both descending, and
 * then renumbered, while the battery table keeps slot order. The enums name message ids, test
 * kinds, zones, drive commands and A2D channels, and a ROM CRC request can wait on an
 * acknowledgement event.
 */
using System.Threading;
using System.Timers;
using System.Data;

namespace Server
{
    public partial class RcAPI : RobotAPI
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// Values start at 1, so the default value 0 of a BitType variable matches no member.
        /// </summary>
        public enum BitType
        {
            normal = 1,          //BIT тест без наблюдения оператора
            failure = 2,          //BIT тест с выявление неисправности
            final_test = 3          //Стендовое тестирование с выполнением испытательных операций
        };

        public enum BitFailureType
        {
            system = 0,
            wire = 1,
            front_wheel = 2,
            mow = 3,
            drive = 4,
            tilt = 5,
            battery = 6,
            button = 7
        }

        public enum BitNormalType
        {
            none = 0,
            calibrate_wire = 1,
            calibrate_front_wheel = 2,
            calibrate_battery_voltage = 3,
            calibrate_tilt = 4,
            test_drive = 5,
            test_mow = 6,
            test_front_wheel_dropoff = 7,
            test_tilt = 8,
            test_humidity = 9,
            test_wire_on = 10,
            test_wire_off = 11,
            test_button = 12,
            test_battery = 13,
            test_gsm_email = 14,
            test_ui = 15,
            test_bluetooth = 16,
            test_gsm_http = 17,
            calibration_wire_maximal_signal = 18,
            calibration_battery_current_1 = 19,
            calibration_battery_current_2 = 20,
            gsm_activate = 21,
        }

        public enum AutomaticOperationMode
        {
            automatic_operation_edge = 1,
            automatic_operation_scan = 2,
            automatic_operation_go_to_base = 3,
            automatic_operation_learn_subzone_entry_point = 4,
            automatic_operation_learn_zone_edge_distance = 5,
            automatic_operation_edge_terminate_test = 6,
            automatic_operation_follow_wire_near_wire_test = 7,
        }

        //Команды на движение
        public enum DriveCommandIdType
        {
            drive_command_id_stop = 1,
            drive_command_id_forward = 2,
            drive_command_id_backward = 3,
            drive_command_id_left = 4,
            drive_command_id_right = 5,
            drive_command_id_curve = 6,
        }

        public enum AutomaticOperationZone
        {
            automatic_operation_zone_main = 0,
            automatic_operation_zone_a = 1,
            automatic_operation_zone_b = 2,
            automatic_operation_zone_main_subzone_1 = 3,
            automatic_operation_zone_main_subzone_2 = 4,
            automatic_operation_zone_main_subzone_3 = 5,
            automatic_operation_zone_main_subzone_4 = 6,
            automatic_operation_zone_current = 255,
        }



        /// <summary>
        /// Robot_get_rom_crc below does not cast this enum; it asks
        /// Manager.Get_robot_api_message_id for the id by the string "rom_memory_test".
        /// </summary>
        public enum ApiMessageId
        {
            A2d = 1,                        //Оцифрованные значения АЦП
            Telemetry = 2,                        //Значения телеметрии
            Bit = 3,                      /*BIT*/
            Acknowledge = 4,                     /*Подтверждение приёма запроса? */
            Dummy = 5,                      /*Фиктивное сообщение для тестов */
            Eeprom_param_get = 6,                    /*Запросить значение параметра  */
            Eeprom_param_set = 7,                    /*Установить значение параметра */
            Factory_default = 8,                     /*Установить знач. по умолчанию */
            Eeprom_string_get = 9,                   /*Получить значение параметра типа строка */
            Menu_place_set = 10,                     /*Перепрыгнуть в указанный пункт меню */
            Fake_button_press = 11,                  /*Фиктивное нажатие кнопки */
            Eeprom_param_get_default = 12,                 /*Получить значение параметра по умолчанию */
            Final_test_enable = 13,                        /*Включение/выключение режима FINAL_TEST */
            Reset = 14,                     /*Перезагрузить контроллер */
            Robot_configuration = 15,                    /*Параметры конфигурации робота */
            Sleep = 16,                    /*Выключить робота до внешнего события */
            Charge_prepare = 17,                   /*  преддверии начала работы на базе */
            Charge_exit = 18,                   /*  режима зарядки */
            Mow_motor = 19,                   /*Управление моторами ножей */
            Drive_navigation = 20,                   /*Режим навигации после сигнала в зоне по кабелю */
            Automatic_operation = 21,                   /*Режим автоматического обхода границы или автоматического сканирования */
            Miscellaneous = 22,                   /*Дополнительные параметры */
            eeprom_string_set = 23,                   /*Установить знчение параметра типа строка */
            drive_motor = 24,                   /*Управление моторами хода */
            user_message = 25,                   /*Сообщения, подлежащие передаче оператору */
            remote_control = 26,                   /*Управление роботом с пульта радиоуправления */
            special_information = 27,                   /*Сообщение в терминал разработчика, не передаются пользователю(приоритет отличен от отправки на сервер и операторский терминал)*/
            external_data = 28,             /*Запрос на получение данных от внешнего устройтва и передача данных во внешнее устройство*/
            eeprom_params_get = 29,             /*Запрос на получение параметров, аналог Eeprom_param_get*/
            eeprom_default_params_get = 30,             /*Запрос на получение параметров по умолчанию, аналог Eeprom_param_get_default*/
            eeprom_params_set = 31,
            eeprom_params_get_1 = 32,
            robot_operation_information_get = 33,
            rom_memory_test = 34,                   //Команда для тестирования памяти ROM
        }

        /// <summary>
        /// Member order gives the column indexes 0–6 that Get_battery_run_time_log_table writes
        /// through, so reordering members moves values into other columns.
        /// </summary>
        public enum BatteryRunTimeLogColumns
        {
            index,
            date,
            day_count,
            time,
            battery_voltage,
            battery_capacity,
            operation_time_minutes
        }

        /// <summary>
        /// Channels run consecutively from 0 to 26, and 255 stands apart from them as the
        /// all-values request.
        /// </summary>
        public enum A2dType
        {
            humidity = 0,
            mainboard_temperature = 1,
            battery_cell_1_voltage = 2,
            battery_cell_1_2_voltage = 3,
            battery_cell_1_3_voltage = 4,
            battery_cell_1_4_voltage = 5,
            battery_cell_1_5_voltage = 6,
            battery_cell_1_6_voltage = 7,
            battery_cell_1_7_voltage = 8,
            battery_cell_1_8_voltage = 9,
            front_wheel_dropoff = 10,
            charge_voltage = 11,
            wire_amplitude = 12,
            mow_current = 13,
            drive_left_current = 14,
            drive_right_current = 15,
            mow_temperature = 16,
            mainboard_version = 17,
            battery_temperature = 18,
            system_switch_voltage = 19,
            battery_high_current = 20,
            battery_low_current = 21,
            robot_button_stop_disconnect = 22,
            drive_motor_left_version = 23,
            drive_motor_right_version = 24,
            front_wheel_odometer = 25,
            robot_button_setting = 26,
            all_parameters = 255, //Специальное значение для запроса всех значений
        }

        /// <summary>
        /// Builds ten rows, one per log slot, each from seven EEPROM values read at the base id
        /// plus the slot number. It then sorts them and renumbers the first column in display
        /// order.
        /// </summary>
        public override DataTable Get_operation_events_log_table()
        {
            DataTable result_table = GlobalFunctions.Get_table_with_columns(Operation_events_log_table_columns);
            // The day count is a number, so it sorts by value ("10" above "9").
            result_table.Columns[2].DataType = typeof(long);

            // Slot i reads the ids base+i, so every base must have ten free consecutive ids after
            // it.
            for (int i = 0; i < 10; i++)
            {
                DataRow  row = result_table.NewRow();

                long drive_speed = GlobalFunctions.Get_eeprom_value_by_id(API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_SPEED + i, GlobalVariables.Eeprom_param_values);
                long in_out_count = GlobalFunctions.Get_eeprom_value_by_id(API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_IN_OUT_COUNT + i, GlobalVariables.Eeprom_param_values);
                long charge_stage = GlobalFunctions.Get_eeprom_value_by_id(API_MSG_TYPE_RC_TELEMETRY_CHARGE_STAGE + i, GlobalVariables.Eeprom_param_values);
                long is_bumper_pressed = GlobalFunctions.Get_eeprom_value_by_id(API_MSG_TYPE_RC_TELEMETRY_BUMPER_STATE + i, GlobalVariables.Eeprom_param_values);
                // The bases 238, 248 and 258 are ten apart, so slots 0–9 read ids 238–267 with no
                // overlap between the three fields.
                long battery_capacity = GlobalFunctions.Get_eeprom_value_by_id(238 + i, GlobalVariables.Eeprom_param_values);
                long stop_reason_type = GlobalFunctions.Get_eeprom_value_by_id(248 + i, GlobalVariables.Eeprom_param_values);
                long zone_id = GlobalFunctions.Get_eeprom_value_by_id(258 + i, GlobalVariables.Eeprom_param_values);

                // This is only the slot number; it is overwritten by the renumbering after the
                // sort.
                row[0] = i + 1;
                row[1] = drive_speed != -1 ? GlobalFunctions.Convert_date_robot_to_pc(drive_speed) : "Not Set";
                // Unset is stored as DBNull rather than text because the column was typed long
                // above, and a string such as "Not Set" could not be stored in it.
                row[2] = in_out_count != -1 ? (object)in_out_count : System.DBNull.Value;
                // Unlike the other columns, an unset time becomes an empty string rather than "Not
                // Set".
                row[3] = charge_stage != 0xFFFF ? GlobalFunctions.Convert_time_minutes_robot_to_pc(charge_stage).ToString() : "";
                row[4] = is_bumper_pressed != 0xFFFF ? is_bumper_pressed.ToString() : "Not Set";
                row[5] = battery_capacity != 0xFF ? battery_capacity.ToString() : "Not Set";

                // Values past the end of the name array give an empty cell. For example, the 0xFF
                // (255) written by Erase_operation_log shows as empty unless the array has more
                // than 255 names.
                if (stop_reason_type < GlobalVariables.Operation_stop_reason_type_name.Length)
                    row[6] = GlobalVariables.Operation_stop_reason_type_name[stop_reason_type];
                else
                    row[6] = "";

                // The 0xFF written by Erase_operation_log fails this test and shows as "None".
                if (zone_id < 255)
                    row[7] = GlobalVariables.Zone_name[zone_id];
                else
                    row[7] = "None";

                result_table.Rows.Add(row);
            }

            // The names are read from the table, so the sort expression follows whatever names
            // Operation_events_log_table_columns supplies.
            string day_count = result_table.Columns[2].ColumnName; //2-й индекс: день счета
            string time = result_table.Columns[3].ColumnName;  //3-й это время

            DataView dv = new DataView(result_table);
            // Newest events first: day count descending (empty last), then time descending.
            dv.Sort = $"{day_count} DESC, {time} DESC";
            // ToTable copies the rows in view order into a new table, and that copy replaces the
            // unsorted one.
            result_table = dv.ToTable();

            int index = 0;

            // Numbering follows the new order. For example, if slots 4 and 7 hold the two highest
            // day counts, they become rows 1 and 2.
            foreach (DataRow row in result_table.Rows)
            {
                row[0] = ++index;
            }

            return result_table;
        }

        /// <summary>
        /// Reads six EEPROM values for each of ten slots and formats them into a row in slot order.
        /// Unlike the operation events table, it is not sorted.
        /// </summary>
        public override DataTable Get_battery_run_time_log_table()
        {
            DataTable result_table = GlobalFunctions.Get_table_with_columns(Battery_run_time_log_table_columns);

            for (int i = 0; i < 10; i++)
            {
                DataRow row = result_table.NewRow();

                // The base ids here (32, 54, 117, 127, 137, 150) are the same ones
                // Erase_battery_run_time_log resets, and each sentinel checked here matches the
                // value it writes.
                long date = GlobalFunctions.Get_eeprom_value_by_id(32 + i, GlobalVariables.Eeprom_param_values);
                long operation_time = GlobalFunctions.Get_eeprom_value_by_id(137 + i, GlobalVariables.Eeprom_param_values);
                long day_count = GlobalFunctions.Get_eeprom_value_by_id(54 + i, GlobalVariables.Eeprom_param_values);
                long battery_voltage = GlobalFunctions.Get_eeprom_value_by_id(127 + i, GlobalVariables.Eeprom_param_values);
                long battery_capacity = GlobalFunctions.Get_eeprom_value_by_id(150 + i, GlobalVariables.Eeprom_param_values);
                long operation_time_minutes = GlobalFunctions.Get_eeprom_value_by_id(117 + i, GlobalVariables.Eeprom_param_values);

                // Cells are addressed through BatteryRunTimeLogColumns, so the enum order must
                // match the column order from Battery_run_time_log_table_columns.
                row[(int)BatteryRunTimeLogColumns.index] = i + 1;
                // Both date and day count use -1 as unset, while the other fields use 0xFFFF.
                row[(int)BatteryRunTimeLogColumns.date] = date != -1 ? GlobalFunctions.Convert_date_robot_to_pc(date) : "Not Set";
                row[(int)BatteryRunTimeLogColumns.day_count] = day_count != -1 ? day_count.ToString() : "Not Set";
                // The time column and the operation_time_minutes column come from different ids
                // (137+i and 117+i) but go through the same minute conversion.
                row[(int)BatteryRunTimeLogColumns.time] = operation_time != 0xFFFF ? GlobalFunctions.Convert_time_minutes_robot_to_pc(operation_time).ToString() : "Not Set";
                row[(int)BatteryRunTimeLogColumns.battery_voltage] = battery_voltage != 0xFFFF ? battery_voltage.ToString() : "Not Set";
                row[(int)BatteryRunTimeLogColumns.battery_capacity] = battery_capacity != 0xFFFF ? battery_capacity.ToString() : "Not Set";
                row[(int)BatteryRunTimeLogColumns.operation_time_minutes] = operation_time_minutes != 0xFFFF ? GlobalFunctions.Convert_time_minutes_robot_to_pc(operation_time_minutes).ToString() : "Not Set";

                result_table.Rows.Add(row);
            }

            return result_table;
        }

        /// <summary>
        /// Writes the sentinel values that Get_operation_events_log_table shows as unset, seven
        /// writes per slot, 70 in all.
        /// </summary>
        public override void Erase_operation_log()
        {
            // The periodic connection check is paused for the batch of thirty-plus updates and
            // turned on again after them.
            Manager.Robot_check_connection(false);

            // Each value matches the check in the reader: -1 for the date and day count, 0xFFFF
            // for the time and the next field, and 0xFF for the last three.
            for (int i = 0; i < 10; i++)
            {
                Update_eeprom(API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_SPEED + i, -1L);
                Update_eeprom(API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_IN_OUT_COUNT + i, -1L);
                Update_eeprom(API_MSG_TYPE_RC_TELEMETRY_CHARGE_STAGE + i, 0xFFFFL);
                Update_eeprom(API_MSG_TYPE_RC_TELEMETRY_BUMPER_STATE + i, 0xFFFFL);
                Update_eeprom(238 + i, 0xFFL);
                Update_eeprom(248 + i, 0xFFL);
                Update_eeprom(258 + i, 0xFFL);
            }

            Manager.Robot_check_connection(true);
        }

        /// <summary>
        /// Resets all ten battery log slots to the sentinels Get_battery_run_time_log_table shows
        /// as "Not Set", 60 writes in all. Unlike Erase_operation_log, it does not pause the
        /// connection check around them.
        /// </summary>
        public override void Erase_battery_run_time_log()
        {
            for (int i = 0; i < 10; i++)
            {
                Update_eeprom(32 + i, -1L);
                Update_eeprom(137 + i, 0xFFFFL);
                Update_eeprom(54 + i, -1L);
                Update_eeprom(127 + i, 0xFFFFL);
                Update_eeprom(150 + i, 0xFFFFL);
                Update_eeprom(117 + i, 0xFFFFL);
            }
        }

        /// <summary>
        /// Sends the ROM memory test request with no payload. It returns false only when
        /// wait_for_ack is set and no acknowledgement arrives within max_waiting_time milliseconds;
        /// every other path returns true, including the path where it does not wait at all.
        /// </summary>
        public override bool Robot_get_rom_crc(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            // The reset comes before the send so that a signal left over from an earlier reply
            // cannot satisfy the wait below.
            Get_rom_crc_reset_event.Reset();                   //Семафор генерируется при получении сообщения подтверждения загрузки
            Robot_packet_send(Robot_prepare_packet_to_send(Manager.Get_robot_api_message_id("rom_memory_test"), 0, 0, null));
            if (wait_for_ack)
            {
                // With the default of 500, the wait blocks the calling thread for up to half a
                // second.
                if (!Get_rom_crc_reset_event.WaitOne(max_waiting_time))
                    return false;

                // After the acknowledgement, a further fixed 100 ms delay passes before true is
                // returned.
                Thread.Sleep(100);
                return true;
            }
            // Without waiting, true only means the packet was handed to Robot_packet_send.
            return true;
        }
    }
}
