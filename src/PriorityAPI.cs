using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Server.API
{
    /// <summary>
    /// The Priority ERP's robot records, reached over HTTP: each call posts or gets
    /// PRIORITY_SERVER_DNS + robot serial + "/" + what it asks, and reads the answer's text. An
    /// ERP that is not reached answers "" (failed) and reports no robot stolen.
    /// </summary>
    public static class PriorityAPI
    {
        public const string PRIORITY_SERVER_DNS = @"http://erp-main.example:8081/robots/";
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

        public enum PriorityUpadateParamsProcedure
        {
            Mainboard_replacement
        }

        /// <summary>
        /// Returns the robot's software version as decimal text, the ERP's refusal text, or "".
        /// </summary>
        public static string Update_priority_parameters(string robot_serial_number, int robot_type, int mainboard_version, string mainboard_serial_number, PriorityUpadateParamsProcedure procedure)
        {
            return Send(robot_serial_number, procedure.ToString(), Mainboard_form(robot_type, mainboard_version, mainboard_serial_number));
        }

        /// <summary>
        /// Records the robot's mainboard in the ERP; returns the ERP's log text, or "".
        /// </summary>
        public static string Update_priority_mainboard_version(string robot_serial_number, int robot_type, string mainboard_serial_number, int mainboard_version)
        {
            return Send(robot_serial_number, "Mainboard_version", Mainboard_form(robot_type, mainboard_version, mainboard_serial_number));
        }

        public static bool Check_stolen_robot_flag(string robot_serial_number)
        {
            return Send(robot_serial_number, "Stolen_flag", null).Trim() == "1";
        }

        private static Dictionary<string, string> Mainboard_form(int robot_type, int mainboard_version, string mainboard_serial_number)
        {
            return new Dictionary<string, string>
            {
                { "robot_type", robot_type.ToString() },
                { "mainboard_version", mainboard_version.ToString() },
                { "mainboard_serial_number", mainboard_serial_number },
            };
        }

        /// <summary>
        /// Posts the form (or gets, when form is null) and returns the answer's text; "" when the
        /// ERP is not reached or answers with an error status.
        /// </summary>
        private static string Send(string robot_serial_number, string request, Dictionary<string, string> form)
        {
            try
            {
                string url = PRIORITY_SERVER_DNS + Uri.EscapeDataString(robot_serial_number ?? string.Empty) + "/" + request;
                using (var response = form == null ? client.GetAsync(url).Result : client.PostAsync(url, new FormUrlEncodedContent(form)).Result)
                {
                    if (!response.IsSuccessStatusCode)
                        return string.Empty;
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            catch (Exception ex)
            {
                Manager.Add_line_to_log_file("Priority", request + " - " + ex.Message);
                return string.Empty;
            }
        }
    }
}
