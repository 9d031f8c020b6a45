/*
 * Builds a single shared RcAPI object and fills global lookup tables from enumerations when it is
 * created. Instance creates the object on first use with double-checked locking, and later calls
 * return the same object. The constructor replaces the dictionaries and lists held in
 * GlobalVariables, then fills them in a fixed order: response slots, telemetry names, EEPROM
 * strings, analog channels, EEPROM parameters and user settings. Fixed column headings and
 * area-band labels are exposed through read-only property overrides for the shared RobotAPI code.
 */
#pragma warning disable
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.CompilerServices;




namespace Server
{
    public partial class RcAPI : RobotAPI
    {
        /// <summary>
        /// Holds the one shared object; it is volatile so a thread that sees a non-null value on
        /// the unlocked check in Instance also sees the fully built object.
        /// </summary>
        private static volatile RcAPI instance;

        #region API RC Telemetry Message Type
        /// <summary>
        /// These values rise strictly, and the gap between neighbours is 1, 2 or 4 (for example 46,
        /// 48, 52, 56). The list ends with DATA_SIZE at 162 and MSG_SIZE at 164, so any insertion
        /// must keep that order and spacing.
        /// </summary>
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_FRONT_WHEEL_DROPOFF_STATE = 4;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_FRONT_WHEEL_DROPOFF_READING = 5;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_REMOTE_CONTROL_BUTTONS = 6;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_ROBOT_BUTTONS = 10;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SOFTWARE_VERSION = 11;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SOFTWARE_VERSION_RELEASE_ID = 12;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_HARDWARE_VERSION_ID = 14;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_LEFT_PWM = 15;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM = 16;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_LEFT_CURRENT = 17;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_CURRENT = 19;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_LEFT_SPEED = 21;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_SPEED = 22;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_OVERCURRENT = 23;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_PWM = 24;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_SPEED = 25;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_CURRENT = 27;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_TEMPERATURE = 29;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_OVERCURRENT = 30;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_ACCELEROMETER_X = 31;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_ACCELEROMETER_Y = 33;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_ACCELEROMETER_Z = 35;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_STATE = 37;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_AMPLITUDE = 38;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_AMPLITUDE = 39;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_GAIN = 40;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_SIGNAL_DETECT = 41;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_IN_OUT_COUNT = 42;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_IN_OUT_COUNT = 44;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_ODO_ROBOT_HEADING_DIRECTION = 46;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_ODO_ACCUMULATE_DISTANCE = 48;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_ODO_LEFT_TICKS = 52;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DRIVE_ODO_RIGHT_TICKS = 56;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_HUMIDITY_READING = 60;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_FRONT_WHEEL_ODO_TICKS = 61;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CAPACITY_MAX = 65;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_VOLT = 66;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_1_VOLT = 68;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_2_VOLT = 70;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_3_VOLT = 72;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_4_VOLT = 74;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_5_VOLT = 76;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_6_VOLT = 78;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_7_VOLT = 80;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_8_VOLT = 82;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_TEMPERATURE = 84;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CAPACITY = 85;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CURRENT = 87;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_STATE = 91;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_VOLT = 92;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_CURRENT = 94;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_PWM = 96;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_STAGE = 97;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_SOURCE = 98;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_TILT_STATE = 99;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_TILT_ANGLE_VERTICAL = 100;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_TILT_ANGLE_HORIZONTAL = 102;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SLOPE_STATE = 104;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SYSTEM_SWITCH_STATE = 105;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MAINBOARD_TEMPERATURE = 106;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BUMPER_STATE = 107;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOTORS_DIRECTION = 108;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SYSTEM_SWITCH_VOLTAGE = 109;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SYSTEM_TIME = 111;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_RELATIVE_AMPLITUDE = 112;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_RELATIVE_AMPLITUDE = 113;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MOW_ODOMETER_TICKS = 114;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CURRENT_CHARGE = 118;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_CHARGE_BATTERY_CELL_VOLT_BALANCE = 120;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_SOFTWARE_VERSION_TEST_ID = 121;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_LINEAR_AMPLITUDE  = 122;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_LINEAR_AMPLITUDE = 126;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_FREQUENCY_MAGNITUDE  = 130;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_FREQUENCY_MAGNITUDE = 132;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_DOUBLE_FREQUENCY_MAGNITUDE  = 134;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_DOUBLE_FREQUENCY_MAGNITUDE = 136;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_PHASE_SHIFT  = 138;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_PHASE_SHIFT = 140;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_LEFT_SENSOR_GAIN  = 142;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_WIRE_RIGHT_SENSOR_GAIN = 144;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_1_ABSOLUTE_VOLT = 146;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_2_ABSOLUTE_VOLT = 148;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_3_ABSOLUTE_VOLT = 150;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_4_ABSOLUTE_VOLT = 152;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_5_ABSOLUTE_VOLT = 154;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_6_ABSOLUTE_VOLT = 156;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_7_ABSOLUTE_VOLT = 158;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_BATTERY_CELL_8_ABSOLUTE_VOLT = 160;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_DATA_SIZE = 162;
        private const Int32 API_MSG_TYPE_RC_TELEMETRY_MSG_SIZE = 164;
        #endregion

        /// <summary>
        /// The connection_type argument is only used by the call that creates the object; every
        /// later call returns the existing object and ignores it.
        /// </summary>
        public static RcAPI Instance(GlobalVariables.ConnectionType connection_type)
        {
            // This first check avoids taking the lock once the object exists, which is the common
            // path.
            if (instance == null)
            {
                lock (lockObj)
                {

                    // This second check is needed because another thread may have created the
                    // object while this thread waited for lockObj; without it two objects could be
                    // built.
                    if (instance == null)
                    {
                        instance = new RcAPI(connection_type);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// These overrides return the private arrays themselves, not copies, so a caller that
        /// writes into a returned array changes it for every other caller.
        /// </summary>
        public override string[] Lawn_options_table_columns { get { return lawn_options_table_columns; } }
        public override string[] Zone_area_name_in_meters { get { return zone_area_name_in_meters; } }
        public override string[] Zone_area_name_in_feet { get { return zone_area_name_in_feet; } }
        public override string[] Language_name { get { return language_name; } }
        public override string[] Operation_events_log_table_columns { get { return operation_events_log_table_columns; } }
        public override string[] Battery_run_time_log_table_columns { get { return battery_run_time_log_table_columns; } }


        /// <summary>
        /// Twelve column headings for the lawn options table; their order is the column order
        /// shown.
        /// </summary>
        private string[] lawn_options_table_columns = { "Zone Name","Active/ Inactive","Area","Edge Terminate","Mowing Houres",
            "Mowing Frequency","Charge Station", "Near Wire Follow", "Near Wire Distance Max", "Near Wire Distance Min", "Islands","Edge Enable" };

        /// <summary>
        /// Index 0 is "None", and the remaining entries are area ranges in square meters whose step
        /// widens from 50 to 100 to 200 as the area grows.
        /// </summary>
        private string[] zone_area_name_in_meters = {"None","0-50","50-100","100-150","150-200","200-250","250-300","300-350",
            "350-400","400-450","450-500","500-600","600-700","700-800","800-900","900-1000","1000-1100","1100-1200","1200-1300","1300-1400",
            "1400-1600","1600-1800","1800-2000","2000-2200","2200-2400","2400-2600","2600-2800","2800-3000","3000-3200","3200-3400","3400-3600",
            "3600-3800","3800-4000","4000-4200","4200-4400","4400-4600","4600-4800","4800-5000"};

        /// <summary>
        /// This table holds 38 entries, the same count as the meters table, so one index is valid
        /// in both.
        /// </summary>
        private string[] zone_area_name_in_feet = { "None","0-500","500-1000","1000-1500","1500-2100","2100-2700","2700-3200","3200-3700","3700-4300",
            "4300-4800","4800-5500","5500-6500","6500-7500","7500-8500","8500-9500","9500-10500","10500-12000","12000-13000","13000-14000","14000-15000",
            "15000-18000","18000-20000","20000-22000","22000-24000","24000-26000","26000-28000","28000-30000","30000-32000","32000-34000","34000-36000",
            "36000-38000","38000-40000","40000-42000","42000-44000","44000-46000","46000-48000","48000-50000","50000-52000"};

        /// <summary>
        /// Two language labels, at index 0 and index 1.
        /// </summary>
        private string[] language_name = { "US", "EU" };

        /// <summary>
        /// Eight headings, one per column of the operation events log table.
        /// </summary>
        private string[] operation_events_log_table_columns = { "Index", "Operation Date", "Operation Day Count", "Operation Time", "Operation Stop Reason",
        "Operation Count", "Operation Type", "Operation Zone"};

        /// <summary>
        /// Seven headings, one per column of the battery run time log table.
        /// </summary>
        private string[] battery_run_time_log_table_columns = { "Index", "Date", "Day Count", "Time", "Battery Voltage", "Battery Capacity",
            "Operation Time"};

        /// <summary>
        /// The body fills tables keyed by enum names and values; any code that reads these tables
        /// must run after this constructor finishes.
        /// </summary>
        public RcAPI(GlobalVariables.ConnectionType connection_type) : base(connection_type)
        {
            // Setting instance here means that calling the constructor directly, outside Instance,
            // also replaces the shared object.
            instance = this;
            // New collections are made on every construction, so entries from an earlier object
            // are dropped rather than duplicated.
            GlobalVariables.Telemetry_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.Eeprom_string_dictionary = new Dictionary<string, int>();
            GlobalVariables.Analog_data_dictionary = new Dictionary<string, int>();
            GlobalVariables.User_settings_dictionary = new List<GlobalVariables.UserSettingType>();
            GlobalVariables.Eeprom_param_values = new List<GlobalVariables.APIEepromParameterType>();

            // The thread blocks here for 10 milliseconds before the tables are filled.
            Thread.Sleep(10);
    
            // One slot is added for each integer from 0 up to the largest ApiMessageId value,
            // including numbers no member uses, so a message id can be used directly as an index
            // into Response_info. For example, with a largest value of 5, six entries with ids 0
            // to 5 are added.
            for (int i = 0; i <= Enum.GetValues(typeof(ApiMessageId)).Cast<int>().Max(); i++)
            {
                GlobalVariables.ResponseInfoType entry = new GlobalVariables.ResponseInfoType();
                entry.api_message_id = i;
                Response_info.Add(entry);
            }

            // Keys come from ToString. Two members sharing a value give the same name twice, and
            // Dictionary.Add throws ArgumentException on a repeated key, so each of these enums
            // needs distinct values.
            foreach (TelemetryType val in Enum.GetValues(typeof(TelemetryType)))
            {
                GlobalVariables.Telemetry_data_dictionary.Add(val.ToString(), (int)val);
            }

            // EEPROM string names are mapped to their numeric ids in the same way as the telemetry
            // names.
            foreach (EepromStringId val in Enum.GetValues(typeof(EepromStringId)))
            {
                GlobalVariables.Eeprom_string_dictionary.Add(val.ToString(), (int)val);
            }

            // Analog channel names are mapped to their numeric ids in the same way.
            foreach (A2dType val in Enum.GetValues(typeof(A2dType)))
            {
                GlobalVariables.Analog_data_dictionary.Add(val.ToString(), (int)val);
            }

            // EEPROM parameters go into a list in the order Enum.GetValues returns them, which is
            // ascending by value. Each element pairs the member name with its number.
            foreach (EepromParameterId val in Enum.GetValues(typeof(EepromParameterId)))
            {
                GlobalVariables.Eeprom_param_values.Add(new GlobalVariables.APIEepromParameterType(val.ToString(), (int)val));  
            }

            // Each UserSettingEepromNames value is read here as an EepromParameterId, so ToString
            // gives the EepromParameterId name that has the same number.
            foreach (EepromParameterId val in Enum.GetValues(typeof(UserSettingEepromNames)))
            {
                // For an enum based on int, GetHashCode returns the underlying number, so each
                // setting is stored with that number, its name, and a starting value of 0.
                GlobalVariables.User_settings_dictionary.Add(new GlobalVariables.UserSettingType(val.GetHashCode(), val.ToString(), 0));
            }


        }
    }
}

#pragma warning restore
