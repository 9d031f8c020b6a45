/*
 * Turns stored EEPROM parameters into log tables and a schedule object, and writes them back. The
 * operation and battery logs are read slot by slot from fixed blocks of ten ids. Each field has
 * its own erased marker to show an empty slot, and the erase methods write those same markers, so
 * readers and erasers must agree on them. The lawn options map each schedule field to one id,
 * packing day and zone flags into bitmaps on write and unpacking them on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Server
{
    public partial class RsAPI : RobotAPI
    {
        #region Operation and battery logs

        // First EEPROM id of each block of ten log entries; entry i is at base + i.
        private const int OPERATION_LOG_DATE = 160, OPERATION_LOG_TIME = 170, OPERATION_LOG_STOP_REASON = 180;
        /// <summary>
        /// The blocks start ten ids apart, so a history size above ten would read into the next
        /// column's block.
        /// </summary>
        private const int OPERATION_LOG_COUNT = 190, OPERATION_LOG_TYPE = 200, OPERATION_LOG_ZONE = 210;
        private const int BATTERY_LOG_DATE = 220, BATTERY_LOG_TIME = 230, BATTERY_LOG_VOLTAGE = 240;
        private const int BATTERY_LOG_CAPACITY = 250, BATTERY_LOG_OPERATION_TIME = 260;
        /// <summary>
        /// Erased markers by field: −1 for dates and counts, 0xFFFF (65535) for times, voltages,
        /// capacities and operation times, and 0xFF (255) for stop reasons, types and zones, as the
        /// erase methods write them.
        /// </summary>
        private const long ERASED_LONG = -1, ERASED_WORD = 0xFFFF, ERASED_BYTE = 0xFF;

        /// <summary>
        /// The ten operation events, newest first (by date, then time); erased entries come last
        /// with "Not Set" or blank cells.
        /// </summary>
        public override DataTable Get_operation_events_log_table()
        {
            DataTable result_table = GlobalFunctions.Get_table_with_columns(Operation_events_log_table_columns);
            // Erased dates are −1, so they sort after any non-negative date. Within one date, an
            // erased time of 0xFFFF is mapped to −1 so it sorts after real times instead of first.
            // For example, times 600 and 65535 on the same date give 600, then the erased row.
            var entries = Enumerable.Range(0, SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE)
                .OrderByDescending(i => Eeprom_value(OPERATION_LOG_DATE + i))
                .ThenByDescending(i => Eeprom_value(OPERATION_LOG_TIME + i) == ERASED_WORD ? -1 : Eeprom_value(OPERATION_LOG_TIME + i));
            // Rows are numbered by sorted position starting at 1, not by storage slot.
            int index = 0;
            foreach (int i in entries)
            {
                long date = Eeprom_value(OPERATION_LOG_DATE + i);
                long time = Eeprom_value(OPERATION_LOG_TIME + i);
                // Stop reason and zone are checked by range rather than against 0xFF, so an erased
                // 255 or any out-of-range value shows a blank or "None".
                long stop_reason = Eeprom_value(OPERATION_LOG_STOP_REASON + i);
                long count = Eeprom_value(OPERATION_LOG_COUNT + i);
                long type = Eeprom_value(OPERATION_LOG_TYPE + i);
                long zone = Eeprom_value(OPERATION_LOG_ZONE + i);
                result_table.Rows.Add(++index,
                    date != ERASED_LONG ? GlobalFunctions.Convert_date_robot_to_pc(date) : "Not Set",
                    time != ERASED_WORD ? GlobalFunctions.Convert_time_minutes_robot_to_pc(time) : "",
                    stop_reason >= 0 && stop_reason < Operation_stop_reason_type_name.Length ? Operation_stop_reason_type_name[stop_reason] : "",
                    count != ERASED_LONG ? count.ToString() : "",
                    type != ERASED_BYTE ? type.ToString() : "",
                    zone >= 0 && zone < GlobalVariables.Zone_name.Length ? GlobalVariables.Zone_name[zone] : "None");
            }
            return result_table;
        }

        /// <summary>
        /// The ten battery run-time entries in storage order.
        /// </summary>
        public override DataTable Get_battery_run_time_log_table()
        {
            DataTable result_table = GlobalFunctions.Get_table_with_columns(Battery_run_time_log_table_columns);
            // Rows keep storage order, so slot i becomes row i + 1.
            for (int i = 0; i < BATTERY_RUN_TIME_HISTORY_SIZE; i++)
            {
                long date = Eeprom_value(BATTERY_LOG_DATE + i);
                long time = Eeprom_value(BATTERY_LOG_TIME + i);
                long voltage = Eeprom_value(BATTERY_LOG_VOLTAGE + i);
                long capacity = Eeprom_value(BATTERY_LOG_CAPACITY + i);
                long operation_time = Eeprom_value(BATTERY_LOG_OPERATION_TIME + i);
                result_table.Rows.Add(i + 1,
                    date != ERASED_LONG ? GlobalFunctions.Convert_date_robot_to_pc(date) : "Not Set",
                    time != ERASED_WORD ? GlobalFunctions.Convert_time_minutes_robot_to_pc(time) : "Not Set",
                    voltage != ERASED_WORD ? voltage.ToString() : "Not Set",
                    capacity != ERASED_WORD ? capacity.ToString() : "Not Set",
                    operation_time != ERASED_WORD ? GlobalFunctions.Convert_time_minutes_robot_to_pc(operation_time) : "Not Set");
            }
            return result_table;
        }

        /// <summary>
        /// Writes the erased marker of every operation log slot.
        /// </summary>
        public override void Erase_operation_log()
        {
            // Each field gets exactly the marker its reader tests for; any other value would
            // display as data instead of "Not Set" or a blank.
            for (int i = 0; i < SYSTEM_OPERATION_STOP_EVENT_HISTORY_SIZE; i++)
            {
                Update_eeprom(OPERATION_LOG_DATE + i, ERASED_LONG);
                Update_eeprom(OPERATION_LOG_TIME + i, ERASED_WORD);
                Update_eeprom(OPERATION_LOG_STOP_REASON + i, ERASED_BYTE);
                Update_eeprom(OPERATION_LOG_COUNT + i, ERASED_LONG);
                Update_eeprom(OPERATION_LOG_TYPE + i, ERASED_BYTE);
                Update_eeprom(OPERATION_LOG_ZONE + i, ERASED_BYTE);
            }
        }

        /// <summary>
        /// Works like the operation erase for the five battery columns; date takes −1 and the other
        /// four take 0xFFFF.
        /// </summary>
        public override void Erase_battery_run_time_log()
        {
            for (int i = 0; i < BATTERY_RUN_TIME_HISTORY_SIZE; i++)
            {
                Update_eeprom(BATTERY_LOG_DATE + i, ERASED_LONG);
                Update_eeprom(BATTERY_LOG_TIME + i, ERASED_WORD);
                Update_eeprom(BATTERY_LOG_VOLTAGE + i, ERASED_WORD);
                Update_eeprom(BATTERY_LOG_CAPACITY + i, ERASED_WORD);
                Update_eeprom(BATTERY_LOG_OPERATION_TIME + i, ERASED_WORD);
            }
        }

        #endregion Operation and battery logs

        #region Lawn options

        // First EEPROM id of each per-zone column; zone z is at base + z.
        private static readonly int[] ZONE_COLUMN_IDS = { 300, 310, 320, 330, 340, 350, 360, 370, 380 };
        private const int PROGRAM_ENABLE = 410, SHOW_PROGRAM_ENABLE = 411, INACTIVE_TIME_1_ENABLE = 412, INACTIVE_TIME_2_ENABLE = 413;
        private const int INACTIVE_FROM_1 = 414, INACTIVE_TO_1 = 415, INACTIVE_FROM_2 = 416, INACTIVE_TO_2 = 417;
        private const int INACTIVE_DAYS = 418, PROGRAM_ZONES = 419;

        /// <summary>
        /// One row per zone: its name, then the zone's columns (active flag, area band, ...).
        /// </summary>
        public override DataTable Get_lawn_options_table()
        {
            return Lawn_options_table(ZONE_COLUMN_IDS);
        }

        public override GlobalVariables.LawnOptionsInfo Get_lawn_options_info()
        {
            // A flag reads true only when the stored value is exactly 1; an erased or any other
            // value reads false.
            var info = new GlobalVariables.LawnOptionsInfo
            {
                program_enable = Eeprom_value(PROGRAM_ENABLE) == 1,
                show_program_enable = Eeprom_value(SHOW_PROGRAM_ENABLE) == 1,
                incative_time1_enable = Eeprom_value(INACTIVE_TIME_1_ENABLE) == 1,
                incative_time2_enable = Eeprom_value(INACTIVE_TIME_2_ENABLE) == 1,
                inactive_hour_from_1 = Minutes_to_time(Eeprom_value(INACTIVE_FROM_1)),
                inactive_hour_to_1 = Minutes_to_time(Eeprom_value(INACTIVE_TO_1)),
                inactive_hour_from_2 = Minutes_to_time(Eeprom_value(INACTIVE_FROM_2)),
                inactive_hour_to_2 = Minutes_to_time(Eeprom_value(INACTIVE_TO_2))
            };
            long days = Eeprom_value(INACTIVE_DAYS), zones = Eeprom_value(PROGRAM_ZONES);
            // Bit d of the stored value is day d: a stored 5, binary 101, sets days 0 and 2. The
            // array lengths in the info object decide how many bits are read.
            for (int day = 0; day < info.inactive_days.Length; day++)
                info.inactive_days[day] = (days & (1 << day)) != 0;
            for (int zone = 0; zone < info.program_zones_enabled.Length; zone++)
                info.program_zones_enabled[zone] = (zones & (1 << zone)) != 0;
            return info;
        }

        /// <summary>
        /// Writes the schedule; true only when every write was read back.
        /// </summary>
        public override bool Send_lawn_options_info(GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            // Reverses the reads in Get_lawn_options_info: days 0 and 2 set give 5. Using 1L keeps
            // the shift in long arithmetic.
            long days = 0, zones = 0;
            for (int day = 0; day < lawn_options_info.inactive_days.Length; day++)
                days |= lawn_options_info.inactive_days[day] ? 1L << day : 0;
            for (int zone = 0; zone < lawn_options_info.program_zones_enabled.Length; zone++)
                zones |= lawn_options_info.program_zones_enabled[zone] ? 1L << zone : 0;
            // One entry per id. The cast from TotalMinutes truncates, so 08:30 stores 510 and any
            // seconds are dropped.
            var values = new Dictionary<int, long>
            {
                { PROGRAM_ENABLE, lawn_options_info.program_enable ? 1 : 0 },
                { SHOW_PROGRAM_ENABLE, lawn_options_info.show_program_enable ? 1 : 0 },
                { INACTIVE_TIME_1_ENABLE, lawn_options_info.incative_time1_enable ? 1 : 0 },
                { INACTIVE_TIME_2_ENABLE, lawn_options_info.incative_time2_enable ? 1 : 0 },
                { INACTIVE_FROM_1, (long)lawn_options_info.inactive_hour_from_1.TotalMinutes },
                { INACTIVE_TO_1, (long)lawn_options_info.inactive_hour_to_1.TotalMinutes },
                { INACTIVE_FROM_2, (long)lawn_options_info.inactive_hour_from_2.TotalMinutes },
                { INACTIVE_TO_2, (long)lawn_options_info.inactive_hour_to_2.TotalMinutes },
                { INACTIVE_DAYS, days },
                { PROGRAM_ZONES, zones }
            };
            return Write_eeprom_values(values);
        }

        #endregion Lawn options
    }
}
