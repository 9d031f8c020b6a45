using System;
using System.Collections.Generic;
using System.Data;

namespace Server
{
    public partial class RcAPI : RobotAPI
    {
        #region Lawn options

        // First EEPROM id of each per-zone column; zone z is at base + z.
        private static readonly int[] ZONE_COLUMN_IDS = { 300, 310, 320, 330, 340, 350, 360, 370, 380, 390, 400 };
        private const int PROGRAM_SCHEDULE_ON_OFF = 420, PROGRAM_ACTIVE_DAYS = 421;
        // Per day (Sunday first): departure time and mowing time in minutes, and the zone.
        private const int PROGRAM_DEPARTURE_TIME = 430, PROGRAM_MOW_TIME = 440, PROGRAM_ACTIVE_ZONE = 450;

        public override DataTable Get_lawn_options_table()
        {
            return Lawn_options_table(ZONE_COLUMN_IDS);
        }

        /// <summary>
        /// The weekly schedule: departure time, mowing time ("hh:mm", empty when not set) and zone per day.
        /// </summary>
        public override GlobalVariables.LawnOptionsAlternativeInfo Get_lawn_options_alternative_info()
        {
            var info = new GlobalVariables.LawnOptionsAlternativeInfo { program_schedule_on_off = Eeprom_value(PROGRAM_SCHEDULE_ON_OFF) == 1 };
            long days = Eeprom_value(PROGRAM_ACTIVE_DAYS);
            for (int day = 0; day < info.active_days.Length; day++)
            {
                long mow_time = Eeprom_value(PROGRAM_MOW_TIME + day);
                info.active_days[day] = (days & (1 << day)) != 0;
                info.departure_time[day] = Minutes_to_time(Eeprom_value(PROGRAM_DEPARTURE_TIME + day));
                info.mow_time_required[day] = mow_time == GlobalVariables.PRGORAM_MOW_DEPARTURE_TIME_NOT_SET ? "" : TimeSpan.FromMinutes(mow_time).ToString(@"hh\:mm");
                info.active_zones[day] = (int)Eeprom_value(PROGRAM_ACTIVE_ZONE + day);
            }
            return info;
        }

        /// <summary>
        /// Writes the weekly schedule; true only when every write was read back.
        /// </summary>
        public override bool Send_lawn_options_info(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            long days = 0;
            var values = new Dictionary<int, long> { { PROGRAM_SCHEDULE_ON_OFF, lawn_options_alt_info.program_schedule_on_off ? 1 : 0 } };
            for (int day = 0; day < lawn_options_alt_info.active_days.Length; day++)
            {
                days |= lawn_options_alt_info.active_days[day] ? 1L << day : 0;
                values.Add(PROGRAM_DEPARTURE_TIME + day, (long)lawn_options_alt_info.departure_time[day].TotalMinutes);
                values.Add(PROGRAM_MOW_TIME + day, string.IsNullOrEmpty(lawn_options_alt_info.mow_time_required[day]) ? GlobalVariables.PRGORAM_MOW_DEPARTURE_TIME_NOT_SET : (long)TimeSpan.Parse(lawn_options_alt_info.mow_time_required[day]).TotalMinutes);
                values.Add(PROGRAM_ACTIVE_ZONE + day, lawn_options_alt_info.active_zones[day]);
            }
            values.Add(PROGRAM_ACTIVE_DAYS, days);
            return Write_eeprom_values(values);
        }

        #endregion Lawn options
    }
}
