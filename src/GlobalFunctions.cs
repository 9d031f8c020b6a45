using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Server
{
    /// <summary>
    /// Helpers shared by the device classes: the frame checksum, big-endian byte conversions, the
    /// robot's date and time encodings and the parsers of the database's list strings.
    /// </summary>
    public static class GlobalFunctions
    {
        /// <summary>
        /// The robot's dates are days since this one.
        /// </summary>
        private static readonly DateTime ROBOT_DATE_ORIGIN = new DateTime(2000, 1, 1);

        #region Frame

        /// <summary>
        /// The frame checksum: the 8-bit sum of bytes 0 to length-2; byte length-1 holds it.
        /// </summary>
        public static byte Check_sum(byte[] packet, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length - 1; i++)
                sum += packet[i];
            return sum;
        }

        #endregion Frame

        #region Byte conversions (big-endian)

        public static ushort Convert_byte_array_to_ushort_value(byte[] data, int offset)
        {
            return (ushort)((data[offset] << 8) | data[offset + 1]);
        }

        public static ulong Convert_byte_array_to_ulong_value(byte[] data, int offset)
        {
            return ((ulong)data[offset] << 24) | ((ulong)data[offset + 1] << 16) | ((ulong)data[offset + 2] << 8) | data[offset + 3];
        }

        /// <summary>
        /// Four bytes read as a signed 32-bit value, so FF FF FF FF is -1.
        /// </summary>
        public static long Convert_byte_array_to_slong_value(byte[] data, int offset)
        {
            return Convert_ulong_to_slong(Convert_byte_array_to_ulong_value(data, offset));
        }

        public static short Convert_ushort_to_short(ushort value) => unchecked((short)value);

        /// <summary>
        /// The low 32 bits read as a signed 32-bit value.
        /// </summary>
        public static long Convert_ulong_to_slong(ulong value) => unchecked((int)(uint)value);

        public static sbyte Convert_ubyte_to_sbyte(byte value) => unchecked((sbyte)value);

        public static byte[] Convert_short_value_to_byte_array(short value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static byte[] Convert_long_value_to_byte_array(long value)
        {
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        #endregion Byte conversions (big-endian)

        #region Robot values

        /// <summary>
        /// The robot stores a date as days since 1 January 2000.
        /// </summary>
        public static string Convert_date_robot_to_pc(long robot_date)
        {
            return ROBOT_DATE_ORIGIN.AddDays(robot_date).ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Minutes since midnight as a time of day, in the 12 or 24 hour format the settings choose.
        /// </summary>
        public static string Convert_time_minutes_robot_to_pc(long minutes)
        {
            DateTime time = DateTime.Today.AddMinutes(minutes % GlobalVariables.TIME_MINUTE_IN_DAY);
            return time.ToString(Properties.Settings.Default.time_format_twelve_hours ? "hh:mm tt" : "HH:mm");
        }

        /// <summary>
        /// The software version parameter: release id in the upper bits, test id in the low byte.
        /// </summary>
        public static string Convert_robot_software_version_to_string(uint software_version)
        {
            return (software_version >> 8).ToString() + "." + (software_version & 0xFF).ToString();
        }

        /// <summary>
        /// An enum member's name as words, followed by a space ("Factory_default_hardware" gives
        /// "Factory default hardware ").
        /// </summary>
        public static string Convert_enum_item_to_string(string enum_item)
        {
            return enum_item.Replace('_', ' ') + " ";
        }

        /// <summary>
        /// The value of the EEPROM parameter with this id, or -1 (the erased value) when there is none.
        /// </summary>
        public static long Get_eeprom_value_by_id(int parameter_id, List<GlobalVariables.APIEepromParameterType> eeprom_param_values)
        {
            var parameter = eeprom_param_values.Find(p => p.Parameter_id == parameter_id);
            return parameter != null ? parameter.Parameter_value : -1;
        }

        /// <summary>
        /// An empty table with one string column per name.
        /// </summary>
        public static DataTable Get_table_with_columns(string[] columns)
        {
            DataTable table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column, typeof(string));
            return table;
        }

        #endregion Robot values

        #region Database strings

        /// <summary>
        /// A list written as "1,2,5" (Insert_new_test joins with commas); empty text gives an empty list.
        /// </summary>
        public static List<string> Convert_db_string_format_to_List(string db_string)
        {
            if (string.IsNullOrWhiteSpace(db_string))
                return new List<string>();
            return db_string.Split(',').Select(s => s.Trim()).Where(s => s != string.Empty).ToList();
        }

        public static List<int> Convert_db_string_format_to_List_int(string db_string)
        {
            return Convert_db_string_format_to_List(db_string).Select(int.Parse).ToList();
        }

        /// <summary>
        /// Index to value pairs written as "index:value" and separated by commas, e.g. "3:1,7:250".
        /// Each pair gives one entry, with the index in range1 and the value in range2. Empty text
        /// gives an empty list.
        /// </summary>
        public static List<GlobalVariables.DBComplexStringParse> Convert_db_complex_string_to_list(string db_string)
        {
            var result = new List<GlobalVariables.DBComplexStringParse>();
            foreach (string pair in Convert_db_string_format_to_List(db_string))
            {
                string[] parts = pair.Split(':');
                var entry = new GlobalVariables.DBComplexStringParse();
                entry.range1.Add(int.Parse(parts[0].Trim()));
                entry.range2.Add(int.Parse(parts[1].Trim()));
                result.Add(entry);
            }
            return result;
        }

        #endregion Database strings
    }
}
