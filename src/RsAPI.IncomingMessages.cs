using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Server
{
    public partial class RsAPI : RobotAPI
    {
        #region API_messages

        #region Test_ID_203_Bit_ID_00

        public override void Analyze_incoming_bit_message(byte[] incoming_packet)
        {
            // Bit_error_code
            //
            // This values indicates the test result:
            // - 0x34 Test passed
            // - For BitTestErrorCodes see “communication-smtffi.h”
            Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[0].parameter =
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            // Configuration 3 and above carries the extended variable list after the error code.
            // Lower configurations report only the error code.
            if (Manager.Robot_info.Robot_configuration >= 3)
            {
                // Number_of_variables
                // This value indicates the number of following sets of parameters as they are described in
                // “MSG-BitTest” (see [SW-SSD]).
                // ▪ Output BIT Value
                // This value shall be the same as Bit_error_code. It shall be coded as signed 16-bit value.
                // ▪ Input Variables
                // The following values specify all variables that are used as input for this test case. These values
                // are those as they have been applied during the execution of the test case. All variables are
                // coded with 16 bits. More details can be found in the “SSD Server Commands” spreadsheet.
                int number_of_variables = GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);

                int bit_parameter_count = Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters.Count();
                // Caps the count both by the packet bytes after offset 10 and by the free
                // parameter slots. Example: a 30-byte packet allows (30 - 10) / 2 = 10 variables.
                // With 9 slots it allows only 7. The last read then stays inside the packet.
                int max_variables = Math.Min((incoming_packet.Length - 10) / 2, bit_parameter_count - 2);
                if (number_of_variables > max_variables)
                {
                    number_of_variables = max_variables;
                }

                // Index 0 reads offset 8, the count word itself, so parameter 1 gets the count.
                // Variable k lands in parameter k+1. The loop is inclusive and stops at
                // number_of_variables + 1, which is at most bit_parameter_count - 1.
                for (int i = 0; i <= number_of_variables; i ++)
                {
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[i + 1].parameter =
                        GlobalFunctions.Convert_ushort_to_short(
                            GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet,
                                8 + i * 2));
                }

                long failures = Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[1].parameter;
                long numOfParams = Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[2].parameter;
                // Parameters 3 and 4 hold the high and low 16-bit halves of the error word. The
                // mask undoes the sign extension from Convert_ushort_to_short: -1 becomes 0xFFFF.
                // Example: 0x0001 and 0x8000 give 0x18000.
                long test_status = (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[3].parameter & 0x000000ffff) << 16 |  
                    (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[4].parameter & 0x000000ffff);
                // Warnings are built the same way from parameters 5 (high) and 6 (low).
                long warning_status = (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[5].parameter & 0x000000ffff) << 16 |
                                  (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[6].parameter & 0x000000ffff);

                // sending test results to Manager
                List<string> names = new List<string>();
                List<string> values = new List<string>();

                names.Add("Number of output parameters");
                names.Add("Number of input parameters");
                names.Add("Test Errors");
                names.Add("Test Warnings");

                values.Add(failures.ToString());
                values.Add(numOfParams.ToString());
                values.Add(String.Format("0X{0:X}", test_status)); ;
                values.Add(String.Format("0X{0:X}", warning_status));

                foreach (GlobalVariables.BitTestInputParam entry in GlobalVariables.Bit_input_params_table)
                {
                    // Every table entry matching this test and robot type adds its names.
                    // Duplicate entries would add the same pairs twice.
                    if (entry.test_id == Bit_test_id && entry.robot_type == (int)Manager.Robot_info.Robot_type)
                    {
                        // A zero or negative input count yields no entries. The j + 7 bound keeps
                        // the read inside the parameter list.
                        for (int j = 0; j < numOfParams && j + 7 < bit_parameter_count; j++)
                        {
                            // Input names are taken from entry 1 onward, so input value j pairs
                            // with name j + 1.
                            names.Add(entry.input_params[j + 1].param_name);
                            values.Add(Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[j + 7].parameter.ToString());
                        }
                    }
                }

                foreach (GlobalVariables.BitTestOutputParam entry in GlobalVariables.Bit_output_params_table)
                {
                    if (entry.test_id == Bit_test_id && entry.robot_type == (int)Manager.Robot_info.Robot_type)
                    {
                        // Output values follow the 7 leading parameters and the input values. The
                        // bound stops at the end of the parameter list.
                        for (int j = 0; j < entry.output_param_names.Count && j + numOfParams + 7 < bit_parameter_count; j++)
                        {
                            // numOfParams comes from a signed 16-bit value and may be negative.
                            // Such indices are skipped rather than read.
                            if (j + numOfParams + 7 < 0)
                            {
                                continue;
                            }
                            // Bit output parameters start after input parameters and error parameters,  
                            // Therefore we add that to our index j
                            names.Add(entry.output_param_names[j]);
                            values.Add(Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[j + numOfParams + 7].parameter.ToString());
                        }
                    }
                }


                Manager.Test_result_handler(Bit_test_id, names, values, test_status, warning_status, true);
            }
            else
            {
                // send result to Manager (old SMT/FCI/HMI/HCI)
                Manager.Test_result_handler(Bit_test_id, null, null, Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[0].parameter,
                                            0, false);
            }
        }
        #endregion Test_ID_203_Bit_ID_00

        public override void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            // The base call must run first, because it fills Response_info[9] with the strings
            // read here.
            base.Analyze_incoming_eeprom_string_get_message(incoming_packet);
            Manager.Robot_info.Robot_serial_number = Response_info[9].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number = Response_info[9].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name = Response_info[9].api_parameters[0].parameter_string;
        }
        #endregion API_messages
    }
}
