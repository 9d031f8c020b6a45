using System;

namespace Server.API
{
    /// <summary>
    /// The Priority ERP's robot records. Without the station's network the ERP cannot be reached:
    /// updates answer "" (failed) and no robot is reported stolen.
    /// </summary>
    public static class PriorityAPI
    {
        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            if (!Manager.Network_connection)
                return string.Empty;
            throw new NotImplementedException();
        }

        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            if (!Manager.Network_connection)
                return string.Empty;
            throw new NotImplementedException();
        }

        public static bool Check_stolen_robot_flag(string robot_serial_number)
        {
            if (!Manager.Network_connection)
                return false;
            throw new NotImplementedException();
        }
    }
}
