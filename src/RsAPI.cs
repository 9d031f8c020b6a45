/*
 * Defines RsAPI, a robot API built on RobotAPI. It is used as one shared instance and, when
 * constructed, fills the static lookup tables in GlobalVariables from several enum types. The
 * constructor first replaces those global collections with new empty ones. It then adds one
 * response-info slot per message id, maps each enum member name to its number, and finally builds
 * the A2d command description list. Fixed string tables supply labels for stop reasons, log and
 * lawn-option table columns, zone area size buckets and languages, and properties return these
 * tables directly. Telemetry message ID constants are declared alongside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Server
{
    ///<summary>
    /// Robot API class
    ///</summary>
    public partial class RsAPI : RobotAPI
    {
        /// <summary>
        /// Shared instance that Instance reads without taking the lock. It is volatile so a thread
        /// that finds it non-null reads the current reference rather than a value cached earlier in
        /// that thread.
        /// </summary>
        private static volatile RsAPI instance;
        /// <summary>
        /// Command descriptions for A2d reads. This is null until Build_api_messages runs, which
        /// the constructor does as its last step. Each later call replaces it with a new list.
        /// </summary>
        public List<GlobalVariables.ApiMessageCommandType> ApiMessageIdA2d;

        #region Private_members

        /// <summary>
        /// Telemetry Message ID Definitions
        /// </summary>
        private const int API_MSG_TYPE_RS_TELEMETRY_BUMPER_STATE = 0x04;
        /// <summary>
        /// The ID values ascend but are not consecutive: the step from one constant to the next is
        /// 1, 2 or 4 (for example 0x14 to 0x16, 0x39 to 0x3d, 0x89 to 0x8D), so an ID cannot be
        /// derived by counting entries in this list.
        /// </summary>
        private const int API_MSG_TYPE_RS_TELEMETRY_BUMPER_LEFT_READING = 0x05;
        private const int API_MSG_TYPE_RS_TELEMETRY_BUMPER_RIGHT_READING = 0x06;
        private const int API_MSG_TYPE_RS_TELEMETRY_FRONT_WHEEL_DROPOFF_STATE = 0x07;
        private const int API_MSG_TYPE_RS_TELEMETRY_FRONT_WHEEL_DROPOFF_READING = 0x08;
        private const int API_MSG_TYPE_RS_TELEMETRY_REMOTE_CONTROL_BUTTONS = 0x09;     // Buttons on the remote-control
        private const int API_MSG_TYPE_RS_TELEMETRY_ROBOT_BUTTONS = 0x0D;              // Buttons on the Robot
        private const int API_MSG_TYPE_RS_TELEMETRY_SOFTWARE_VERSION = 0x0e;
        private const int API_MSG_TYPE_RS_TELEMETRY_SOFTWARE_VERSION_RELEASE_ID = 0x0f;
        private const int API_MSG_TYPE_RS_TELEMETRY_HARDWARE_VERSION_ID = 0x11;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_LEFT_PWM = 0x12;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_RIGHT_PWM = 0x13;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_LEFT_CURRENT = 0x14;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_RIGHT_CURRENT = 0x16;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_LEFT_SPEED = 0x18;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_RIGHT_SPEED = 0x19;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_OVERCURRENT = 0x1a;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_LEFT_PWM = 0x1b;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_RIGHT_PWM = 0x1c;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_LEFT_SPEED = 0x1d;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_RIGHT_SPEED = 0x1f;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_LEFT_CURRENT = 0x21;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_RIGHT_CURRENT = 0x23;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_LEFT_TEMPERATURE = 0x25;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_RIGHT_TEMPERATURE = 0x26;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_OVERCURRENT = 0x27;
        private const int API_MSG_TYPE_RS_TELEMETRY_ACCELEROMETER_X = 0x28;
        private const int API_MSG_TYPE_RS_TELEMETRY_ACCELEROMETER_Y = 0x2a;
        private const int API_MSG_TYPE_RS_TELEMETRY_ACCELEROMETER_Z = 0x2c;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_STATE = 0x2e;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_AMPLITUDE = 0x2f;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_AMPLITUDE = 0x30;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_GAIN = 0x31;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_SIGNAL_DETECT = 0x32;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_IN_OUT_COUNT = 0x33;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_IN_OUT_COUNT = 0x35;
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_ODO_ROBOT_HEADING_DIRECTION = 0x37;      // In Degrees
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_ODO_ACCUMULATE_DISTANCE = 0x39;           // In Inches
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_ODO_LEFT_TICKS = 0x3d;                    // In milSec
        private const int API_MSG_TYPE_RS_TELEMETRY_DRIVE_ODO_RIGHT_TICKS = 0x41;                   // In milSec
        private const int API_MSG_TYPE_RS_TELEMETRY_HUMIDITY_READING = 0x45;
        private const int API_MSG_TYPE_RS_TELEMETRY_FRONT_WHEEL_ODO_TICKS = 0x46;
        private const int API_MSG_TYPE_RS_TELEMETRY_HANDLE_STATE = 0x4a;
        private const int API_MSG_TYPE_RS_TELEMETRY_HANDLE_READING = 0x4b;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CAPACITY_MAX = 0x4c;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_VOLT = 0x4d;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_1_VOLT = 0x4f;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_2_VOLT = 0x51;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_3_VOLT = 0x53;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_4_VOLT = 0x55;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_5_VOLT = 0x57;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_6_VOLT = 0x59;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_7_VOLT = 0x5b;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_8_VOLT = 0x5d;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_TEMPERATURE = 0x5f;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CAPACITY = 0x60;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CURRENT = 0x62;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_STATE = 0x66;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_VOLT = 0x67;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_CURRENT = 0x69;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_PWM = 0x6b;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_STAGE = 0x6c;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_SOURCE = 0x6d;
        private const int API_MSG_TYPE_RS_TELEMETRY_TILT_STATE = 0x6e;
        private const int API_MSG_TYPE_RS_TELEMETRY_TILT_ANGLE_VERTICAL = 0x6f;
        private const int API_MSG_TYPE_RS_TELEMETRY_TILT_ANGLE_HORIZONTAL = 0x71;
        private const int API_MSG_TYPE_RS_TELEMETRY_SLOPE_STATE = 0x73;
        private const int API_MSG_TYPE_RS_TELEMETRY_SYSTEM_SWITCH_STATE = 0x74;
        private const int API_MSG_TYPE_RS_TELEMETRY_MAINBOARD_TEMPERATURE = 0x75;
        private const int API_MSG_TYPE_RS_TELEMETRY_IR_SENSORS = 0x76;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOTORS_DIRECTION = 0x77;
        private const int API_MSG_TYPE_RS_TELEMETRY_SYSTEM_SWITCH_VOLTAGE = 0x78;
        private const int API_MSG_TYPE_RS_TELEMETRY_SYSTEM_TIME = 0x7a;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_RELATIVE_AMPLITUDE = 0x7b;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_RELATIVE_AMPLITUDE = 0x7c;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_LEFT_ODOMETER_TICKS = 0x7d;
        private const int API_MSG_TYPE_RS_TELEMETRY_MOW_RIGHT_ODOMETER_TICKS = 0x81;
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CAPACITY_CHARGE = 0x85;
        private const int API_MSG_TYPE_RS_TELEMETRY_CHARGE_BATTERY_CELL_VOLT_BALANCE = 0x87;
        private const int API_MSG_TYPE_RS_TELEMETRY_SOFTWARE_VERSION_TEST_ID = 0x88;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_LINEAR_AMPLITUDE = 0x89;         // Linear magnitude of gain-adjusted received amplitude.
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_LINEAR_AMPLITUDE = 0x8D;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_FREQUENCY_MAGNITUDE = 0x91;       // Linear magnitude of frequency of gain-adjusted received amplitude.
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_FREQUENCY_MAGNITUDE = 0x93;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_DOUBLE_FREQUENCY_MAGNITUDE = 0x95;    // Linear magnitude of double frequency gain-adjusted received amplitude.
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_DOUBLE_FREQUENCY_MAGNITUDE = 0x97;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_PHASE_SHIFT = 0x99;               // Phase shift of gain-adjusted received amplitude, -180 to 180 degree.
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_PHASE_SHIFT = 0x9B;
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_LEFT_SENSOR_GAIN = 0x9D;               // Read-only. Live measured left sensor gain
        private const int API_MSG_TYPE_RS_TELEMETRY_WIRE_RIGHT_SENSOR_GAIN = 0x9F;              // Read-only. Live measured right sensor gain        
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_1_ABSOLUTE_VOLT = 0xA1;        // Battery cell 1 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_2_ABSOLUTE_VOLT = 0xA3;        // Battery cell 2 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_3_ABSOLUTE_VOLT = 0xA5;        // Battery cell 3 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_4_ABSOLUTE_VOLT = 0xA7;        // Battery cell 4 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_5_ABSOLUTE_VOLT = 0xA9;        // Battery cell 5 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_6_ABSOLUTE_VOLT = 0xAB;        // Battery cell 6 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_7_ABSOLUTE_VOLT = 0xAD;        // Battery cell 7 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_BATTERY_CELL_8_ABSOLUTE_VOLT = 0xAF;        // Battery cell 8 absolute voltage (0-100% level of charge)
        private const int API_MSG_TYPE_RS_TELEMETRY_ACCELEROMETER_HORIZONTAL_RAW = 0xB1;
        private const int API_MSG_TYPE_RS_TELEMETRY_ACCELEROMETER_VERTICAL_RAW = 0xB3;
        private const int API_MSG_TYPE_RS_TELEMETRY_DATA_SIZE = 0xB5;
        private const int API_MSG_TYPE_RS_TELEMETRY_MSG_SIZE = 0xB7;
        #endregion

        /// <summary>
        /// Returns the shared RsAPI, creating it on first use. The connection_type argument only
        /// matters for that first creation; once an instance exists, every later call returns it
        /// unchanged whatever type is passed. Because the public constructor also stores itself in
        /// instance, an RsAPI built directly with new becomes the one returned here.
        /// </summary>
        public static RsAPI Instance(GlobalVariables.ConnectionType connection_type)
        {
            // Unlocked check, so once the instance exists the common path takes no lock.
            if (instance == null)
            {
                // Serialises creation so that concurrent first calls build at most one instance
                // through this method.
                lock (lockObj)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance while this one waited for the lock.
                    if (instance == null)
                    {
                        // The constructor already assigns instance to the new object, so this
                        // assignment stores the same reference again.
                        instance = new RsAPI(connection_type);
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Operation Stop Reason Type Names
        /// </summary>
        private string[] operation_stop_reason_type_name =
        {
            "None",
            "No Start",
            "Operation Stop",
            "Operation Halt",
            "Go To DS",
            "Charge Problem"
        };

        /// <summary>
        /// Six labels at indexes 0 to 5, from None to Charge Problem. An index outside that range
        /// throws IndexOutOfRangeException. Unlike the table properties below, this one is not an
        /// override.
        /// </summary>
        public string[] Operation_stop_reason_type_name { get { return operation_stop_reason_type_name; } }

        /// <summary>
        /// Lawn Options Table Columns
        /// </summary>
        private string[] lawn_options_table_columns =
        {
            "Zone Name",
            "Active/ Inactive",
            "Area",
            "Edge Terminate",
            "Mowing Houres",
            "Mowing Frequency",
            "Charge Station",
            "Near Wire Follow",
            "Near Wire Distance",
            "Islands"
        };
        /// <summary>
        /// Returns the array itself, not a copy, so a caller that changes an element changes it for
        /// every later reader. The same holds for every table property in this class.
        /// </summary>
        public override string[] Lawn_options_table_columns { get { return lawn_options_table_columns; } }

        /// <summary>
        /// Operation Events Log Table Columns
        /// </summary>
        private string[] operation_events_log_table_columns =
        {
            "Index",
            "Operation Date",
            "Operation Time",
            "Operation Stop Reason",
            "Operation Count",
            "Operation Type",
            "Operation Zone"
        };
        /// <summary>
        /// Seven column labels, running from Index to Operation Zone, returned as the live array.
        /// </summary>
        public override string[] Operation_events_log_table_columns { get { return operation_events_log_table_columns; } }

        /// <summary>
        /// Battery Run TIme Log Table Columns
        /// </summary>
        private string[] battery_run_time_log_table_columns =
        {
            "Index",
            "Date",
            "Time",
            "Battery Voltage",
            "Battery Capacity",
            "Operation Time"
        };
        /// <summary>
        /// Six column labels for the battery run time log, again returned as the live array rather
        /// than a copy.
        /// </summary>
        public override string[] Battery_run_time_log_table_columns { get { return battery_run_time_log_table_columns; } }

        /// <summary>
        /// Zone Area Name in Meters
        /// </summary>
        private string[] zone_area_name_in_meters =
        {
            "None",
            "0-50",
            "50-100",
            "100-150",
            "150-200",
            "200-250",
            "250-300",
            "300-350",
            "350-400",
            "400-450",
            "450-500",
            "500-600",
            "600-700",
            "700-800",
            "800-900",
            "900-1000",
            "1000-1100",
            "1100-1200",
            "1200-1300",
            "1300-1400",
            "1400-1600",
            "1600-1800",
            "1800-2000",
            "2000-2200",
            "2200-2400",
            "2400-2600",
            "2600-2800",
            "2800-3000",
            "3000-3200",
            "3200-3400",
            "3400-3600",
            "3600-3800",
            "3800-4000",
            "4000-4200",
            "4200-4400",
            "4400-4600",
            "4600-4800",
            "4800-5000"
        };
        /// <summary>
        /// Index 0 is None and indexes 1 to 37 are area ranges whose width grows from 50 to 100 to
        /// 200 as the area increases. This table and the feet table both have 38 entries, and the
        /// same index picks the matching bucket in each: index 11 is 500-600 here and 5500-6500 in
        /// the feet table.
        /// </summary>
        public override string[] Zone_area_name_in_meters { get { return zone_area_name_in_meters; } }

        /// <summary>
        /// Zone Area Name in Feet
        /// </summary>
        private string[] zone_area_name_in_feet =
        {
            "None",
            "0-500",
            "500-1000",
            "1000-1500",
            "1500-2100",
            "2100-2700",
            "2700-3200",
            "3200-3700",
            "3700-4300",
            "4300-4800",
            "4800-5500",
            "5500-6500",
            "6500-7500",
            "7500-8500",
            "8500-9500",
            "9500-10500",
            "10500-12000",
            "12000-13000",
            "13000-14000",
            "14000-15000",
            "15000-18000",
            "18000-20000",
            "20000-22000",
            "22000-24000",
            "24000-26000",
            "26000-28000",
            "28000-30000",
            "30000-32000",
            "32000-34000",
            "34000-36000",
            "36000-38000",
            "38000-40000",
            "40000-42000",
            "42000-44000",
            "44000-46000",
            "46000-48000",
            "48000-50000",
            "50000-52000"
        };
        /// <summary>
        /// Parallel to the metres table entry for entry, so switching units means keeping the index
        /// and reading the other array. For example, index 1 is 0-50 in metres and 0-500 here.
        /// </summary>
        public override string[] Zone_area_name_in_feet { get { return zone_area_name_in_feet; } }

        /// <summary>
        /// Langauge names
        /// </summary>
        private string[] language_name =
        {
            "Czech",
            "Danish",
            "Dutch",
            "English-EU",
            "English-US",
            "Finnish",
            "French",
            "German",
            "Italian",
            "Norwegian",
            "Polish",
            "Russian",
            "Spanish",
            "Swedish"
        };
        /// <summary>
        /// Fourteen language names in alphabetical order. English has two entries: English-EU at
        /// index 3 and English-US at index 4.
        /// </summary>
        public override string[] Language_name { get { return language_name; } }

        /// <summary>
        /// Builds the A2d command list with a single entry whose result is a list of options. The
        /// options are the A2dIndex names from Enum.GetNames, which orders them by underlying
        /// value. An option's position therefore equals its enum number only when the values run 0,
        /// 1, 2 without gaps. The entry takes one byte parameter with a numeric value, and the
        /// remaining descriptors are null.
        /// </summary>
        public void Build_api_messages()
        {
            // A new list is assigned on each call, so code holding the previous list does not see
            // the new one.
            ApiMessageIdA2d = new System.Collections.Generic.List<GlobalVariables.ApiMessageCommandType>
            {
                /* Start A2d string selection with Volt command*/
                new GlobalVariables.ApiMessageCommandType(
                    GlobalVariables.ApiMessageCommandType.ResultType.List,
                    Enum.GetNames(typeof(A2dIndex)).ToList(),
                    null,
                    GlobalVariables.ApiMessageCommandType.ParameterType.Byte,
                    GlobalVariables.ApiMessageCommandType.ParameterValueType.Numeric,
                    null,
                    null,
                    null
                )
            };
        }

        /// <summary>
        /// Runs base(connection_type) first, then builds every lookup table in GlobalVariables.
        /// Those tables are static, so constructing a second RsAPI discards and rebuilds the tables
        /// the first one filled.
        /// </summary>
        public RsAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type)
        {
            // Stores this object as the shared instance before any tables are built, so Instance
            // returns it even when it was created with new.
            instance = this;

            // Fresh empty collections are assigned before filling, so the Add calls below never
            // meet a name left from an earlier construction. Dictionary.Add throws
            // ArgumentException on a repeated key.
            GlobalVariables.Telemetry_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.Eeprom_string_dictionary = new Dictionary<string, int>();
            GlobalVariables.Analog_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.User_settings_dictionary = new List<GlobalVariables.UserSettingType>();
            GlobalVariables.Eeprom_param_values = new List<GlobalVariables.APIEepromParameterType>();

            Thread.Sleep(10);

            // Adds one slot per id from 0 up to the largest ApiMessageId value, including numbers
            // that no member uses. For example, a largest value of 0x20 would add 33 entries.
            // Response_info is appended to, not cleared, so slot i carries id i only when the list
            // starts empty. An ApiMessageId with no members would make Max throw
            // InvalidOperationException.
            for (int id = 0; id <= Enum.GetValues(typeof(ApiMessageId)).Cast<int>().Max(); id++)
            {
                // Each slot is a new object, and only api_message_id is set here.
                GlobalVariables.ResponseInfoType tInfo = new GlobalVariables.ResponseInfoType();
                tInfo.api_message_id = id;
                Response_info.Add(tInfo);
            }

            // create telemetry dictionary (param strings names index).
            foreach (TelemetryIndex ep in Enum.GetValues(typeof(TelemetryIndex)))
            {
                // Maps each member name to its number, so callers can find a telemetry index by
                // name. If two members shared a value, GetValues would yield it twice with the
                // same ToString name and Add would throw, so members need distinct values.
                GlobalVariables.Telemetry_data_dictionary.Add(ep.ToString(), (int)ep);
            }

            // create eeprom string param dictionary (param strings names, index).
            foreach (EepromStringId ep in Enum.GetValues(typeof(EepromStringId)))
            {
                // Same name-to-number mapping for EEPROM string ids, with the same distinct-value
                // requirement.
                GlobalVariables.Eeprom_string_dictionary.Add(ep.ToString(), (int)ep);
            }

            // create A2d dictionary (param strings names, index).
            foreach (A2dIndex ep in Enum.GetValues(typeof(A2dIndex)))
            {
                // Name-to-number mapping for A2dIndex, the same enum whose names
                // Build_api_messages turns into the A2d option list.
                GlobalVariables.Analog_data_dictionary.Add(ep.ToString(), (int)ep);
            }

            // create eeprom params dictionary (param strings names, index).
            foreach (EepromParameterId ep in Enum.GetValues(typeof(EepromParameterId)))
            {
                // Stored as a list of APIEepromParameterType rather than a dictionary. Entries
                // keep GetValues order, ascending by value, and a repeated name is added again
                // instead of throwing.
                GlobalVariables.Eeprom_param_values.Add(new GlobalVariables.APIEepromParameterType(ep.ToString(), (int)ep));
            }

            // User settings setup data structures.
            foreach (EepromParameterId ep in Enum.GetValues(typeof(UserSettingEepromNames)))
            {
                // Each user setting is created with the loop variable's hash code as its id, its
                // ToString name as its label and a starting value of 0.
                GlobalVariables.User_settings_dictionary.Add(new GlobalVariables.UserSettingType(ep.GetHashCode(), ep.ToString(), 0));
            }
            // Built last, after the A2d dictionary, so both the dictionary and the command list
            // for A2dIndex exist when the constructor returns.
            Build_api_messages();
        }
    }
}
