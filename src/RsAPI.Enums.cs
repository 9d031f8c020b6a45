/*
 * Defines the numbers the RsAPI robot interface uses: message ids, byte offsets of telemetry
 * fields, ADC reading positions, EEPROM string and parameter ids, and the subtype, button and BIT
 * ids carried inside some messages. Every type is a plain enum nested in the partial RsAPI class,
 * so the rest of the class names them directly, and a cast to int gives the id itself. The EEPROM
 * parameter ids are laid out in fixed blocks. The logs and lawn-options code rebuilds those ids by
 * adding an entry or zone index to each block's first id, so that code and these blocks share one
 * layout.
 */
namespace Server
{
    public partial class RsAPI : RobotAPI
    {
        /// <summary>
        /// Static, so one object is shared by every RsAPI instance and every partial file of the
        /// class; a lock taken on it serializes callers across all instances, not per instance.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Ids run from 1 to 34 with no gaps and no zero member, so default(ApiMessageId), which is
        /// 0, names no message, and a new id would take 35.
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
            /// <summary>
            /// The highest named id; a larger number cast to this enum has no name and prints as
            /// its number when converted to a string.
            /// </summary>
            rom_memory_test = 34,                   //Команда для тестирования памяти ROM
        }

        /// <summary>
        /// Telemetry fields; each value is the field's byte offset in the telemetry frame and its slot in Response_info.
        /// </summary>
        public enum TelemetryIndex
        {
            /// <summary>
            /// The first field starts at offset 4, so offsets 0 to 3 of the frame belong to no
            /// field named here.
            /// </summary>
            bumper_state = 4,
            bumper_left_reading = 5,
            bumper_right_reading = 6,
            front_wheel_dropoff_state = 7,
            front_wheel_dropoff_reading = 8,
            /// <summary>
            /// A field's width is the gap to the next offset: remote_control_buttons covers 9 to
            /// 12, four bytes, because robot_buttons starts at 13.
            /// </summary>
            remote_control_buttons = 9,
            robot_buttons = 13,
            software_version = 14,
            /// <summary>
            /// Covers two bytes, 15 and 16, since hardware_version_id starts at 17.
            /// </summary>
            software_version_release_id = 15,
            hardware_version_id = 17,
            drive_left_pwm = 18,
            drive_right_pwm = 19,
            /// <summary>
            /// Each drive current covers two bytes: 20 to 21 and 22 to 23.
            /// </summary>
            drive_left_current = 20,
            drive_right_current = 22,
            /// <summary>
            /// Drive speeds take one byte each at 24 and 25, while the mow speeds below take two
            /// bytes each at 29 and 31.
            /// </summary>
            drive_left_speed = 24,
            drive_right_speed = 25,
            drive_overcurrent = 26,
            mow_left_pwm = 27,
            mow_right_pwm = 28,
            mow_left_speed = 29,
            mow_right_speed = 31,
            mow_left_current = 33,
            mow_right_current = 35,
            mow_left_temperature = 37,
            mow_right_temperature = 38,
            mow_overcurrent = 39,
            /// <summary>
            /// The three accelerometer axes take two bytes each at 40, 42 and 44, and wire_state
            /// follows at 46.
            /// </summary>
            accelerometer_x = 40,
            accelerometer_y = 42,
            accelerometer_z = 44,
            wire_state = 46,
            wire_left_amplitude = 47,
            wire_right_amplitude = 48,
            wire_gain = 49,
            wire_signal_detect = 50,
            wire_left_in_out_count = 51,
            wire_right_in_out_count = 53,
            /// <summary>
            /// Covers two bytes, 55 and 56.
            /// </summary>
            drive_odo_robot_heading_direction = 55,
            /// <summary>
            /// The accumulated distance and both tick counters take four bytes each: 57 to 60, 61
            /// to 64 and 65 to 68.
            /// </summary>
            drive_odo_accumulate_distance = 57,
            drive_odo_left_ticks = 61,
            drive_odo_right_ticks = 65,
            humidity_reading = 69,
            /// <summary>
            /// Four bytes, 70 to 73, before handle_state at 74.
            /// </summary>
            front_wheel_odo_ticks = 70,
            handle_state = 74,
            handle_reading = 75,
            battery_capacity_max = 76,
            battery_volt = 77,
            /// <summary>
            /// The eight cell voltages use a two-byte stride: cell n starts at 79 + 2 × (n − 1), so
            /// cell 5 is at 87 and cell 8 ends at 94.
            /// </summary>
            battery_cell_1_volt = 79,
            battery_cell_2_volt = 81,
            battery_cell_3_volt = 83,
            battery_cell_4_volt = 85,
            battery_cell_5_volt = 87,
            battery_cell_6_volt = 89,
            battery_cell_7_volt = 91,
            battery_cell_8_volt = 93,
            battery_temperature = 95,
            battery_capacity = 96,
            /// <summary>
            /// Covers four bytes, 98 to 101, before battery_state at 102.
            /// </summary>
            battery_current = 98,
            battery_state = 102,
            charge_volt = 103,
            charge_current = 105,
            charge_pwm = 107,
            charge_stage = 108,
            charge_source = 109,
            tilt_state = 110,
            tilt_angle_vertical = 111,
            tilt_angle_horizontal = 113,
            slope_state = 115,
            system_switch_state = 116,
            mainboard_temperature = 117,
            ir_sensors = 118,
            motors_direction = 119,
            /// <summary>
            /// system_switch_voltage covers two bytes, 120 and 121, while system_time gets only the
            /// single byte at 122.
            /// </summary>
            system_switch_voltage = 120,
            system_time = 122,
            wire_left_relative_amplitude = 123,
            wire_right_relative_amplitude = 124,
            /// <summary>
            /// Each mow odometer counter covers four bytes: 125 to 128 and 129 to 132.
            /// </summary>
            mow_left_odometer_ticks = 125,
            mow_right_odometer_ticks = 129,
            battery_capacity_charge = 133,
            charge_battery_cell_volt_balance = 135,
            software_version_test_id = 136,
            /// <summary>
            /// The linear amplitudes take four bytes each, at 137 and 141. The frequency
            /// magnitudes, double-frequency magnitudes, phase shifts and sensor gains that follow
            /// take two bytes each, from 145 through 160.
            /// </summary>
            wire_left_linear_amplitude = 137,
            wire_right_linear_amplitude = 141,
            wire_left_frequency_magnitude = 145,
            wire_right_frequency_magnitude = 147,
            wire_left_double_frequency_magnitude = 149,
            wire_right_double_frequency_magnitude = 151,
            wire_left_phase_shift = 153,
            wire_right_phase_shift = 155,
            wire_left_sensor_gain = 157,
            wire_right_sensor_gain = 159,
            /// <summary>
            /// The absolute cell voltages repeat the two-byte stride: cell n starts at 161 + 2 × (n
            /// − 1), so cell 8 is at 175.
            /// </summary>
            battery_cell_1_absolute_volt = 161,
            battery_cell_2_absolute_volt = 163,
            battery_cell_3_absolute_volt = 165,
            battery_cell_4_absolute_volt = 167,
            battery_cell_5_absolute_volt = 169,
            battery_cell_6_absolute_volt = 171,
            battery_cell_7_absolute_volt = 173,
            battery_cell_8_absolute_volt = 175,
            accelerometer_horizontal_raw = 177,
            /// <summary>
            /// The last field; no later offset fixes its width, so the frame's full length cannot
            /// be read from this enum alone.
            /// </summary>
            accelerometer_vertical_raw = 179
        }

        /// <summary>
        /// Positions 0 to 26 have no gaps, so 27 positions are named and each value works as a
        /// zero-based index.
        /// </summary>
        public enum A2dIndex
        {
            humidity = 0,
            mainboard_temperature = 1,
            battery_cell_1_voltage = 2,
            /// <summary>
            /// The cell readings fill positions 2 to 9, so battery_cell_1_n_voltage sits at n + 1;
            /// for example, battery_cell_1_5_voltage is at 6.
            /// </summary>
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
        }

        /// <summary>
        /// EEPROM strings; 0 is the mainboard version name.
        /// </summary>
        public enum EepromStringId
        {
            API_EEPROM_STRING_ID_MAINBOARD_VERSION_NAME = 0,
            /// <summary>
            /// Ids 0 to 3 have no gaps; a string id above 3 has no name here.
            /// </summary>
            API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER = 1,
            API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER = 2,
            API_EEPROM_STRING_ID_ROBOT_NAME = 3
        }

        /// <summary>
        /// EEPROM parameters; 0 holds the debug misc bitmap.
        /// </summary>
        public enum EepromParameterId
        {
            /// <summary>
            /// Ids are sparse: 0 to 2, then blocks from 160. Numbers in between, such as 3 or 159,
            /// have no member, and casting one yields an unnamed value.
            /// </summary>
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 0,
            API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 1,
            API_EEPROM_PARAM_ID_ENABLE_GSM = 2,
            /// <summary>
            /// Ids 160 to 269 form eleven blocks of ten, one block per log column. Entry n, from 1
            /// to 10, sits at the block's first id plus n − 1, so OPERATION_LOG_DATE_3 is 160 + 2 =
            /// 162. The logs code builds the same ids by adding an index to constants equal to
            /// these first ids.
            /// </summary>
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_1 = 160,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_2 = 161,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_3 = 162,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_4 = 163,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_5 = 164,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_6 = 165,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_7 = 166,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_8 = 167,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_9 = 168,
            API_EEPROM_PARAM_ID_OPERATION_LOG_DATE_10 = 169,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_1 = 170,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_2 = 171,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_3 = 172,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_4 = 173,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_5 = 174,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_6 = 175,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_7 = 176,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_8 = 177,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_9 = 178,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TIME_10 = 179,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_1 = 180,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_2 = 181,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_3 = 182,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_4 = 183,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_5 = 184,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_6 = 185,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_7 = 186,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_8 = 187,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_9 = 188,
            API_EEPROM_PARAM_ID_OPERATION_LOG_STOP_REASON_10 = 189,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_1 = 190,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_2 = 191,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_3 = 192,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_4 = 193,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_5 = 194,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_6 = 195,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_7 = 196,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_8 = 197,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_9 = 198,
            API_EEPROM_PARAM_ID_OPERATION_LOG_COUNT_10 = 199,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_1 = 200,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_2 = 201,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_3 = 202,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_4 = 203,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_5 = 204,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_6 = 205,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_7 = 206,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_8 = 207,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_9 = 208,
            API_EEPROM_PARAM_ID_OPERATION_LOG_TYPE_10 = 209,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_1 = 210,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_2 = 211,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_3 = 212,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_4 = 213,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_5 = 214,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_6 = 215,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_7 = 216,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_8 = 217,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_9 = 218,
            API_EEPROM_PARAM_ID_OPERATION_LOG_ZONE_10 = 219,
            /// <summary>
            /// The battery log blocks start at 220, right after the last operation zone id 219, and
            /// fill five blocks up to 269.
            /// </summary>
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_1 = 220,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_2 = 221,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_3 = 222,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_4 = 223,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_5 = 224,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_6 = 225,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_7 = 226,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_8 = 227,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_9 = 228,
            API_EEPROM_PARAM_ID_BATTERY_LOG_DATE_10 = 229,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_1 = 230,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_2 = 231,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_3 = 232,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_4 = 233,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_5 = 234,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_6 = 235,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_7 = 236,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_8 = 237,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_9 = 238,
            API_EEPROM_PARAM_ID_BATTERY_LOG_TIME_10 = 239,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_1 = 240,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_2 = 241,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_3 = 242,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_4 = 243,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_5 = 244,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_6 = 245,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_7 = 246,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_8 = 247,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_9 = 248,
            API_EEPROM_PARAM_ID_BATTERY_LOG_VOLTAGE_10 = 249,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_1 = 250,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_2 = 251,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_3 = 252,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_4 = 253,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_5 = 254,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_6 = 255,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_7 = 256,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_8 = 257,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_9 = 258,
            API_EEPROM_PARAM_ID_BATTERY_LOG_CAPACITY_10 = 259,
            /// <summary>
            /// The zone columns use blocks of seven that start at multiples of ten from 300 to 380.
            /// Zone n sits at the first id plus n − 1, and ids ending in 7, 8 or 9, such as 307,
            /// have no member.
            /// </summary>
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_1 = 260,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_2 = 261,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_3 = 262,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_4 = 263,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_5 = 264,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_6 = 265,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_7 = 266,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_8 = 267,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_9 = 268,
            API_EEPROM_PARAM_ID_BATTERY_LOG_OPERATION_TIME_10 = 269,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_1 = 300,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_2 = 301,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_3 = 302,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_4 = 303,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_5 = 304,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_6 = 305,
            API_EEPROM_PARAM_ID_ZONE_ACTIVE_7 = 306,
            /// <summary>
            /// The lawn-options code lists the first ids 300, 310 … 380 again, in this order, as
            /// its zone column table, so moving or reordering a block here changes which id a
            /// column reads.
            /// </summary>
            API_EEPROM_PARAM_ID_ZONE_AREA_1 = 310,
            API_EEPROM_PARAM_ID_ZONE_AREA_2 = 311,
            API_EEPROM_PARAM_ID_ZONE_AREA_3 = 312,
            API_EEPROM_PARAM_ID_ZONE_AREA_4 = 313,
            API_EEPROM_PARAM_ID_ZONE_AREA_5 = 314,
            API_EEPROM_PARAM_ID_ZONE_AREA_6 = 315,
            API_EEPROM_PARAM_ID_ZONE_AREA_7 = 316,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_1 = 320,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_2 = 321,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_3 = 322,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_4 = 323,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_5 = 324,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_6 = 325,
            API_EEPROM_PARAM_ID_ZONE_EDGE_TERMINATE_7 = 326,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_1 = 330,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_2 = 331,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_3 = 332,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_4 = 333,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_5 = 334,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_6 = 335,
            API_EEPROM_PARAM_ID_ZONE_MOWING_HOURS_7 = 336,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_1 = 340,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_2 = 341,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_3 = 342,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_4 = 343,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_5 = 344,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_6 = 345,
            API_EEPROM_PARAM_ID_ZONE_MOWING_FREQUENCY_7 = 346,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_1 = 350,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_2 = 351,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_3 = 352,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_4 = 353,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_5 = 354,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_6 = 355,
            API_EEPROM_PARAM_ID_ZONE_CHARGE_STATION_7 = 356,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_1 = 360,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_2 = 361,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_3 = 362,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_4 = 363,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_5 = 364,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_6 = 365,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_FOLLOW_7 = 366,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_1 = 370,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_2 = 371,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_3 = 372,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_4 = 373,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_5 = 374,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_6 = 375,
            API_EEPROM_PARAM_ID_ZONE_NEAR_WIRE_DISTANCE_7 = 376,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_1 = 380,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_2 = 381,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_3 = 382,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_4 = 383,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_5 = 384,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_6 = 385,
            API_EEPROM_PARAM_ID_ZONE_ISLANDS_7 = 386,
            /// <summary>
            /// The schedule settings occupy 410 to 419, one id each, matching the constants the
            /// lawn-options code reads and writes.
            /// </summary>
            API_EEPROM_PARAM_ID_PROGRAM_ENABLE = 410,
            API_EEPROM_PARAM_ID_SHOW_PROGRAM_ENABLE = 411,
            API_EEPROM_PARAM_ID_INACTIVE_TIME_1_ENABLE = 412,
            API_EEPROM_PARAM_ID_INACTIVE_TIME_2_ENABLE = 413,
            /// <summary>
            /// Stored as whole minutes from a TimeSpan's TotalMinutes, so 08:30 is written as 510.
            /// </summary>
            API_EEPROM_PARAM_ID_INACTIVE_FROM_1 = 414,
            API_EEPROM_PARAM_ID_INACTIVE_TO_1 = 415,
            API_EEPROM_PARAM_ID_INACTIVE_FROM_2 = 416,
            API_EEPROM_PARAM_ID_INACTIVE_TO_2 = 417,
            /// <summary>
            /// Bit d marks day d as inactive: a stored 5, binary 101, sets days 0 and 2.
            /// </summary>
            API_EEPROM_PARAM_ID_INACTIVE_DAYS = 418,
            /// <summary>
            /// Bit z marks zone z as part of the program, packed and unpacked the same way as the
            /// inactive days.
            /// </summary>
            API_EEPROM_PARAM_ID_PROGRAM_ZONES = 419
        }

        /// <summary>
        /// The EEPROM parameters kept in a user-settings file; each value is an EepromParameterId.
        /// </summary>
        public enum UserSettingEepromNames
        {
            /// <summary>
            /// Each member is defined from EepromParameterId, so a cast between the two enums keeps
            /// the id: ENABLE_GSM is 2 in both.
            /// </summary>
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = EepromParameterId.API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP,
            API_EEPROM_PARAM_ID_ENABLE_GSM = EepromParameterId.API_EEPROM_PARAM_ID_ENABLE_GSM
        }

        /// <summary>
        /// Robot Miscellaneous subtypes, sent as the parameter id.
        /// </summary>
        public enum MiscellaneousType
        {
            /// <summary>
            /// Numbering starts at 1, so 0 names no subtype.
            /// </summary>
            eeprom_param_id_number = 1,
            bluetooth_mainboard_serial_number = 2,
            bluetooth_device_name = 3
        }

        /// <summary>
        /// Slots of a Miscellaneous reply in Response_info: 0 is the subtype.
        /// </summary>
        public enum MiscellaneousEepromParameterType
        {
            /// <summary>
            /// Slot 1 holds the EEPROM parameter number that follows the subtype.
            /// </summary>
            eeprom_param_number = 1
        }

        public enum ExternalDataType
        {
            /// <summary>
            /// The only named kind, 1, is the current date and time; other values have no member.
            /// </summary>
            current_date_and_time = 1
        }

        public enum MenuButtonsIndex
        {
            /// <summary>
            /// Only the cancel button is named, at 1; other button indices have no member.
            /// </summary>
            button_cancel = 1
        }

        /// <summary>
        /// Has the same 22 names and values, 0 to 21, as BitNormalNumber below; a value cast from
        /// one enum to the other names the same test only while the two lists match.
        /// </summary>
        public enum BitNormalType
        {
            /// <summary>
            /// 0 means no BIT; tests and calibrations start at 1.
            /// </summary>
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
            /// <summary>
            /// Ids 18 to 21 follow the numbered tests with no gaps.
            /// </summary>
            calibration_wire_maximal_signal = 18,
            calibration_battery_current_1 = 19,
            calibration_battery_current_2 = 20,
            gsm_activate = 21,
        }

        /// <summary>
        /// The BIT ids by name, as Get_bit_error_messages looks them up.
        /// </summary>
        public enum BitNormalNumber
        {
            /// <summary>
            /// Keep this list in step with BitNormalType: both use 0 for none and end at 21.
            /// </summary>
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
            /// <summary>
            /// The highest BIT id, 21.
            /// </summary>
            gsm_activate = 21,
        }
    }
}
