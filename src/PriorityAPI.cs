using System;

namespace Server.API
{
    /// <summary>
    /// The Priority ERP's robot records.
    /// </summary>
    public static class PriorityAPI
    {
        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure) => throw new NotImplementedException();
        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version) => throw new NotImplementedException();
        public static bool Check_stolen_robot_flag(string robot_serial_number) => throw new NotImplementedException();
    }
}
