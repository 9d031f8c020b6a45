/*
 * Holds the process-wide constants, lookup tables and plain data types that the rest of the
 * program shares: frame byte offsets and message type codes, robot setting names, database column
 * and table names, server and local folder settings, test definitions, robot configuration and
 * many enums. The static lists and objects here start empty or at fixed defaults, and any code in
 * the process can change them. The only behaviour is in OutgoingPacketsQueue. Enqueue drops a
 * packet whose bytes match one already queued, clamps its priority and signals an AutoResetEvent.
 * Index_get_by_priority picks the highest priority, taking the earliest on ties. Dequeue and
 * Item_is_timeout then act on that index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Static holder, so every field below has one copy per process; the lists are mutable and
    /// carry no locking of their own, unlike OutgoingPacketsQueue.
    /// </summary>
    public static class GlobalVariables
    {
        #region Consts
        /// <summary>
        /// The COM_PACKET_INDEX constants that follow are byte offsets into a frame, with offset 0
        /// named as the start byte.
        /// </summary>
        public const int API_MSG_PREAMBLE = 0xAA; //Packet Preamble Value
        /// <summary>
        /// Frame header layout by offset: 0 start byte, 1 message size, 2 message type, 3 message
        /// id, then 4 and 5 for indications. Message-specific payload offsets start at 6.
        /// </summary>
        public const int COM_PACKET_INDEX_START_BYTE = 0;
        public const int COM_PACKET_INDEX_MESSAGE_SIZE = 1;
        public const int COM_PACKET_INDEX_MESSAGE_TYPE = 2;
        public const int COM_PACKET_INDEX_MESSAGE_ID = 3;

        /// <summary>
        /// The two indication bytes sit right after the message id, at 4 and 5. This is why payload
        /// fields below begin at offset 6.
        /// </summary>
        public const int COM_PACKET_INDEX_INDICATION_1 = 4;
        public const int COM_PACKET_INDEX_INDICATION_2 = 5;
        /// <summary>
        /// Payload offsets depend on the message. An A2D message carries its reading count at 6 and
        /// its readings from 7, while BIT results and EEPROM parameter values also start at 6. The
        /// offsets can repeat because each one applies to a different message id.
        /// </summary>
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READING_NUMBER = 6;
        public const int API_MSG_TYPE_A2D_INDEX_A2D_READINGS = 7;
        public const int API_MSG_TYPE_BIT_INDEX_BIT_RESULT = 6;
        public const int API_MSG_TYPE_EEPROM_PARAM_GET_INDEX_PARAM_VALUE = 6;////API message index to parameter value
        public const int API_MSG_TYPE_REAL_TIME_GRAPH = 7;

        /// <summary>
        /// These message type codes are the values of the Device_types enum members Debug,
        /// Debug_data, Robot, Robot_wifi and Robot_ble, which are bound to them at compile time.
        /// Changing a code here also changes the enum value.
        /// </summary>
        public const int API_MSG_TYPE_DEBUG_STR = 9;
        public const int API_MSG_TYPE_DEBUG_DATA = 10;
        public const int API_MSG_TYPE_UART = 30;
        public const int API_MSG_TYPE_MOBILE_APPLICATION = 31;
        public const int API_MSG_TYPE_BLUETOOTH = 32;
        public const int API_MSG_TYPE_ROBOT_CONFIGURATION = 15;
        public const int OLD_BIT_TEST_SIZE = 8;
        public const byte COMMUNICATION_CONNECTOR_KEEP_ALIVE_TIME = 60;//Keep Alive Timer value in second

        public const int MAX_PORTS_SETTING_TO_SAVE = 5;
        #endregion

        #region UserSetting

        #region Configuration

        /// <summary>
        /// One robot user setting: its position in the settings table, its name and a 64-bit value.
        /// The fields are public and mutable and are set only by the constructor.
        /// </summary>
        public class UserSettingType
        {
            #region ctor
            /// <summary>
            /// Copies the three arguments straight into the fields. A null name is stored as given.
            /// </summary>
            public UserSettingType(int param_index, string param_name, long param_value)
            {
                Param_index = param_index;
                Param_name = param_name;
                Param_value = param_value;
            }
            #endregion

            #region Params
            public int Param_index = 0;
            public string Param_name = null;
            public long Param_value = 0;
            #endregion
        }

        /// <summary>
        /// Despite its name this is a List, not a dictionary: it holds 108 entries whose
        /// Param_index runs 0 to 107 and equals each entry's position, so
        /// User_settings_dictionary[i].Param_index == i. Every value starts at 255. Adding or
        /// removing an entry anywhere but the end breaks that match, and a lookup by name needs a
        /// linear scan because nothing stops duplicate names.
        /// </summary>
        public static List<UserSettingType> User_settings_dictionary = new List<UserSettingType>
        {
            new UserSettingType(0,"test_remote_000_09", 255),
            new UserSettingType(1,"test_remote_001_10", 255),
            new UserSettingType(2,"test_remote_010_11", 255),
            new UserSettingType(3,"test_remote_011_12", 255),
            new UserSettingType(4,"eeprom_serial_number_id", 255),
            new UserSettingType(5,"bit_disable_bit_id2", 255),
            new UserSettingType(6,"bit_disable_bit_id", 255),
            new UserSettingType(7,"bit_disable_2_bit_id2", 255),
            new UserSettingType(8,"idle_password", 255),
            new UserSettingType(9,"beep_on_off", 255),
            new UserSettingType(10,"dont_know_this_tree_poin_eeprom_resistor_es_type_2", 255),
            new UserSettingType(11,"drive_motor_power_850ma", 255),
            new UserSettingType(12,"charging_stop_dim_weight", 255),
            new UserSettingType(13,"mode_motor_data_ver", 255),
            new UserSettingType(14,"mode_motor_stop_current", 255),
            new UserSettingType(15,"mode_motor_stop_current_lim", 255),
            new UserSettingType(16,"mode_motor_stop_counter_lim", 255),
            new UserSettingType(17,"ir_lf_const_a", 255),
            new UserSettingType(18,"ir_lf_const_b", 255),
            new UserSettingType(19,"ir_lf_const_c", 255),
            new UserSettingType(20,"ir_lf_const_d", 255),
            new UserSettingType(21,"lift_detect_threshold_right", 255),
            new UserSettingType(22,"angle_penalty_factor_arc", 255),
            new UserSettingType(23,"delta_threshold_arc", 255),
            new UserSettingType(24,"mode_motor_battery_dead_lim", 255),
            new UserSettingType(25,"bit_test_retry_2", 255),
            new UserSettingType(26,"mode_motor_battery_dead_count", 255),
            new UserSettingType(27,"drive_motor_test_status", 255),
            new UserSettingType(28,"ir_side_normalize_th_left_0", 255),
            new UserSettingType(29,"ir_side_low_th_left_0", 255),
            new UserSettingType(30,"ir_pitch_bias_th", 255),
            new UserSettingType(31,"fall_sensor_left_low", 255),
            new UserSettingType(32,"fall_sensor_left_high", 255),
            new UserSettingType(33,"perimeter_balance_bias", 255),
            new UserSettingType(34,"bit_test_retry", 255),
            new UserSettingType(35,"no_motions_ft_sleep_bit_id2", 255),
            new UserSettingType(36,"perimeter_rssi_min", 255),
            new UserSettingType(37,"perimeter_rssi_max", 255),
            new UserSettingType(38,"slope_limit", 255),
            new UserSettingType(39,"perimeter_slope_free", 255),
            new UserSettingType(40,"perimeter_slope_limit", 255),
            new UserSettingType(41,"perimeter_alternate_bias", 255),
            new UserSettingType(42,"detections_left_normal_lim_arc", 255),
            new UserSettingType(43,"rain_detect_hold", 255),
            new UserSettingType(44,"perimeter_modulation", 255),
            new UserSettingType(45,"perimeter_relative_low", 255),
            new UserSettingType(46,"perimeter_cal_clk_delay", 255),
            new UserSettingType(47,"perimeter_cal_sig_delay", 255),
            new UserSettingType(48,"slope_athlon", 255),
            new UserSettingType(49,"slope_normal", 255),
            new UserSettingType(50,"slope_turf", 255),
            new UserSettingType(51,"no_motions_bit_id2", 255),
            new UserSettingType(52,"no_motions_bit_id", 255),
            new UserSettingType(53,"no_motions_total_bit_id2", 255),
            new UserSettingType(54,"no_motions_counter_lim", 255),
            new UserSettingType(55,"drive_motor_current_lim_tt", 255),
            new UserSettingType(56,"drive_motor_current_offset_tt", 255),
            new UserSettingType(57,"charging_nominal_voltage", 255),
            new UserSettingType(58,"Abort_Operation_Rain_option", 255),
            new UserSettingType(59,"Door_close_timout", 255),
            new UserSettingType(60,"zero_mode_motor_data_offset", 255),
            new UserSettingType(61,"min_battery_temperature", 255),
            new UserSettingType(62,"max_battery_temperature", 255),
            new UserSettingType(63,"ir_lf_const_d_2", 255),
            new UserSettingType(64,"ir_lf_const_c_2", 255),
            new UserSettingType(65,"ir_lf_const_b_2", 255),
            new UserSettingType(66,"ir_lf_const_a_2", 255),
            new UserSettingType(67,"max_detections_ave_num", 255),
            new UserSettingType(68,"perimeter_inductance_threshold", 255),
            new UserSettingType(69,"penalty_form_slope_norm_to_free", 255),
            new UserSettingType(70,"penalty_form_slope_norm_to_limit", 255),
            new UserSettingType(71,"get_penalty_form_slope_free_to_norm", 255),
            new UserSettingType(72,"penalty_form_slope_limit_to_norm", 255),
            new UserSettingType(73,"Bit_test_battery_stop_LVD", 255),
            new UserSettingType(74,"Bit_test_battery_stop_BMS_charge", 255),
            new UserSettingType(75,"Bit_test_button_stop", 255),
            new UserSettingType(76,"No_bat_to_charge_angle_spinning", 255),
            new UserSettingType(77,"Acc_option", 255),
            new UserSettingType(78,"front_pitch_th", 255),
            new UserSettingType(79,"same_mow_angle_th", 255),
            new UserSettingType(80,"back_to_ds_angle_th", 255),
            new UserSettingType(81,"Park_Option", 255),
            new UserSettingType(82,"Spiral_Mow_Modulo_half_blade", 255),
            new UserSettingType(83,"Spiral_Mow_Modulo_half_blade_a", 255),
            new UserSettingType(84,"wire_distance", 255),
            new UserSettingType(85,"turfZeroDeg", 255),
            new UserSettingType(86,"ff_distance", 255),
            new UserSettingType(87,"same_ff_spiral_factor", 255),
            new UserSettingType(88,"turfGravPitchComp", 255),
            new UserSettingType(89,"optionsBits1", 255),
            new UserSettingType(90,"optionsBits2", 255),
            new UserSettingType(91,"optionsBits3", 255),
            new UserSettingType(92,"optionsBits4", 255),
            new UserSettingType(93,"optionsBits5", 255),
            new UserSettingType(94,"optionsBits6", 255),
            new UserSettingType(95,"optionsBits7", 255),
            new UserSettingType(96,"maxDriveTimeSpinDS", 255),
            new UserSettingType(97,"mowingOperationTime", 255),
            new UserSettingType(98,"grassDetectMowSelect", 255),
            new UserSettingType(99,"mowingResumeDelay", 255),
            new UserSettingType(100,"thresholdWeakPerimeterError", 255),
            new UserSettingType(101,"wireIndication", 255),
            new UserSettingType(102,"wireEmitter", 255),
            new UserSettingType(103,"doubleCutOption", 255),
            new UserSettingType(104,"productCode", 255),
            new UserSettingType(105,"bmsFirmwareVerAndType", 255),
            new UserSettingType(106,"param106", 255),
            new UserSettingType(107,"param107", 255),
        };
        #endregion

        #region Telemetry
        /// <summary>
        /// Maps telemetry field names to ids 1 to 13; no entry uses 0. The collection initializer
        /// calls Dictionary.Add, so a repeated key would throw during type initialization and make
        /// the whole GlobalVariables class unusable.
        /// </summary>
        public static Dictionary<string, int> Telemetry_data_dictionary = new Dictionary<string, int>
        {
            { "encoder_left",1 },
            { "encoder_right",2 },
            { "current_left",3 },
            { "current_right",4 },
            { "current_mow",5 },
            { "motion_state",6 },
            { "operation_time",7 },
            { "rtc_time",8 },
            { "perimeter_target_left",9 },
            { "perimeter_target_right",10 },
            { "ir_pitch",11 },
            { "ir_left",12 },
            { "ir_right",13 }
        };
        #endregion

        #region Eeprom_String
        /// <summary>
        /// Maps the two EEPROM string names to ids 0 and 1. As with the other dictionaries, a
        /// duplicate key here would fail class initialization.
        /// </summary>
        public static Dictionary<string, int> Eeprom_string_dictionary = new Dictionary<string, int>
        {
            {"FR_product_code", 0 },
            {"SI_PCB_SN_code", 1 },
        };
        #endregion

        #region A2D
        /// <summary>
        /// Maps analog reading names to their ids. The ids are not contiguous (9, 10, 24, 25), so
        /// they cannot be used as positions in a dense array of this dictionary's size.
        /// </summary>
        public static Dictionary<string, int> Analog_data_dictionary = new Dictionary<string, int>
        {
            { "BIT_Bridging_Wire_Resistance_Left",9},
            { "BIT_Bridging_Wire_Resistance_Right", 10},
            { "Wire_Resistance_Left", 24},
            { "Wire_Resistance_Right", 25},

        };
        #endregion

        #region EEPROM Default
        /// <summary>
        /// One EEPROM parameter: a name, an id, the current value and a default value. Both values
        /// are 64-bit.
        /// </summary>
        public class APIEepromParameterType
        {
            #region ctor
            /// <summary>
            /// Only the name and id come from the caller. Both values start at 0 and must be filled
            /// in later.
            /// </summary>
            public APIEepromParameterType(string name, int id)
            {
                Parameter_name = name;
                Parameter_id = id;
                Parameter_value = 0;
                Parameter_default_value = 0;
            }
            #endregion

            #region Params
            public string Parameter_name;
            public int Parameter_id;
            public long Parameter_value;
            public long Parameter_default_value;
            #endregion
        }

        /// <summary>
        /// Starts empty. Received_all_robot_settings starts false, and Number_of_eeproms_in_robot
        /// defaults to one until changed.
        /// </summary>
        public static List<APIEepromParameterType> Eeprom_param_values = new List<APIEepromParameterType>();
        public static bool Received_all_robot_settings = false;
        public static int Number_of_eeproms_in_robot = 1;
        #endregion

        #endregion

        #region Server Settings

        /// <summary>
        /// Has no constructor, so the string fields and Last_used_com_ports are null and both
        /// format flags are false until something assigns them.
        /// </summary>
        public class ServerSettingsInfo
        {
            public string update_version_baud_rate;
            public List<string> Last_used_com_ports;
            public bool distance_format_feet;
            public bool time_format_twelve_hours;
            public string Dealer_logo_image_path;
        }

        /// <summary>
        /// The single shared instance. Its reference fields begin null, so reading
        /// Last_used_com_ports before it is set throws on member access.
        /// </summary>
        public static ServerSettingsInfo Server_settings = new ServerSettingsInfo();
        #endregion

        #region Dealer Info

        /// <summary>
        /// Dealer details: logo image path, company name and state.
        /// </summary>
        public class DealerInfoType
        {
            /// <summary>
            /// Sets every string to empty rather than null, so calling string members such as
            /// Length on a fresh instance does not throw.
            /// </summary>
            public DealerInfoType()
            {
                Logo_image_path = string.Empty;
                Company_name = string.Empty;
                State = string.Empty;
            }

            public string Logo_image_path;
            public string Company_name;
            public string State;
        }

        #endregion Dealer Info

        #region Robot User Messages

        /// <summary>
        /// A text message tied to a robot type, a message category and an id.
        /// </summary>
        public class RobotUserMessageType
        {
            #region ctor

            /// <summary>
            /// Message_type is set to 0, which is RobotMessageType.User_message, the first member
            /// of that enum. Robot_type starts as RobotType.None.
            /// </summary>
            public RobotUserMessageType()
            {
                Robot_type = RobotType.None;
                Message_type = 0;
                Message_id = 0;
                Message = string.Empty;
            }

            #endregion ctor
            #region Params

            public RobotType Robot_type;
            public RobotMessageType Message_type;
            public int Message_id;
            public string Message;

            #endregion Params
        }

        /// <summary>
        /// Starts empty. Entries are appended by code outside this class.
        /// </summary>
        public static List<RobotUserMessageType> Robot_user_messages = new List<RobotUserMessageType>();

        #endregion Robot User Messages

        #region Debug_Info

        /// <summary>
        /// One debug record: robot type, id, name, a list of named parameters and fields for row
        /// prefix, row number, parameter count per row, raw debug string, group name and time
        /// stamp.
        /// </summary>
        public class DebugInfoType
        {
            #region ctor

            /// <summary>
            /// Allocates an empty Debug_data list and sets every string to empty, so a new instance
            /// can be appended to and concatenated without null checks. Numbers start at 0 and
            /// Robot_type at None.
            /// </summary>
            public DebugInfoType()
            {
                Robot_type = RobotType.None;
                Debug_id = 0;
                Debug_name = string.Empty;
                Debug_data = new List<DebugParametersType>();
                Row_prefix = string.Empty;
                Debug_row_number = 0;
                Debug_row_param_count = 0;
                Debug_string = string.Empty;
                Debug_gruop_name = string.Empty;
                Time_stamp = string.Empty;
                Debug_row_count = 0;
            }

            #endregion ctor
            #region Public Params
            public RobotType Robot_type;
            public int Debug_id;
            public string Debug_name;
            public List<DebugParametersType> Debug_data;
            public string Row_prefix;
            public int Debug_row_number;
            public int Debug_row_param_count;
            public string Debug_string;
            public string Debug_gruop_name;
            public string Time_stamp;
            public int Debug_row_count;
            #endregion

            #region Public Class
            /// <summary>
            /// One named debug value, kept as a string, with a show flag and a duplicate flag. Both
            /// flags start false.
            /// </summary>
            public class DebugParametersType
            {
                #region ctor

                public DebugParametersType()
                {
                    Show_param = false;
                    Name = string.Empty;
                    Value = string.Empty;
                    Is_duplicated = false;
                }

                #endregion ctor
                #region Params
                public bool Show_param;
                public string Name;
                public string Value;
                public bool Is_duplicated;
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Pairs a parameter name with a single timestamped numeric sample. A series therefore
        /// needs one instance per sample.
        /// </summary>
        public class DebugGraphParameterType
        {
            #region ctor
            public DebugGraphParameterType(string parameter_name, GraphValueType graph_Value)
            {
                Parameter_name = parameter_name;
                Graph_Value = graph_Value;
            }
            #endregion

            #region Public Class

            /// <summary>
            /// A timestamp and a double value, exposed as auto-properties, unlike the public fields
            /// used elsewhere in this class.
            /// </summary>
            public class GraphValueType
            {
                public DateTime Timestamp { get; set; }
                public double Value { get; set; }

                public GraphValueType(DateTime timestamp, double value)
                {
                    Timestamp = timestamp;
                    Value = value;
                }
            }
            #endregion

            #region Public params
            public string Parameter_name;
            public GraphValueType Graph_Value;
            #endregion
        }
        /// <summary>
        /// A saved debug capture: id, name and the rows recorded for it.
        /// </summary>
        public class DebugSaveType
        {
            #region ctor
            /// <summary>
            /// Stores the caller's list reference, not a copy. Later Add or Remove calls on that
            /// list show through Debug_rows, and a null list is kept as null.
            /// </summary>
            public DebugSaveType(int debug_id, string debug_name, List<RowType> debug_rows)
            {
                Debug_id = debug_id;
                Debug_name = debug_name;
                Debug_rows = debug_rows;
            }
            #endregion ctor
            #region Public Class

            /// <summary>
            /// One saved row: a name, its parameters and the DateTime at which it was taken.
            /// </summary>
            public class RowType
            {
                /// <summary>
                /// The parameters list is also kept by reference, so the caller and the row share
                /// one list.
                /// </summary>
                public RowType(string debug_row_name, List<Parameter> parameters, DateTime timestamp)
                {
                    Row_name = debug_row_name;
                    Parameters = parameters;
                    Time_stamp = timestamp;
                }

                #region Public Class

                /// <summary>
                /// A saved name and value pair, with a selection flag passed in by the caller.
                /// </summary>
                public class Parameter
                {
                    public Parameter(string name, string value, bool is_selected)
                    {
                        Name = name;
                        Value = value;
                        Is_selected = is_selected;
                    }

                    #region Params

                    public string Name;
                    public string Value;
                    public bool Is_selected;

                    #endregion Params
                }

                #endregion
                #region Public Params

                public string Row_name;
                public List<Parameter> Parameters;
                public DateTime Time_stamp;

                #endregion
            }
            #endregion

            #region Public Params
            public int Debug_id;
            public string Debug_name;
            public List<RowType> Debug_rows;
            #endregion

        }
        /// <summary>
        /// Starts empty. DEBUG_MAX_PARAM sets 150 as the parameter limit, and the two name
        /// constants are the labels for the user-selection and time-stamp entries.
        /// </summary>
        public static List<DebugInfoType> Debug_info_Table = new List<DebugInfoType>();
        public const int DEBUG_MAX_PARAM = 150;
        public const string DEBUG_SAVED_USER_SELECTED_NAME = "User Selection";
        public const string DEBUG_SAVED_TIME_STAMP_NAME = "Time Stamp";

        /// <summary>
        /// Each entry ends in a carriage return and line feed, so a comparison against text without
        /// those two characters will not match.
        /// </summary>
        public static List<string> DebugStringsMessages = new List<string>()
        {
            "debug wire:\r\n",
            "battery cell volt fix\r\n",
            "debug battery & charge:\r\n"
        };
        #endregion Debug_Info

        #region Databases
        #region Database Table
        #region Database Column Names

        /// <summary>
        /// Small state codes. Wire state runs 0 to 3 with 0 meaning all inside, robot sides are
        /// left 0 and right 1, handle state runs 0 to 2 and bumper state runs 0 to 3. In each
        /// group, 0 is the clear or inside case.
        /// </summary>
        public const int WIRE_STATE_ALL_INSIDE = 0;
        public const int WIRE_STATE_LEFT = 1;
        public const int WIRE_STATE_RIGHT = 2;
        public const int WIRE_STATE_ALL_OUTSIDE = 3;
        public const int ROBOT_DEFINE_LEFT = 0;
        public const int ROBOT_DEFINE_RIGHT = 1;
        public const int HANDLE_STATE_CLEAR = 0;
        public const int HANDLE_STATE_LIFT = 1;
        public const int HANDLE_STATE_PRESS = 2;
        public const int BUMPER_STATE_CLEAR = 0;
        public const int BUMPER_STATE_LEFT = 1;
        public const int BUMPER_STATE_RIGHT = 2;
        public const int BUMPER_STATE_FRONT = 3;

        /// <summary>
        /// Charge stage codes run from 1 to 44 with no gaps, and no stage uses 0. Code that stores
        /// stages in an array indexed by stage would need 45 slots or an offset of one.
        /// </summary>
        public const int CHARGE_STAGE_INIT = 1;
        public const int CHARGE_STAGE_CHARGE_START = 2;
        public const int CHARGE_STAGE_BATTERY_DEAD = 3;
        public const int CHARGE_STAGE_CHARGE_1 = 4;
        public const int CHARGE_STAGE_CHARGE_2 = 5;
        public const int CHARGE_STAGE_CHARGE_3 = 6;
        public const int CHARGE_STAGE_CHARGE_END = 7;
        public const int CHARGE_STAGE_PROBLEM_START = 8;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_VOLT = 9;
        public const int CHARGE_STAGE_PROBLEM_CHARGE_CURRENT = 10;
        public const int CHARGE_STAGE_PROBLEM_END = 11;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_START = 12;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_1 = 13;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TRIGGER_2 = 14;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_1 = 15;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_SOURCE_2 = 16;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_CHARGE_VOLT_ON = 17;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_INIT = 18;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_1 = 19;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_2 = 20;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_3 = 21;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_4 = 22;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_5 = 23;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_RECEIVE_6 = 24;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_TELEMETRY_ANALYZE = 25;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_SUCCESS = 26;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_FAILURE = 27;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_1 = 28;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_ITERATION_2 = 29;
        public const int CHARGE_STAGE_CHARGE_PROTOCOL_END = 30;
        public const int CHARGE_STAGE_BATTERY_DISCHARGE = 31;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_START = 32;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_INIT = 33;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_1 = 34;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_WAIT_2 = 35;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_PERFORM = 36;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_COMPLETE = 37;
        public const int CHARGE_STAGE_BATTERY_CURRENT_CALIBRATION_END = 38;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_START = 39;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_INIT = 40;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_WAIT = 41;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_PERFORM = 42;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_COMPLETE = 43;
        public const int CHARGE_STAGE_BATTERY_CAPACITY_CHECK_END = 44;

        /// <summary>
        /// Six names with indices 0 to 5. readonly fixes only the array reference, so elements can
        /// still be overwritten, and an index outside 0 to 5 throws IndexOutOfRangeException.
        /// </summary>
        public static readonly string[] Operation_stop_reason_type_name = new string[]
        {
            "None",
            "No Start",
            "Operation Stop",
            "Operation Halt",
            "Go To DS",
            "Charge Problem"
        };
        /// <summary>
        /// Seven names in the same order as the Zones enum, so Zone_name[(int)Zones.SEPARATED_B]
        /// gives "Separated B". The count matches ZONE_ALL_ZONE_NUMBER.
        /// </summary>
        public static readonly string[] Zone_name = new string[]
        {
            "Zone Main", "Separated A", "Separated B", "SubZone 1", "SubZone 2", "SubZone 3", "SubZone 4",
        };
        /// <summary>
        /// Fourteen names: three DS markers at 0 to 2, ten Misc markers at 3 to 12, and "None" at
        /// index 13. MARKER_NUMBER (13) counts only the real markers, so it is also the index of
        /// "None".
        /// </summary>
        public static readonly string[] marker_name = new string[]
        {
            "DS Zone Main", "DS Zone A", "DS Zone B", "Misc 1", "Misc 2", "Misc 3", "Misc 4", "Misc 5", "Misc 6","Misc 7", "Misc 8", "Misc 9", "Misc 10", "None"
        };

        /// <summary>
        /// The same 21 strings, in the same order, as the SQL_SERVER_TEST_TYPE_TABLE_COLUMN
        /// constants. Renaming or adding a column means updating both places.
        /// </summary>
        public static class SqlServerTestTypeTableColumnNames
        {
            public static List<string> Column_names = new List<string>()
            {
                "[Test ID]",
                "[Test Name]",
                "[Robot Type]",
                "[Robot Configuration]",
                "[Software Release ID]",
                "[Software Test ID]",
                "[Mainboard ID]",
                "[API version ID]",
                "[Button Text]",
                "[Button Image Path]",
                "[Show In Tests]",
                "[Show In Calibrations]",
                "[Show In Bit Tests]",
                "[Show In Bit Calibration]",
                "[Test Image Path]",
                "[Test Message]",
                "[Show On Debug Mode]",
                "[Required Loops]",
                "[Required Time]",
                "[Show On Beta Version]",
                "[Show On Release Version]"
            };
        }

        /// <summary>
        /// The same 26 strings, in the same order, as the SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN
        /// constants. The list and the constants must be changed together.
        /// </summary>
        public static class SqlServerTestCommandsTableColumnNames
        {
            public static List<string> Column_names = new List<string>()
            {
            "[Test Id]",
            "[Command Id]",
            "[Loop Id]",
            "[Command Function Id]",
            "[Command Name]",
            "[API Message ID]",
            "[API Test ID]",
            "[Api Test Type]",
            "[Wait For Result]",
            "[Parameters To Change]",
            "[User Message]",
            "[Image Path]",
            "[Pass Next Command]",
            "[Fail Next Command]",
            "[Pass User Message]",
            "[Fail User Message]",
            "[Pass Image Path]",
            "[Fail Image Path]",
            "[Ok Button Text]",
            "[Cancel Button Text]",
            "[Internal Command ID]",
            "[Internal Test ID]",
            "[Max Communication Retry]",
            "[Delay]",
            "[Is Cancel Button Stop Test]",
            "[Device Id]"
            };
        }

        /// <summary>
        /// The same 15 strings, in the same order, as the SQL_SERVER_TEST_RESULTS_TABLE_COLUMN
        /// constants.
        /// </summary>
        public static class SqlServerTestResultsTableColumnNames
        {
            public static List<string> Column_names = new List<string>()
            {
            "[Test Id]",
            "[Command Id]",
            "[Result Index]",
            "[Loop Id]",
            "[Result Name]",
            "[Min Expected Value]",
            "[Max Expected Value]",
            "[Analize Function]",
            "[Sampling Time]",
            "[Sampling Number]",
            "[Sampling Delay]",
            "[Sampling Timeout]",
            "[Required Value Min]",
            "[Required Value Max]",
            "[Expected Values]",
            };
        }

        /// <summary>
        /// The same four strings as the SQL_SERVER_TEST_DEVICES_TABLE_COLUMN constants. Every name
        /// is bracketed because the names contain spaces.
        /// </summary>
        public static class SqlServerTestDevicesTableColumnNames
        {
            public static List<string> Column_names = new List<string>()
            {
                "[Test Id]",
                "[Device Name]",
                "[Default Com]",
                "[Device Type]"

            };
        }
        #endregion Database Column Names
        #region WAMP Server properties

        /// <summary>
        /// Three HTTP hosts, one main and two backups, written without a trailing slash.
        /// </summary>
        public const string HTTP_SERVER_DNS_MAIN = @"http://Robotoolsfsmain.synodor.example";
        public const string HTTP_SERVER_DNS_BACKUP1 = @"http://Robotoolsfsback1.synodor.example";
        public const string HTTP_SERVER_DNS_BACKUP2 = @"http://robotoolsfsback2.synodor.example";

        public const string HTTP_CLIENT_PASSWORD = "<password>";
        public const string HTTP_CLIENT_USERNAME = "tools_user";

        /// <summary>
        /// Path segments that begin and end with a slash. The folder names below end with a slash
        /// but do not begin with one, so host, segment, folder and file name can be joined by plain
        /// concatenation without doubled or missing separators.
        /// </summary>
        public const string HTTP_SERVER_PORT_ROBOTOOLS = @"/rt/Files/";
        public const string HTTP_SERVER_PORT_ROBOTESTS = @"/rtst/Files/";
        public const string HTTP_SERVER_PORT_RNDTOOLS = @"/rndt/Files/";

        public const string HTTP_BUTTONS_ICON_FOLDER_NAME = @"Buttons Icon/";
        public const string HTTP_TESTS_IMAGES_FOLDER_NAME = @"Test Images/";
        public const string HTTP_LOCAL_DB_FOLDER_NAME = @"Local DB/";
        public const string HTTP_SOFTWARE_VERSIONS_FOLDER_NAME = @"Software Versions/";

        /// <summary>
        /// Zip archive file names; they contain spaces, so any URL built from them has to encode
        /// those spaces.
        /// </summary>
        public const string LOCAL_ZIP_FILE_NAME_LOCAL_DB_TAMPLATE = "Local DB Tamplate.zip";
        public const string LOCAL_ZIP_FILE_NAME_STM_PROGRAMER = "STM Software Programmer.zip";
        #endregion Wamp Server Properties

        #region FTP Server properties

        /// <summary>
        /// Each FTP root already contains port 2120 and the Files folder. FTP_SERVER_PORT repeats
        /// the same number, so a port change has to be made in both places.
        /// </summary>
        public const string FTP_SERVER_DNS_MAIN = @"ftp://robotoolsfsmain.synodor.example:2120/Files/";
        public const string FTP_SERVER_DNS_BACKUP1 = @"ftp://robotoolsfsback1.synodor.example:2120/Files/";
        public const string FTP_SERVER_DNS_BACKUP2 = @"ftp://robotoolsfsback2.synodor.example:2120/Files/";

        public const string FTP_ROBOTOOLS_CLIENT_USERNAME = "tools_user";
        public const string FTP_ROBOTESTS_CLIENT_USERNAME = "tests_user";
        public const string FTP_RNDTOOLS_CLIENT_USERNAME = "rnd_user";

        public const string FTP_ROBOTOOLS_CLIENT_PASSWORD = "<password>";
        public const string FTP_ROBOTESTS_CLIENT_PASSWORD = "<password>";
        public const string FTP_RNDTOOLS_CLIENT_PASSWORD = "<password>";

        /// <summary>
        /// Matches the port written into the three FTP root strings above.
        /// </summary>
        public const int FTP_SERVER_PORT = 2120;

        /// <summary>
        /// FTP folder names use the same text and trailing slash as the HTTP and local folder
        /// names, so one relative path can be appended to any of the three roots.
        /// </summary>
        public const string FTP_TESTS_IMAGES_FOLDER_NAME = @"Test Images/";
        public const string FTP_BUTTONS_ICON_FOLDER_NAME = @"Buttons Icon/";
        public const string FTP_LOCAL_DB_FOLDER_NAME = @"Local DB/";
        public const string FTP_SOFTWARE_VERSIONS_FOLDER_NAME = @"Software Versions/";
        #endregion Wamp Server Properties

        #region Local files properties
        /// <summary>
        /// Absolute Windows roots written with forward slashes, which Windows file APIs accept.
        /// Each ends in a slash so a folder name below can be appended directly.
        /// </summary>
        public const string ROBOTOOLS_LOCAL_FOLDER = @"C:/RenbeLio/Robotools/Project/Files/";
        public const string ROBOTESTS_LOCAL_FOLDER = @"C:/RenbeLio/Robotests/Project/Files/";
        public const string RNDTOOLS_LOCAL_FOLDER = @"C:/RenbeLio/RndTools/Project/Files/";

        /// <summary>
        /// Subfolder names relative to one of the local roots. Each ends in a slash so that a file
        /// name can follow directly.
        /// </summary>
        public const string SETTINGS_FOLDER_NAME = @"Robot Settings/";
        public const string COMPANY_SETTING = @"Company Settings/";
        public const string SOFTWARE_VERSIONS_FOLDER_NAME = @"Software Versions/";
        public const string TESTS_IMAGES_FOLDER_NAME = @"Test Images/";
        public const string BUTTONS_ICON_FOLDER_NAME = @"Buttons Icon/";
        public const string DEBUG_FILES_FOLDER_NAME = @"Debug Files/";
        public const string TEMP_FOLDER_NAME = @"Temp/";
        public const string LOGS_FOLDER_NAME = @"Logs/";
        public const string LOCAL_DB_FOLDER_NAME = @"Local DB/";
        public const string USER_SETTINGS_FOLDER_NAME = @"User Settings/";
        public const string SOFTWARE_PROGRAMER_FOLDER = @"C:/RenbeLio/STM Software Programmer/";


        #endregion Local files properties

        #region Local DB Server properties
        /// <summary>
        /// Each path equals the matching local root plus "Local DB" with no trailing slash. For
        /// example, ROBOTOOLS_LOCAL_FOLDER + "Local DB" gives LOCAL_ROBOTOOLS_SQL_SERVER_PATH,
        /// which differs from LOCAL_DB_FOLDER_NAME in that final slash.
        /// </summary>
        public const string LOCAL_ROBOTOOLS_SQL_SERVER_PATH = @"C:/RenbeLio/Robotools/Project/Files/Local DB";
        public const string LOCAL_ROBOTESTS_SQL_SERVER_PATH = @"C:/RenbeLio/Robotests/Project/Files/Local DB";
        public const string LOCAL_RNDTOOLS_SQL_SERVER_PATH = @"C:/RenbeLio/RndTools/Project/Files/Local DB";
        #endregion Local DB Server properties

        #region SQL Server properties
        /// <summary>
        /// SQL Server hosts, one main and two backups. SQL_SERVER_PORT begins with a backslash,
        /// then an instance name, a comma and a port, following the SQL Server data source form
        /// host\instance,port. The host must therefore be placed directly in front of it.
        /// </summary>
        public const string SQL_SERVER_DNS_MAIN = @"Robotoolssqlmain.synodor.example";
        public const string SQL_SERVER_DNS_BACKUP1 = @"Robotoolssqlback1.synodor.example";
        public const string SQL_SERVER_DNS_BACKUP2 = @"Robotoolssqlback2.synodor.example";
        public const string SQL_SERVER_PORT = @"\DMZ-SQL,1010";

        public const string SQL_CLIENT_USERNAME = "tools_user";
        public const string SQL_CLIENT_PASSWORD = "<password>";

        /// <summary>
        /// Database (catalog) names: product line, BIT tests and one per project.
        /// </summary>
        public const string SQL_SERVER_PRODUCT_LINE_DATABASE = "SW_PRODUCT_LINE";
        public const string SQL_SERVER_SMART_BITS = "SW_ROBOT_BIT_TESTS";
        public const string SQL_SERVER_ROBOTOOLS = "SW_ROBOTOOLS";
        public const string SQL_SERVER_ROBOTESTS = "SW_ROBOTESTS";
        public const string SQL_SERVER_RNDTOOLS = "SW_RNDTOOLS";

        /// <summary>
        /// Table names. All are bracketed because they contain spaces except Model, which needs no
        /// brackets.
        /// </summary>
        public const string SQL_SERVER_TABLE_NAME_MODEL = "Model";
        public const string SQL_SERVER_TABLE_NAME_SOFTWARE_VERSIONS = "[Software Versions]";
        public const string SQL_SERVER_TABLE_NAME_TEST_INPUT_PARAM = "[Test Input Param]";
        public const string SQL_SERVER_TABLE_NAME_TEST_OUTPUT_PARAM = "[Test Output Param]";
        public const string SQL_SERVER_TABLE_NAME_OUTPUT_PARAM_NAME = "[Output Param Name]";
        public const string SQL_SERVER_TABLE_NAME_TEST_ERROR_MESSAGES = "[Tests Error Messages]";
        public const string SQL_SERVER_TABLE_NAME_TEST_COMMANDS = "[Test Commands]";
        public const string SQL_SERVER_TABLE_NAME_TEST_TYPES = "[Test Types]";
        public const string SQL_SERVER_TABLE_NAME_TEST_RESULTS = "[Test Results]";
        public const string SQL_SERVER_TABLE_NAME_TEST_DEVICES = "[Test Devices]";
        public const string SQL_SERVER_TABLE_NAME_DEBUG_PARAMETERS = "[Debug Parameters]";
        public const string SQL_SERVER_TABLE_NAME_ROBOT_MESSAGES = "[Robot Messages]";

        #region Test Types
        /// <summary>
        /// Test Types column names. They are also listed, in this order, in
        /// SqlServerTestTypeTableColumnNames.
        /// </summary>
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_ID = "[Test ID]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_NAME = "[Test Name]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_TYPE = "[Robot Type]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_ROBOT_CONFIGURATION = "[Robot Configuration]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_RELEASE_ID = "[Software Release ID]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SOFTWARE_TEST_ID = "[Software Test ID]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_MAINBOARD_ID = "[Mainboard ID]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_API_VERSION_ID = "[API version ID]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_TEXT = "[Button Text]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_BUTTON_IMAGE_PATH = "[Button Image Path]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_TESTS = "[Show In Tests]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_CALIBRATIONS = "[Show In Calibrations]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_BIT_TESTS = "[Show In Bit Tests]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_IN_BIT_CALIBRATIONS = "[Show In Bit Calibration]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_IMAGE_PATH = "[Test Image Path]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_TEST_MESSAGE = "[Test Message]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_DEBUG_MODE = "[Show On Debug Mode]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_LOOPS = "[Required Loops]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_REQUIRED_TIME = "[Required Time]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_BETA_VERSION = "[Show On Beta Version]";
        public const string SQL_SERVER_TEST_TYPE_TABLE_COLUMN_SHOW_ON_RELEASE_VERSION = "[Show On Release Version]";
        #endregion Test Types

        #region Test Commands
        /// <summary>
        /// Test Commands column names. These use "[Test Id]" while the Test Types table uses "[Test
        /// ID]", so they are kept as separate constants.
        /// </summary>
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_TEST_ID = "[Test Id]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_ID = "[Command Id]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_LOOP_ID = "[Loop Id]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_FUNCTION_ID = "[Command Function Id]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_COMMAND_NAME = "[Command Name]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_MESSAGE_ID = "[API Message ID]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_TEST_ID = "[API Test ID]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_API_TEST_TYPE = "[Api Test Type]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_WAIT_FOR_RESULT = "[Wait For Result]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PARAMETERS_TO_CHANGE = "[Parameters To Change]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_USER_MESSAGE = "[User Message]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_IMAGE_PATH = "[Image Path]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_NEXT_COMMAND = "[Pass Next Command]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_NEXT_COMMAND = "[Fail Next Command]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_USER_MESSAGE = "[Pass User Message]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_USER_MESSAGE = "[Fail User Message]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_PASS_IMAGE_PATH = "[Pass Image Path]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_FAIL_IMAGE_PATH = "[Fail Image Path]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_OK_BUTTON_TEXT = "[Ok Button Text]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_TEXT = "[Cancel Button Text]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_COMMAND_ID = "[Internal Command ID]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_INTERNAL_TEST_ID = "[Internal Test ID]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_MAX_COMMUNICATION_RETRY = "[Max Communication Retry]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DELAY = "[Delay]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_CANCEL_BUTTON_STOP_TEST = "[Is Cancel Button Stop Test]";
        public const string SQL_SERVER_TEST_COMMANDS_TABLE_COLUMN_DEVICE_ID = "[Device Id]";
        #endregion Test Commands

        #region Test Results
        /// <summary>
        /// Test Results column names. "[Analize Function]" is spelt as shown and must match the
        /// database column exactly.
        /// </summary>
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_TEST_ID = "[Test Id]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_COMMAND_ID = "[Command Id]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_RESULT_INDEX = "[Result Index]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_LOOP_ID = "[Loop Id]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_RESULT_NAME = "[Result Name]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_MIN_EXPECTED_VALUE = "[Min Expected Value]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_MAX_EXPECTED_VALUE = "[Max Expected Value]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_ANALIZE_FUNCTION = "[Analize Function]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_TIME = "[Sampling Time]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_NUMBER = "[Sampling Number]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_DELAY = "[Sampling Delay]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_SAMPLING_TIMEOUT = "[Sampling Timeout]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_REQUIRED_VALUE_MIN = "[Required Value Min]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_REQUIRED_VALUE_MAX = "[Required Value Max]";
        public const string SQL_SERVER_TEST_RESULTS_TABLE_COLUMN_EXPECTED_VALUES = "[Expected Values]";
        #endregion Test Results

        #region Test Devices
        /// <summary>
        /// Test Devices column names, repeated in SqlServerTestDevicesTableColumnNames.
        /// </summary>
        public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_TEST_ID = "[Test Id]";
        public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEVICE_NAME = "[Device Name]";
        public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEFAULT_COM = "[Default Com]";
        public const string SQL_SERVER_TEST_DEVICES_TABLE_COLUMN_DEVICE_TYPE = "[Device Type]";


        #endregion Test Results
        #endregion SQL Server properties

        #endregion Database Table

        #region Databases HTTP properties
        /// <summary>
        /// Connection details for one HTTP server: host, a message text, user name and password.
        /// All four come from the constructor.
        /// </summary>
        public class HttpParamType
        {
            public HttpParamType(string dns_path, string message, string user_name, string password)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
            }
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;
        }
        #endregion Databases HTTP properties

        #region Databases FTP properties
        /// <summary>
        /// Same shape as HttpParamType, for an FTP server.
        /// </summary>
        public class FtpParamType
        {
            public FtpParamType(string dns_path, string message, string user_name, string password)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
            }
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;
        }
        #endregion

        #region Database SQL properties
        /// <summary>
        /// SQL connection details. The constructor's default_catalog argument is stored in
        /// Default_db, and Port holds the instance-and-port suffix in the same form as
        /// SQL_SERVER_PORT.
        /// </summary>
        public class SqlParamType
        {
            public SqlParamType(string dns_path, string message, string user_name, string password, string port, string default_catalog)
            {
                Dns_path = dns_path;
                Message = message;
                User_name = user_name;
                Password = password;
                Port = port;
                Default_db = default_catalog;
            }
            public string Dns_path;
            public string Message;
            public string User_name;
            public string Password;
            public string Port;
            public string Default_db;
        }
        #endregion Database SQL properties

        #region Databases Save Param
        /// <summary>
        /// Links a database and table name to a delegate that receives the DataTable to save, plus
        /// an optional list of column names for sorting.
        /// </summary>
        public class DbTablesType
        {
            /// <summary>
            /// The sort column list defaults to null rather than empty, so readers must check for
            /// null before iterating.
            /// </summary>
            public DbTablesType(string db_name, string table_name, Action<System.Data.DataTable> save_table_function, List<string> column_name_for_sorting = null)
            {
                Db_name = db_name;
                Table_name = table_name;
                Save_table_function = save_table_function;
                Column_name_for_sorting = column_name_for_sorting;
            }
            public string Db_name;
            public string Table_name;
            public Action<System.Data.DataTable> Save_table_function;
            public List<string> Column_name_for_sorting;
        }

        /// <summary>
        /// A DataTable kept with its catalog name, table name and a last-modified time. The table
        /// is held by reference, so later edits to it change the backup.
        /// </summary>
        public class LocalDatabaseBackupType
        {
            public LocalDatabaseBackupType(string database_initial_catalog, string table_name, System.Data.DataTable table, DateTime last_modify)
            {
                Database_initial_catalog = database_initial_catalog;
                Table_name = table_name;
                Table = table;
                Last_modify = last_modify;
            }
            public string Database_initial_catalog;
            public string Table_name;
            public System.Data.DataTable Table;
            public DateTime Last_modify;
        }
        #endregion

        #region File properties
        /// <summary>
        /// A remote file entry: path, time stamp and size in bytes as a long.
        /// </summary>
        public class FtpFileInfoType
        {
            public FtpFileInfoType(String path, DateTime date_time, long size)
            {
                Path = path;
                Date_time = date_time;
                Size = size;
            }
            public String Path;
            public DateTime Date_time;
            public long Size;
        }
        #endregion File properties

        #region DB Complex String Parse

        /// <summary>
        /// Two integer lists, both allocated empty by the constructor.
        /// </summary>
        public class DBComplexStringParse
        {
            public List<int> range1;
            public List<int> range2;

            #region Constractor
            public DBComplexStringParse()
            {
                range1 = new List<int>();
                range2 = new List<int>();
            }
            #endregion
        }

        #endregion
        #endregion Databases

        #region Bit Tests

        /// <summary>
        /// Upper counts of input and output parameters for a smart BIT test; both are 50.
        /// </summary>
        public const int SMART_TEST_MAX_INPUT_PARAM = 50;
        public const int SMART_TEST_MAX_OUTPUT_PARAM = 50;

        /// <summary>
        /// BIT test tables, all starting empty. The three int and string lists next to them hold
        /// error bits and the error and warning texts.
        /// </summary>
        public static List<BitTestInputParam> Bit_input_params_table = new List<BitTestInputParam>();
        public static List<BitTestOutputParam> Bit_output_params_table = new List<BitTestOutputParam>();
        public static List<BitTestErrorMessage> Bit_error_messages_table = new List<BitTestErrorMessage>();
        public static List<int> Bit_test_errors_bit = new List<int>();
        public static List<string> Bit_errors_messages = new List<string>();
        public static List<string> Bit_warnings_messages = new List<string>();

        #region API Bit Acknowledge
        /// <summary>
        /// Links an error bit number, within a robot type and test id, to its message. The
        /// constructor zeros the numbers and empties the message.
        /// </summary>
        public class BitTestErrorMessage
        {
            public int robot_type;
            public int test_id;
            public int error_bit_number;
            public string message;

            public BitTestErrorMessage()
            {
                robot_type = 0;
                test_id = 0;
                error_bit_number = 0;
                message = string.Empty;
            }
        }
        #endregion

        #region API Bit Request
        /// <summary>
        /// The output parameter names for one test of one robot type. The constructor allocates an
        /// empty name list.
        /// </summary>
        public class BitTestOutputParam
        {
            #region Public Params

            public int robot_type;
            public int test_id;
            public string test_name;
            public List<string> output_param_names;
            public BitTestOutputParam()
            {
                robot_type = 0;
                test_id = 0;
                test_name = string.Empty;
                output_param_names = new List<string>();
            }
            #endregion Public Params

        }

        #endregion

        #region Bit Test Input Params

        /// <summary>
        /// A test's identity and version fields plus its named input parameters. The list is
        /// allocated empty and every number starts at 0.
        /// </summary>
        public class BitTestInputParam
        {

            public BitTestInputParam()
            {
                robot_type = 0;
                test_id = 0;
                test_name = string.Empty;
                software_release_id = 0;
                software_test_id = 0;
                mainboard_id = 0;
                api_version_id = 0;
                input_params = new List<InputParam>();
            }
            public int robot_type;
            public int test_id;
            public string test_name;
            public int software_release_id;
            public int software_test_id;
            public int mainboard_id;
            public int api_version_id;
            public List<InputParam> input_params;

            /// <summary>
            /// One input parameter: a name and an int value, both taken from the constructor.
            /// </summary>
            public class InputParam
            {
                public string param_name;
                public int param_value;

                public InputParam(string name, int value)
                {
                    param_name = name;
                    param_value = value;
                }
            }

        }

        #endregion




        #endregion Bit Tests

        #region Robot Model Details

        #region Product Line

        /// <summary>
        /// Links a robot type and model id to the model and product line names. The ints keep their
        /// default 0, and the constructor sets only the two strings to empty.
        /// </summary>
        public class RobotModel
        {
            public int robot_type;
            public int model_id;
            public string model_name;
            public string product_line_name;

            public RobotModel()
            {
                model_name = string.Empty;
                product_line_name = string.Empty;
            }
        }
        /// <summary>
        /// Starts empty.
        /// </summary>
        public static List<RobotModel> Robot_models_table = new List<RobotModel>();
        #endregion

        #region Software Versions

        /// <summary>
        /// One software version entry: robot type, configuration, supported mainboard versions,
        /// file path, release and test ids, an esb string list, comments and an optional ROM CRC.
        /// </summary>
        public class SoftwareVerions
        {
            public SoftwareVerions()
            {
                Robot_type = 0;
                Configuration = 0;
                Mainboard_versions = new List<int>();
                Software_version_path = string.Empty;
                software_version_release_id = 0;
                software_version_test_id = 0;
                esb = new List<string>();
                comments = string.Empty;
                // Rom_crc is a nullable int, so null means no CRC is known, which is different
                // from a CRC of 0.
                Rom_crc = null;
            }

            public int Robot_type;
            public int Configuration;
            public List<int> Mainboard_versions;
            public string Software_version_path;
            public int software_version_release_id;
            public int software_version_test_id;
            public List<string> esb;
            public string comments;
            public int? Rom_crc;

        }

        /// <summary>
        /// Starts empty.
        /// </summary>
        public static List<SoftwareVerions> Software_version_table = new List<SoftwareVerions>();

        #endregion Software Versions

        #endregion Robot Model Details

        #region Test Type

        /// <summary>
        /// Starts empty. Each TestType holds its own commands, tree and devices.
        /// </summary>
        public static List<TestType> Tests_type_table = new List<TestType>();

        /// <summary>
        /// A full test definition mirroring the Test Types table columns, plus run-time state:
        /// Test_state, the current command, the command list, the result tree and the devices used.
        /// </summary>
        public class TestType
        {
            #region Ctor
            public TestType()
            {
                // Current_command starts as its own new TestCommandType and is not an element of
                // Test_commands until something sets it to one.
                Current_command = new TestCommandType();

                Test_id = 0;
                Test_name = string.Empty;
                Robot_type = 0;
                // Unlike the other list fields, Robot_configuration starts null, so callers must
                // check before enumerating it.
                Robot_configuration = null;
                Software_release_id = 0;
                Software_test_id = 0;
                Mainboard_id = 0;
                Api_version_id = 0;
                Button_text = string.Empty;
                Button_image_path = string.Empty;
                Show_in_tests = false;
                Show_in_calibrations = false;
                Show_in_bit_test = false;
                Show_in_bit_calibration = false;
                Show_on_debug_mode = false;
                Show_on_beta_version = false;
                Show_on_release_version = false;
                // Show_on_dev_version has no matching column among the Test Types column
                // constants. It only gets a value from code.
                Show_on_dev_version = false;
                Test_image_path = string.Empty;
                Test_message = string.Empty;
                Required_loops = 0;
                // new TimeSpan() is zero duration, and Test_state begins as TestState.Unknown
                // while commands and results begin at Init.
                Required_time = new TimeSpan();
                Test_commands = new List<TestCommandType>();
                Test_state = TestState.Unknown;
                Test_tree = new List<TestTreeType>();
                Devices = new List<TestDeviceType>();
            }
            #endregion Ctor

            #region Public params
            public int Test_id;
            public string Test_name;
            public int Robot_type;
            public List<int> Robot_configuration;
            public int Software_release_id;
            public int Software_test_id;
            public int Mainboard_id;
            public int Api_version_id;
            public string Button_text;
            public string Button_image_path;
            public bool Show_in_tests;
            public bool Show_in_calibrations;
            public bool Show_in_bit_test;
            public bool Show_in_bit_calibration;
            public string Test_image_path;
            public string Test_message;
            public bool Show_on_debug_mode;
            public bool Show_on_beta_version;
            public bool Show_on_release_version;
            public bool Show_on_dev_version;
            public int Required_loops;
            public TimeSpan Required_time;
            public TestState Test_state;
            public TestCommandType Current_command;
            public List<TestCommandType> Test_commands;
            public List<TestTreeType> Test_tree;
            public List<TestDeviceType> Devices;
            #endregion
        }
        /// <summary>
        /// One step of a test, mirroring the Test Commands columns, plus two run-time states that
        /// both start at Init.
        /// </summary>
        public class TestCommandType
        {
            #region Ctor
            public TestCommandType()
            {
                Test_id = 0;
                Command_id = 0;
                Loop_id = 0;
                Command_function = CommandFunctions.Sub_test;
                Command_name = string.Empty;
                Device_id = 0;
                Api_message_id = 0;
                Api_test_id = 0;
                Api_test_type = 0;
                Wait_for_result = false;
                Internal_command_id = 0;
                Internal_test_id = 0;
                Parameters_to_change = string.Empty;
                User_message = string.Empty;
                Image_path = string.Empty;
                Pass_next_command = 0;
                Fail_next_command = string.Empty;
                Pass_user_message = string.Empty;
                Pass_Image_Path = string.Empty;
                Fail_user_message = string.Empty;
                Fail_Image_Path = string.Empty;
                Ok_button_text = DialogsUserButton.None;
                Cancel_button_text = DialogsUserButton.None;
                // Max_communication_retry is the only counter that defaults to 1 rather than 0.
                Max_communication_retry = 1;
                Delay = 0;
                Is_cancel_button_stop_test = false;
                Test_Results = new List<TestResultType>();

                Internal_test_result = TestState.Init;
                Command_state = TestState.Init;
            }
            #endregion Ctor

            #region Public params

            public int Test_id;
            public int Command_id;
            public int Loop_id;
            public CommandFunctions Command_function;
            public string Command_name;
            public int Device_id;
            public int Api_message_id;
            public int Api_test_id;
            public byte Api_test_type;
            public bool Wait_for_result;
            public int Internal_test_id;
            public int Internal_command_id;
            public string Parameters_to_change;
            public string User_message;
            public string Image_path;
            /// <summary>
            /// Pass_next_command is an int while Fail_next_command is a string, so the two
            /// next-command fields are read and written differently.
            /// </summary>
            public int Pass_next_command;
            public string Fail_next_command;
            public string Pass_user_message;
            public string Pass_Image_Path;
            public string Fail_user_message;
            public string Fail_Image_Path;
            public DialogsUserButton Ok_button_text;
            public DialogsUserButton Cancel_button_text;
            public int Max_communication_retry;
            public int Delay;
            public bool Is_cancel_button_stop_test;
            public List<TestResultType> Test_Results;
            public TestState Internal_test_result;
            public TestState Command_state;

            #endregion Public params
        }
        /// <summary>
        /// One expected result of a command, mirroring the Test Results columns. The nullable
        /// thresholds are null when not set, and Result_values holds whatever was measured.
        /// </summary>
        public class TestResultType
        {
            #region Ctor
            public TestResultType()
            {
                Test_id = 0;
                Command_id = 0;
                Result_name = string.Empty;
                Result_index = 0;
                // Loop_id defaults to 1, while the other ids default to 0.
                Loop_id = 1;
                Min_expected_value = null;
                Max_expected_value = null;
                Expected_values = new List<int>();
                Result_values = null;
                Analize_function = ResultAnalizeFunction.Recived_value;
                Sampling_time = 0;
                Sampling_number = 0;
                Sampling_delay = 0;
                Sampling_timeout = null;
                Required_value_min = null;
                Required_value_max = null;
                Result_state = TestState.Init;
                Result_function = TestResultFunctions.Between_Thresholds;
            }
            #endregion Ctor

            #region Public params
            public int Test_id;
            public int Command_id;
            public string Result_name;
            public int Loop_id;
            public int Result_index;
            public double? Min_expected_value;
            public double? Max_expected_value;
            public List<int> Expected_values;
            public int? Required_value_min;
            public int? Required_value_max;
            public ResultAnalizeFunction Analize_function;
            public int Sampling_time;
            public int Sampling_number;
            public int Sampling_delay;
            public int? Sampling_timeout;
            /// <summary>
            /// Result_values is dynamic, so member access and conversions on it are bound at run
            /// time, and a wrong type surfaces as a runtime exception rather than a compile error.
            /// </summary>
            public dynamic Result_values;
            public TestState Result_state;
            public TestResultFunctions Result_function;
            #endregion Public params
        }
        /// <summary>
        /// A device used by a test, mirroring the Test Devices columns.
        /// </summary>
        public class TestDeviceType
        {
            #region Ctor

            public TestDeviceType()
            {
                Test_id = 0;
                Device_id = 0;
                Device_name = string.Empty;
                Default_com = string.Empty;
            }

            #endregion Ctor
            #region Public params

            public int Test_id;
            public int Device_id;
            public string Device_name;
            public string Default_com;
            /// <summary>
            /// The constructor does not set Device_type, so it keeps the enum default 0, which is
            /// DeviceType.Robot.
            /// </summary>
            public DeviceType Device_type;
            #endregion  Public params
        }
        /// <summary>
        /// A flat row of test, command and result names with the value as text. The min and max
        /// texts are optional and stay null when omitted.
        /// </summary>
        public class TestTreeType
        {
            #region Ctor

            public TestTreeType(string test_name, string command_name, string result_name, string result_value, string result_min_value = null, string result_max_value = null)
            {
                Test_Name = test_name;
                Command_Name = command_name;
                Result_Name = result_name;
                Result_value = result_value;
                Result_min_value = result_min_value;
                Result_max_value = result_max_value;
            }

            #endregion Ctor
            #region Public params

            public string Test_Name;
            public string Command_Name;
            public string Result_Name;
            public string Result_value;
            public string Result_min_value;
            public string Result_max_value;
            #endregion  Public params
        }
        /// <summary>
        /// Describes the result and parameter format of one API command. Parameter size defaults to
        /// Byte and value type to Numeric, and the default, minimum and maximum are null unless
        /// given.
        /// </summary>
        public class ApiMessageCommandType
        {
            #region Ctor

            public ApiMessageCommandType(ResultType result_type, List<string> result_Values, List<string> parameters_values = null,
                ParameterType parameter_type = ParameterType.Byte, ParameterValueType parameter_value_type = ParameterValueType.Numeric, int? default_value = null, int? min_value = null, int? max_value = null)
            {
                Result_type = result_type;
                // Both lists are stored by reference. Parameters_values defaults to null rather
                // than an empty list.
                Result_Values = result_Values;
                Parameters_values = parameters_values;
                Parameter_type = parameter_type;
                Parameter_value_type = parameter_value_type;
                Default_value = default_value;
                Min_value = min_value;
                Max_value = max_value;
            }

            #endregion Ctor
            #region Public params

            /// <summary>
            /// Inside this class, ResultType refers to the nested enum declared below, not to
            /// GlobalVariables.ResultType, because the nested name hides the outer one.
            /// </summary>
            public ResultType Result_type;
            public List<string> Result_Values;
            public List<string> Parameters_values;
            public ParameterType Parameter_type;
            public ParameterValueType Parameter_value_type;
            public int? Default_value;
            public int? Min_value;
            public int? Max_value;

            #endregion  Public params

            public enum ParameterType
            {
                Byte = 0,
                Short,
                Long
            }

            public enum ParameterValueType
            {
                Numeric = 0,
                Bitmap
            }

            public enum ResultType
            {
                None = 0,
                List
            }
        }

        #endregion Test Types

        #region Operation Stop Reasons

        /// <summary>
        /// Categories for robot user messages. User_message is 0, so it is the value a new
        /// RobotUserMessageType starts with.
        /// </summary>
        public enum RobotMessageType
        {
            User_message = 0,
            System_failure,
            Stop_reason
        }

        #endregion Operation Stop Reasons

        #region Zone Name

        /// <summary>
        /// Zone ids 0 to 6, in the same order as Zone_name: the main zone, two separated zones,
        /// then four subzones of the main zone.
        /// </summary>
        public enum Zones
        {
            ZONE_MAIN = 0,
            SEPARATED_A,
            SEPARATED_B,
            ZONE_MAIN_SUBZONE_1,
            ZONE_MAIN_SUBZONE_2,
            ZONE_MAIN_SUBZONE_3,
            ZONE_MAIN_SUBZONE_4,
        }

        /// <summary>
        /// The numbering runs Sunday 0 to Saturday 6, the same as System.DayOfWeek, so a DayOfWeek
        /// cast to int selects the same day here.
        /// </summary>
        public enum Days
        {
            SUNDAY = 0,
            MONDAY,
            TUESDAY,
            WEDNESDAY,
            THURSDAY,
            FRIDAY,
            SATURDAY
        }

        /// <summary>
        /// The counts add up: one main zone plus two separated zones gives 3, four subzones gives
        /// 4, and 3 + 4 = 7 matches the seven Zones members.
        /// </summary>
        public const int ZONE_SEPARATED_ZONE_NUMBER = 3;
        public const int ZONE_MAIN_SUBZONE_NUMBER = 4;
        public const int ZONE_ALL_ZONE_NUMBER = 7;

        #endregion Zone Name

        #region Marker Name

        /// <summary>
        /// The counts match marker_name: three DS markers plus ten Misc markers gives 13, which
        /// leaves out the trailing "None" entry.
        /// </summary>
        public const int MARKER_DS_NUMBER = 3;
        public const int MARKER_MISC_NUMBER = 10;
        public const int MARKER_NUMBER = 13;

        #endregion Marker Name

        #region Program Schedule

        /// <summary>
        /// 24 hours × 60 minutes = 1440. The type is long, so arithmetic with it is done in 64
        /// bits.
        /// </summary>
        public const long TIME_MINUTE_IN_DAY = 1440;
        public const int ACTIVE_ZONE_NOT_SET_INDEX = 3;
        public const int ACTIVE_ZONE_NOT_SET_VALUE = 255;
        public const int PRGORAM_MOW_DEPARTURE_TIME_NOT_SET = 65535;

        #endregion Program Schedule

        #region Api response info type

        /// <summary>
        /// Holds one parsed API response: a two-byte packet id, the message id and a fixed block of
        /// parameter slots.
        /// </summary>
        public class ResponseInfoType
        {
            #region ctor
            public ResponseInfoType()
            {
                // Both packet id bytes start at 0 and the message id at 0x00.
                packet_id = new byte[2];
                api_message_id = 0x00;

                // Allocates 600 slots. A new array of a class type holds only nulls, so the loop
                // that follows fills every slot with its own APIParametersType.
                api_parameters = new APIParametersType[600];
                // Count() here is the LINQ extension method over the array and equals its Length
                // of 600. Afterwards every api_parameters[i] is non-null with parameter 0 and an
                // empty string.
                for (int i = 0; i < api_parameters.Count(); i++)
                {
                    api_parameters[i] = new APIParametersType();
                }
            }
            #endregion ctor
            #region Params

            public byte[] packet_id;
            public APIParametersType[] api_parameters;
            public int api_message_id;

            #endregion Param
        }

        #region AoiParameters Types 

        /// <summary>
        /// One response parameter, as a 64-bit number and as a string. The constructor sets them to
        /// 0 and empty.
        /// </summary>
        public class APIParametersType
        {
            #region ctor
            public APIParametersType()
            {
                parameter = 0;
                parameter_string = string.Empty;
            }
            #endregion ctor
            #region Params
            public long parameter;
            public string parameter_string;
            #endregion Params
        }

        #endregion AoiParameters Types

        #endregion Api response info type

        #region Robot Configuration

        /// <summary>
        /// What is known about the connected robot: type, configuration and software ids, mainboard
        /// version and names, serial numbers, connection state, update path, API version, model id
        /// and ROM CRC.
        /// </summary>
        public class RobotConfigurationInfo
        {
            public RobotConfigurationInfo()
            {
                Robot_type = RobotType.None;
                Software_configuration_id = 0;
                Robot_configuration = 0;
                Software_release_id = 0;
                Software_test_id = 0;
                Mainboard_version = 0;
                Robot_serial_number = string.Empty;
                Mainboard_serial_number = string.Empty;
                Mainboard_version_name = string.Empty;
                Is_connected = false;
                Software_update_version_path = string.Empty;
                // Api_version and Rom_crc start null, meaning not yet received, while
                // Robot_configuration_recived starts false.
                Api_version = null;
                Model_id = 0;
                Rom_crc = null;
                Robot_configuration_recived = false;
            }

            public RobotType Robot_type;
            public int Software_configuration_id;
            public int Robot_configuration;
            public int Software_release_id;
            public int Software_test_id;
            public int Mainboard_version;
            public string Robot_serial_number;
            public string Mainboard_serial_number;
            public string Mainboard_version_name;
            public bool Is_connected;
            public string Software_update_version_path;
            public int? Api_version;
            public int Model_id;
            public int? Rom_crc;
            public bool Robot_configuration_recived;
        }


        /// <summary>
        /// Mowing schedule options with two inactive time windows.
        /// </summary>
        public class LawnOptionsInfo
        {
            public bool program_enable;
            public bool show_program_enable;
            public bool incative_time1_enable;
            public bool incative_time2_enable;

            public TimeSpan inactive_hour_from_1;
            public TimeSpan inactive_hour_to_1;
            public TimeSpan inactive_hour_from_2;
            public TimeSpan inactive_hour_to_2;

            /// <summary>
            /// Field initializers give each instance its own arrays: seven day flags, the same
            /// count as the Days enum, and eight zone flags. All flags start false.
            /// </summary>
            public bool[] inactive_days = new bool[7];
            public bool[] program_zones_enabled = new bool[8];
        }
        /// <summary>
        /// Per-day schedule held as parallel arrays of seven entries. Index d in each array
        /// describes the same day.
        /// </summary>
        public class LawnOptionsAlternativeInfo
        {
            public bool program_schedule_on_off;
            public bool[] active_days = new bool[7];
            public TimeSpan[] departure_time= new TimeSpan[7];
            /// <summary>
            /// TimeSpan and int elements start at zero, but the string array starts with seven
            /// nulls. Callers must check mow_time_required entries for null before use.
            /// </summary>
            public string[] mow_time_required = new string[7];
            public int[] active_zones = new int [7];
        }

        #endregion Robot Configuration

        #region Enums

        /// <summary>
        /// Steps of a background task in declared order, with values 0 to 9 from Start to Finish.
        /// </summary>
        public enum BackgroundThreadState
        {
            Start = 0,
            Search_robot_configuration,
            Renew_network_connection,
            Get_settings,
            Download_files,
            Download_files_tamlates,
            Download_loacl_db,
            Download_stm_files,
            Save_debug_param,
            Finish
        }

        /// <summary>
        /// No_connection is the first member and therefore the default value 0.
        /// </summary>
        public enum ConnectionType
        {
            No_connection,
            Serial_port,
            Ble,
            Http_client
        }

        /// <summary>
        /// Two marker ids for EEPROM strings at the top of the byte range: 255 and 254.
        /// </summary>
        public enum EepromStringIdType
        {
            eeprom_string_index = 255,
            fixed_eeprom_string_id = 254
        }

        /// <summary>
        /// The kind of a test command. Sub_test is 0 and is the default a new TestCommandType gets.
        /// </summary>
        public enum CommandFunctions
        {
            Sub_test = 0,
            User_message,
            User_question,
            Api,
            Save_configuration_parameter,
            Read_configuration_parameter
        }

        /// <summary>
        /// Unknown is 0, so it is the default of an uninitialised TestState. The two Finish members
        /// are distinct from the per-step Pass and Fail.
        /// </summary>
        public enum TestState
        {
            Unknown,
            Init,
            InProgress,
            Pass,
            Fail,
            Finish_Success,
            Finish_Fail,
            Canceled,
            TimeOut
        }

        /// <summary>
        /// None is 0. The robot types follow from 1 to 6 in declared order.
        /// </summary>
        public enum RobotType
        {
            None = 0,
            RS_robot,
            RC_robot,
            RX_robot,
            RK_robot,
            CR_robot,
            AAC_C99
        }

        /// <summary>
        /// The outer result kind, separate from ApiMessageCommandType.ResultType.
        /// </summary>
        public enum ResultType
        {
            Numeric = 0,
            String,
            Object,
            Test_result,
            Selected_button
        }

        /// <summary>
        /// None is 0 and is the default for both button fields of TestCommandType.
        /// </summary>
        public enum DialogsUserButton
        {
            None = 0,
            Ok,
            Cancel,
            Yes,
            No,
            Skip,
            Retry,
            Continue,
            Reselect
        }

        public enum ProjectType
        {
            Robotools,
            Robotest,
            Devtools
        }

        /// <summary>
        /// How sampled values are reduced to one result. Recived_value is 0, the default of
        /// TestResultType.Analize_function.
        /// </summary>
        public enum ResultAnalizeFunction
        {
            Recived_value = 0,
            Min_value,
            Max_value,
            Avg_value,
            Delta,
            Added_value,
        }

        /// <summary>
        /// Value, minimum and maximum selectors numbered 0 to 2.
        /// </summary>
        public enum TestRestAnalizeFunctions
        {
            Get_value = 0,
            Get_Min_value,
            Get_Max_value
        }

        /// <summary>
        /// How a result is judged. Between_Thresholds is 0 and is the TestResultType default.
        /// </summary>
        public enum TestResultFunctions
        {
            Between_Thresholds = 0,
            Wait_for_value,
            Equal_to_value
        }

        /// <summary>
        /// Robot is 0, so it is the value TestDeviceType.Device_type holds when nothing assigns it.
        /// </summary>
        public enum DeviceType
        {
            Robot = 0,
            ATE,
            DockingStation,
            Mulitimeter,
            Gsm,
        }

        /// <summary>
        /// Keys for dealer details: the logo path as 0 and a set flag as 1.
        /// </summary>
        public enum DealerDetails
        {
            logo_path = 0,
            Is_set,
        };

        /// <summary>
        /// Byte 2 of a frame: the device type a frame is sent to or comes from.
        /// </summary>
        public enum Device_types
        {
            /// <summary>
            /// The first five values come from the API_MSG_TYPE constants (9, 10, 30, 31, 32).
            /// Eth_eeprom_simulator is the literal 33, the next number after the Bluetooth type.
            /// </summary>
            Debug = API_MSG_TYPE_DEBUG_STR,
            Debug_data = API_MSG_TYPE_DEBUG_DATA,
            Robot = API_MSG_TYPE_UART,
            Robot_wifi = API_MSG_TYPE_MOBILE_APPLICATION,
            Robot_ble = API_MSG_TYPE_BLUETOOTH,
            Eth_eeprom_simulator = 33
        }

        /// <summary>
        /// Byte 3 of a debug data frame: the size of each value, in bytes.
        /// </summary>
        public enum DebugTypeIndex
        {
            /// <summary>
            /// Since each value equals the byte width, a payload length divided by the member gives
            /// the value count. For example, 12 bytes of Signed_short data hold 12 / 2 = 6 values.
            /// </summary>
            Signed_byte = 1,
            Signed_short = 2,
            Signed_long = 4
        }

        /// <summary>
        /// Remote control direction, sent as the second packet id byte.
        /// </summary>
        public enum DirectionControlBitmap
        {
            /// <summary>
            /// Single directions use one bit each, and the diagonals are those bits ORed together:
            /// forward_right 0x05 = 0x01 | 0x04, and backward_left 0x0A = 0x02 | 0x08.
            /// </summary>
            bitmap_direction_forward = 0x01,
            bitmap_direction_backward = 0x02,
            bitmap_direction_right = 0x04,
            bitmap_direction_left = 0x08,
            bitmap_direction_forward_right = 0x05,
            bitmap_direction_forward_left = 0x09,
            bitmap_direction_backward_right = 0x06,
            bitmap_direction_backward_left = 0x0A
        }

        /// <summary>
        /// Bit positions in the remote control parameter bitmap (first packet id byte); the safety
        /// counter takes bits 2..7 and wraps at drive_safety_counter_reset.
        /// </summary>
        public enum ParameterRemoteControlBitmapIndex
        {
            /// <summary>
            /// mow_motor and dynamic_watchdog are bit positions, so their masks are 1 &lt;&lt; 0
            /// and 1 &lt;&lt; 1. The counter's six bits hold 0 to 63, and 64 is the first value
            /// that no longer fits.
            /// </summary>
            mow_motor = 0,
            dynamic_watchdog = 1,
            drive_safety_counter = 2,
            drive_safety_counter_reset = 64
        }

        /// <summary>
        /// How a COM port search runs: none 0, a single port 1, or all ports 2.
        /// </summary>
        public enum SearchRobotComPortMode
        {
            none = 0,
            singel_port = 1,
            all_ports = 2
        }
        /// <summary>
        /// Button codes numbered 0 to 4 in declared order.
        /// </summary>
        public enum FakeButtons
        {
            go = 0,
            cancel,
            up,
            down,
            stop,
        }

        /// <summary>
        /// Stages of a process in declared order, numbered 0 to 4.
        /// </summary>
        public enum ProccesState
        {
            init = 0,
            in_proccess,
            file_download,
            burn,
            finish,
        }
        #endregion Enums

        #region Service thread

        #region Outgoing_packets_queue

        /// <summary>
        /// A priority list of outgoing packets shared between threads. A named
        /// System.Threading.Mutex guards Enqueue, Index_get_by_priority, Dequeue and the duplicate
        /// check, and an AutoResetEvent is set on each accepted Enqueue.
        /// </summary>
        public class OutgoingPacketsQueue
        {
            /// <summary>
            /// Public, so code outside the class can reach the list directly without taking the
            /// mutex that the methods use.
            /// </summary>
            public List<OutgoingPacketsQueueItem> m_items = new List<OutgoingPacketsQueueItem>();

            /// <summary>
            /// One queued packet: its bytes, a priority clamped to 0 through 10, the connection
            /// object it belongs to and an expiry time.
            /// </summary>
            public class OutgoingPacketsQueueItem
            {
                /// <summary>
                /// Only the current reference in communication is stored. Assigning a new object to
                /// the caller's variable later does not change the queued item, even though the
                /// parameter is passed by ref.
                /// </summary>
                public OutgoingPacketsQueueItem(byte[] new_value, ref object new_communication, int new_priority, DateTime new_end_time)
                {
                    Values = new_value;
                    Priority = new_priority;
                    Communication = new_communication;
                    End_time = new_end_time;

                    // Out-of-range priorities are clamped, not rejected. For example, 15 becomes
                    // 10 and −2 becomes 0.
                    if (Priority > PRIORITY_VALUE_MAX) Priority = PRIORITY_VALUE_MAX;
                    if (Priority < PRIORITY_VALUE_MIN) Priority = PRIORITY_VALUE_MIN;
                }

                const int PRIORITY_VALUE_MAX = 10;
                const int PRIORITY_VALUE_MIN = 0;

                public byte[] Values;
                public int Priority;
                public object Communication;
                /// <summary>
                /// Field initializers run before the constructor body, so this default is always
                /// replaced by new_end_time.
                /// </summary>
                public DateTime End_time = new DateTime();
            }

            /// <summary>
            /// A Mutex is owned by the thread that acquired it, so WaitOne and ReleaseMutex must
            /// run on the same thread, and the same thread can enter it again without blocking.
            /// </summary>
            Mutex mutex = new Mutex();
            /// <summary>
            /// Starts unsignalled. Set releases one waiting thread and the event then resets
            /// itself, so several Enqueue calls before a waiter runs collapse into a single
            /// wake-up.
            /// </summary>
            public AutoResetEvent m_outgoing_communication_auto_reset_event = new AutoResetEvent(false);

            /// <summary>
            /// Reads the list without taking the mutex. It returns 0 if m_items has been set to
            /// null.
            /// </summary>
            public int Count
            {
                get
                {
                    if (m_items == null) return 0;
                    return m_items.Count;
                }
            }

            /// <summary>
            /// Queues a copy-free reference to the packet bytes unless an equal packet is already
            /// queued. A timeout of zero or less, including the default −1, leaves the expiry at
            /// the default DateTime.
            /// </summary>
            public void Enqueue(byte[] new_value, ref object communication, int new_priority, int new_timeout = -1)
            {
                DateTime new_end_time = new DateTime();

                if (new_timeout > 0)
                {
                    // The expiry is measured from local DateTime.Now in whole seconds. For
                    // example, a timeout of 3 entered at 12:00:00 expires after 12:00:03.
                    new_end_time = DateTime.Now.AddSeconds(new_timeout);
                }

                // Duplicates are found by byte content, not by reference, so re-sending identical
                // bytes while the first copy is still queued adds nothing and does not signal the
                // event.
                if (Packet_exist(new_value)) { /*Do nothing */ }
                else
                {

                    OutgoingPacketsQueueItem new_packet = new OutgoingPacketsQueueItem(new_value, ref communication, new_priority, new_end_time);

                    // The Add and the Set happen under one lock, so a thread woken by the event
                    // finds the new packet already in the list.
                    mutex.WaitOne();
                    m_items.Add(new_packet);
                    m_outgoing_communication_auto_reset_event.Set();
                    mutex.ReleaseMutex();
                }
            }

            /// <summary>
            /// Returns the index of the highest-priority item, or −1 when the queue is empty. That
            /// result is what Dequeue and Item_is_timeout accept.
            /// </summary>
            public int Index_get_by_priority()
            {
                int index = -1;
                int highest_priority = 0;

                mutex.WaitOne();
                try
                {
                    #region find highest priority
                    if (m_items != null && Count > 0)
                    {
                        highest_priority = m_items[0].Priority;
                        index = 0;
                    }

                    // The comparison is strict, so among equal priorities the earliest item wins.
                    // For priorities [3, 7, 7] the loop moves to index 1 at 7 and stays there,
                    // returning 1.
                    for (int i = 1; i < Count; i++)
                    {
                        int priority = m_items[i].Priority;

                        if (highest_priority < priority)
                        {
                            highest_priority = priority;
                            index = i;
                        }
                    }
                    #endregion find highest priority
                }
                catch (Exception e)
                {
                    // An exception is logged and not rethrown, and the method returns whatever
                    // index had been found by then.
                    Manager.Catch_exception(e, "Index_get_by_priority");
                }
                // Released after the try/catch, so the mutex is freed on both the normal and the
                // exception path.
                mutex.ReleaseMutex();

                return index;
            }

            /// <summary>
            /// Removes and returns the item at index. An index of −1 or one past the end returns
            /// null without changing the list.
            /// </summary>
            public OutgoingPacketsQueueItem Dequeue(int index)
            {
                OutgoingPacketsQueueItem result = null;

                mutex.WaitOne();
                try
                {
                    if (Count > index && index >= 0)
                    {
                        result = m_items[index];
                        m_items.RemoveAt(index);
                    }
                }
                catch (Exception e)
                {
                    Manager.Catch_exception(e, "Dequeue");
                }

                mutex.ReleaseMutex();

                return result;
            }

            /// <summary>
            /// Scans the queue under the mutex for an item whose bytes equal new_value element by
            /// element (LINQ SequenceEqual).
            /// </summary>
            bool Packet_exist(byte[] new_value)
            {
                mutex.WaitOne();
                try
                {
                    for (int i = 0; i < Count; i++)
                    {
                        byte[] item_value = m_items[i].Values;

                        if (item_value.SequenceEqual(new_value))//check equal
                        {
                            // The mutex is released before the early return, because the release
                            // after the catch block would not run on this path.
                            mutex.ReleaseMutex();
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // On an exception the scan is logged and the method reports false, so Enqueue
                    // goes on to add the packet.
                    Manager.Catch_exception(e, "Packet_exist");
                }
                mutex.ReleaseMutex();

                return false;
            }

            #region Check Timeout

            /// <summary>
            /// Reports whether the item at index has passed its expiry. An index outside the list
            /// gives false.
            /// </summary>
            public bool Item_is_timeout(int index)
            {
                bool result = false;
                if (Count > index && index >= 0)
                {
                    OutgoingPacketsQueueItem item = m_items[index];//takes the item from the list
                    // Items queued without a positive timeout keep End_time at the default
                    // DateTime, the earliest possible value, so this comparison is true for them
                    // on every call.
                    if (item.End_time < DateTime.Now)
                    {
                        result = true;
                    }
                }

                return result;
            }
            #endregion Check Timeout
        }
        #endregion Outgoing_packets_queue

        #endregion Service thread

        #region ApiMessageIdNames

        /// <summary>
        /// Message id names as constants. The casing differs between groups, for example "Bit"
        /// against "drive_motor", and string equality in C# is case-sensitive, so each value must
        /// be used exactly as written.
        /// </summary>
        public static class ApiMessageIdNames
        {
            public const string A2D = "A2d";
            public const string TELEMETRY = "Telemetry";
            public const string BIT = "Bit";

            public const string ACKNOWLEDGE = "Acknowledge";
            public const string DUMMY = "Dummy";
            public const string EEPROM_PARAM_GET = "Eeprom_param_get";
            public const string EEPROM_PARAM_SET = "Eeprom_param_set";
            public const string FACTORY_DEFAULT = "Factory_default";
            public const string EEPROM_STRING_GET = "Eeprom_string_get";
            public const string MENU_PLACE_SET = "Menu_place_set";
            public const string FAKE_BUTTON_PRESS = "Fake_button_press";
            public const string EEPROM_PARAM_GET_DEFAULT = "Eeprom_param_get_default";
            public const string FINAL_TEST_ENABLE = "Final_test_enable";
            public const string RESET = "Reset";
            public const string ROBOT_CONFIGURATION = "Robot_configuration";
            public const string SLEEP = "Sleep";
            public const string CHARGE_PREPARE = "Charge_prepare";
            public const string CHARGE_EXIT = "Charge_exit";
            public const string MOW_MOTOR = "Mow_motor";
            public const string DRIVE_NAVIGATION = "Drive_navigation";
            public const string AUTOMATIC_OPERATION = "Automatic_operation";
            public const string MISCELLANEOUS = "Miscellaneous";
            public const string EEPROM_STRING_SET = "eeprom_string_set";
            public const string DRIVE_MOTOR = "drive_motor";
            public const string EEPROM_PARAMS_GET = "eeprom_params_get";
            public const string REMOTE_CONTROL = "remote_control";
            public const string USER_MESSAGE = "user_message";
            public const string SPECIAL_INFORMATION = "special_information";
            public const string EXTERNAL_DATA = "external_data";
            public const string EEPROM_DEFAULT_PARAMS_GET = "eeprom_default_params_get";
            public const string EEPROM_PARAMS_SET = "eeprom_params_set";
            public const string EEPROM_PARAMS_GET_1 = "eeprom_params_get_1";
            public const string ROBOT_OPERATION_INFORMATION_GET = "robot_operation_information_get";
            public const string ROM_MEMORY_TEST = "rom_memory_test";
        }
        #endregion
    }
}
