namespace Server.API
{
    /// <summary>
    /// The Priority ERP's robot records. The station has no link to the ERP yet: updates answer ""
    /// (failed, nothing reported) and no robot is reported stolen.
    /// </summary>
    public static class PriorityAPI
    {
        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            return string.Empty;
        }

        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            return string.Empty;
        }

        public static bool Check_stolen_robot_flag(string robot_serial_number)
        {
            return false;
        }
    }
}
