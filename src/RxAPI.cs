/*
 * Maps the RX robot's protocol onto the shared RobotAPI machinery. The constructor hands the
 * connection type to the base class and then builds the family tables. Two overrides change how
 * replies are read: the EEPROM string reply is parsed by the base class and its three string slots
 * are then copied into Manager.Robot_info, while the BIT reply goes to RcAPI's static parser
 * together with this object's Response_info. The nested enums fix the numbers used on the wire:
 * message ids, telemetry byte offsets, A2D channels, EEPROM ids, Miscellaneous subtypes and BIT
 * test ids.
 */
namespace Server
{
    ///<summary>
    /// RX robot API: the RC message numbering and telemetry layout.
    ///</summary>
    public class RxAPI : RobotAPI
    {
        /// <summary>
        /// The connection type is only passed on to RobotAPI; nothing else is configured from it
        /// here.
        /// </summary>
        public RxAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type)
        {
            // This runs after the base constructor has finished, so the tables are built on a
            // fully constructed base object.
            Build_family_tables();
        }

        /// <summary>
        /// The serial numbers and mainboard name go to Manager, as for RS and RC robots.
        /// </summary>
        public override void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            // The base parse runs first, and the reads below take their strings from Response_info
            // after it has had its turn.
            base.Analyze_incoming_eeprom_string_get_message(incoming_packet);
            // Index 9 is the value of ApiMessageId.Eeprom_string_get. The api_parameters slots
            // follow EepromStringId: 1 is the robot serial number, 2 the mainboard serial number
            // and 0 the mainboard version name.
            Manager.Robot_info.Robot_serial_number = Response_info[9].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = Response_info[9].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = Response_info[9].api_parameters[0].parameter_string;
        }

        /// <summary>
        /// The BIT reply is read as RC's.
        /// </summary>
        public override void Analyze_incoming_bit_message(byte[] incoming_packet) => RcAPI.Analyze_incoming_rc_bit_message(Response_info, incoming_packet);

        /// <summary>
        /// Message numbers run from 1 to 34 with no gaps. The value of Eeprom_string_get is written
        /// out as 9 in the override above, so renumbering that member means changing that index as
        /// well.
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
            /// <summary>
            /// eeprom_params_get (29) and eeprom_default_params_get (30) pair with the
            /// single-parameter requests Eeprom_param_get (6) and Eeprom_param_get_default (12).
            /// </summary>
            eeprom_params_get = 29,             /*Запрос на получение параметров, аналог Eeprom_param_get*/
            eeprom_default_params_get = 30,             /*Запрос на получение параметров по умолчанию, аналог Eeprom_param_get_default*/
            eeprom_params_set = 31,
            eeprom_params_get_1 = 32,
            robot_operation_information_get = 33,
            rom_memory_test = 34,                   //Команда для тестирования памяти ROM
        }

        /// <summary>
        /// Telemetry fields; each value is the field's byte offset in the telemetry frame and its slot in Response_info.
        /// </summary>
        public enum TelemetryIndex
        {
            /// <summary>
            /// Offsets 0 to 3 have no entry, so the first named field is at 4. Because each value
            /// is also a Response_info slot, a new field needs an offset no other field occupies.
            /// The gap to the next value shows how much room a field has. For example,
            /// remote_control_buttons at 6 has 6 to 9, since robot_buttons starts at 10.
            /// </summary>
            front_wheel_dropoff_state = 4,
            front_wheel_dropoff_reading = 5,
            remote_control_buttons = 6,
            robot_buttons = 10,
            software_version = 11,
            software_version_release_id = 12,
            hardware_version_id = 14,
            drive_left_pwm = 15,
            drive_right_pwm = 16,
            drive_left_current = 17,
            /// <summary>
            /// drive_left_current at 17 and drive_right_current at 19 leave two bytes for each
            /// current.
            /// </summary>
            drive_right_current = 19,
            drive_left_speed = 21,
            drive_right_speed = 22,
            drive_overcurrent = 23,
            mow_pwm = 24,
            mow_speed = 25,
            mow_current = 27,
            mow_temperature = 29,
            mow_overcurrent = 30,
            accelerometer_x = 31,
            accelerometer_y = 33,
            accelerometer_z = 35,
            wire_state = 37,
            wire_left_amplitude = 38,
            wire_right_amplitude = 39,
            wire_gain = 40,
            wire_signal_detect = 41,
            wire_left_in_out_count = 42,
            wire_right_in_out_count = 44,
            drive_odo_robot_heading_direction = 46,
            /// <summary>
            /// The odometry values have four bytes each: accumulated distance at 48 to 51, left
            /// ticks at 52 to 55 and right ticks at 56 to 59.
            /// </summary>
            drive_odo_accumulate_distance = 48,
            drive_odo_left_ticks = 52,
            drive_odo_right_ticks = 56,
            humidity_reading = 60,
            front_wheel_odo_ticks = 61,
            battery_capacity_max = 65,
            battery_volt = 66,
            /// <summary>
            /// The eight cell voltages are two bytes apart, so cell n sits at 66 + 2n (cell 1 at
            /// 68, cell 8 at 82). The absolute cell voltages further down repeat this at 144 + 2n
            /// (146 to 160).
            /// </summary>
            battery_cell_1_volt = 68,
            battery_cell_2_volt = 70,
            battery_cell_3_volt = 72,
            battery_cell_4_volt = 74,
            battery_cell_5_volt = 76,
            battery_cell_6_volt = 78,
            battery_cell_7_volt = 80,
            battery_cell_8_volt = 82,
            battery_temperature = 84,
            battery_capacity = 85,
            battery_current = 87,
            battery_state = 91,
            charge_volt = 92,
            charge_current = 94,
            charge_pwm = 96,
            charge_stage = 97,
            charge_source = 98,
            tilt_state = 99,
            tilt_angle_vertical = 100,
            tilt_angle_horizontal = 102,
            slope_state = 104,
            system_switch_state = 105,
            mainboard_temperature = 106,
            bumper_state = 107,
            motors_direction = 108,
            system_switch_voltage = 109,
            system_time = 111,
            wire_left_relative_amplitude = 112,
            wire_right_relative_amplitude = 113,
            mow_odometer_ticks = 114,
            battery_current_charge = 118,
            charge_battery_cell_volt_balance = 120,
            software_version_test_id = 121,
            /// <summary>
            /// The linear amplitudes have four bytes each (122 to 125 and 126 to 129). The
            /// frequency magnitudes, phase shifts and sensor gains after them have two each.
            /// </summary>
            wire_left_linear_amplitude = 122,
            wire_right_linear_amplitude = 126,
            wire_left_frequency_magnitude = 130,
            wire_right_frequency_magnitude = 132,
            wire_left_double_frequency_magnitude = 134,
            wire_right_double_frequency_magnitude = 136,
            wire_left_phase_shift = 138,
            wire_right_phase_shift = 140,
            wire_left_sensor_gain = 142,
            wire_right_sensor_gain = 144,
            battery_cell_1_absolute_volt = 146,
            battery_cell_2_absolute_volt = 148,
            battery_cell_3_absolute_volt = 150,
            battery_cell_4_absolute_volt = 152,
            battery_cell_5_absolute_volt = 154,
            battery_cell_6_absolute_volt = 156,
            battery_cell_7_absolute_volt = 158,
            /// <summary>
            /// This is the last field, so no following entry bounds its width. A field added after
            /// it should start at 162 or later if this one is two bytes wide like the other cell
            /// voltages.
            /// </summary>
            battery_cell_8_absolute_volt = 160
        }

        public enum A2dType
        {
            /// <summary>
            /// Channels are numbered densely from 0. Entries 2 to 9 are cell 1 alone, then cells 1
            /// to 2, and so on up to cells 1 to 8, one channel for each added cell.
            /// </summary>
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
        /// EEPROM strings; 0 is the mainboard version name.
        /// </summary>
        public enum EepromStringId
        {
            /// <summary>
            /// These numbers are the api_parameters slots read by
            /// Analyze_incoming_eeprom_string_get_message. ROBOT_NAME at 3 is not copied there.
            /// </summary>
            API_EEPROM_STRING_ID_MAINBOARD_VERSION_NAME = 0,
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
            /// UserSettingEepromNames takes 0 and 2 from here by reference, so renumbering either
            /// one also moves its user-setting member.
            /// </summary>
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = 0,
            API_EEPROM_PARAM_ID_SOFTWARE_VERSION = 1,
            API_EEPROM_PARAM_ID_ENABLE_GSM = 2
        }

        /// <summary>
        /// The EEPROM parameters kept in a user-settings file; each value is an EepromParameterId.
        /// </summary>
        public enum UserSettingEepromNames
        {
            /// <summary>
            /// Each member is defined from EepromParameterId, which keeps the numbers equal.
            /// SOFTWARE_VERSION (1) has no member, so it falls outside the user-setting set.
            /// </summary>
            API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP = EepromParameterId.API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP,
            API_EEPROM_PARAM_ID_ENABLE_GSM = EepromParameterId.API_EEPROM_PARAM_ID_ENABLE_GSM
        }

        /// <summary>
        /// Robot Miscellaneous subtypes, sent as the parameter id.
        /// </summary>
        public enum MiscellaneousType
        {
            eeprom_param_id_number = 1,
            bluetooth_mainboard_serial_number = 2,
            bluetooth_device_name = 3
        }

        /// <summary>
        /// Slots of a Miscellaneous reply in Response_info: 0 is the subtype.
        /// </summary>
        public enum MiscellaneousEepromParameterType
        {
            eeprom_param_number = 1
        }

        public enum ExternalDataType
        {
            current_date_and_time = 1
        }

        public enum RobotButtonsIndex
        {
            button_stop = 4
        }

        public enum BitNormalType
        {
            /// <summary>
            /// 0 means no test. 1 to 4 are calibrations, 5 to 17 are tests, 18 to 20 are further
            /// calibrations and 21 is GSM activation.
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
            gsm_activate = 21,
        }

        /// <summary>
        /// The BIT ids by name, as Get_bit_error_messages looks them up.
        /// </summary>
        public enum BitNormalNumber
        {
            /// <summary>
            /// This has the same names and numbers as BitNormalType, 0 to 21. A BIT id added to one
            /// enum needs the same value in the other so that lookups through either give the same
            /// test.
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
            gsm_activate = 21,
        }
    }
}
