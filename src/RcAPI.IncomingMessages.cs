/*
 * Decodes incoming BIT and EEPROM-string reply packets for the RC robot API and passes the results
 * to Manager. The BIT path stores 16-bit words from the packet in the "Bit" response parameters.
 * On configuration 4 and above, it then builds matching label and value lists from those
 * parameters and from the input and output tables for the current test id and robot type, and
 * hands them to Manager.Test_result_handler. The instance override forwards to the static method
 * with this object's Response_info, so the decoding works against any response list passed in.
 */
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public partial class RcAPI : RobotAPI
    {
        // all things BIT
        public override void Analyze_incoming_bit_message(byte[] incoming_packet) => Analyze_incoming_rc_bit_message(Response_info, incoming_packet);

        /// <summary>
        /// The BIT reply of the RC message set, which RX robots send as well.
        /// </summary>
        public static void Analyze_incoming_rc_bit_message(List<GlobalVariables.ResponseInfoType> Response_info, byte[] incoming_packet)
        {
            // Parameter 0 gets the unsigned word at byte offset 6 for every configuration, and the
            // lower-configuration branch reports it as the error value.
            Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[0].parameter =
                GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 6);

            if (Manager.Robot_info.Robot_configuration >= 4)
            {
                // extract all parameters
                int number_of_output_params =
                    GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8);
                int bit_api_parameters_count =
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters.Length;

                // Copies signed words from offset 8 onward into parameters 1 onward, so parameter
                // 1 holds the count word itself; iteration 2, for example, reads offset 12 into
                // parameter 3. The loop runs up to the count inclusive. It stops early if the next
                // two bytes would run past the packet or the parameter array is full.
                for (int loop_counter = 0;
                     loop_counter <= number_of_output_params &&
                     8 + loop_counter * 2 + 2 <= incoming_packet.Length &&
                     loop_counter + 1 < bit_api_parameters_count;
                     loop_counter++)
                {
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[loop_counter + 1].parameter =
                        GlobalFunctions.Convert_ushort_to_short(
                            GlobalFunctions.Convert_byte_array_to_ushort_value(incoming_packet, 8 + loop_counter * 2));
                }

                long number_of_output_params_local =
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[1].parameter;
                long number_of_input_params_local =
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[2].parameter;
                // Parameters 3 and 4 are each masked to 16 bits, which drops the sign from the
                // signed conversion. Then 3 is shifted left by the named constant and OR-ed with
                // 4. The warnings value below repeats this with parameters 5 and 6.
                long errors_local = (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[3]
                                         .parameter & 0xffff) << API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM |
                                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[4]
                                        .parameter & 0xffff;
                long warnings_local = (Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[5]
                                           .parameter & 0xffff) << API_MSG_TYPE_RC_TELEMETRY_DRIVE_RIGHT_PWM |
                                      Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[6]
                                          .parameter & 0xffff;

                // get the BIT test info
                List<string> parameters = new List<string>
                    ();
                List<string> items = new List<string>
                    ();

                // Each label added to parameters pairs with the value at the same index in items.
                parameters.Add("Number of output parameters");
                parameters.Add("Number of input parameters");
                parameters.Add("Test Errors");
                parameters.Add("Test Warnings");

                items.Add(number_of_output_params_local.ToString());
                items.Add(number_of_input_params_local.ToString());
                items.Add($"0X{errors_local:X}");
                items.Add($"0X{warnings_local:X}");

                // optional input parameters
                foreach (GlobalVariables.BitTestInputParam param in GlobalVariables.Bit_input_params_table)
                {
                    if ((param.test_id == Bit_test_id) &&
                        (param.robot_type == (int)Manager.Robot_info.Robot_type))
                    {
                        // Input values start at parameter 7, while their names start at table
                        // entry 1, so entry k+1 labels parameter k+7. The count from the packet,
                        // the table length and the parameter array all cap the loop.
                        for (int loop_counter = 0;
                             loop_counter < number_of_input_params_local &&
                             loop_counter + 1 < param.input_params.Count() &&
                             loop_counter + 7 < bit_api_parameters_count;
                             loop_counter++)
                        {
                            parameters.Add(param.input_params[loop_counter + 1].param_name);
                            items.Add(Response_info[Manager.Get_robot_api_message_id("Bit")]
                                .api_parameters[loop_counter + 7].parameter.ToString());
                        }
                    }
                }

                foreach (GlobalVariables.BitTestOutputParam param in GlobalVariables.Bit_output_params_table)
                {
                    if ((param.test_id == Bit_test_id) &&
                        (param.robot_type == (int)Manager.Robot_info.Robot_type))
                    {
                        // Output values follow the input values, so with 3 input parameters the
                        // first output is parameter 10.
                        for (int loop_counter = 0;
                             loop_counter < param.output_param_names.Count &&
                             loop_counter + number_of_input_params_local + 7 < bit_api_parameters_count;
                             loop_counter++)
                        {
                            parameters.Add(param.output_param_names[loop_counter]);
                            items.Add(Response_info[Manager.Get_robot_api_message_id("Bit")]
                                .api_parameters[loop_counter + number_of_input_params_local + 7].parameter
                                .ToString());
                        }
                    }
                }

                // add the BIT results - update Test/Operational results and fire event
                Manager.Test_result_handler(Bit_test_id, parameters, items, errors_local, warnings_local, true);
            }
            else
            {
                // Warnings are passed as zero, and the last flag is false here but true in the
                // detailed branch.
                Manager.Test_result_handler(Bit_test_id, null, null,
                    Response_info[Manager.Get_robot_api_message_id("Bit")].api_parameters[0].parameter, 0L, false);
            }
        }

        /// <summary>
        /// After the base handling, copies three strings from the fixed Response_info entry 9:
        /// parameter 0 becomes the mainboard version name, 1 the robot serial and 2 the mainboard
        /// serial.
        /// </summary>
        public override void Analyze_incoming_eeprom_string_get_message(byte[] incoming_packet)
        {
            // call base class method
            base.Analyze_incoming_eeprom_string_get_message(incoming_packet);

            // update the values in Manager
            Manager.Robot_info.Robot_serial_number =
                Response_info[9].api_parameters[1].parameter_string;
            Manager.Robot_info.Mainboard_serial_number =
                Response_info[9].api_parameters[2].parameter_string;
            Manager.Robot_info.Mainboard_version_name =
                Response_info[9].api_parameters[0].parameter_string;
        }
    }
}
