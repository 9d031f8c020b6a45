/*
 * Runs table-driven diagnostic tests on a robot as a loop over test commands. Start_test picks the
 * test for the robot type and its lowest-numbered command. Each pass then performs the command,
 * samples its results, grades them, adds rows to the published test tree and picks the next
 * command from the pass or fail branch. All progress lives in static fields, chiefly Current_test,
 * so the fields describe one run at a time; a sub-test swaps Current_test for its own loop and
 * restores it after. User dialogs and BIT reports arrive through User_response_ready and the bit
 * result handlers, which clear the Manager wait flags that the polling waits spin on.
 */
using Server.API;
using Server.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static Server.GlobalVariables;

namespace Server
{
	public static class Testing
	{
		/// <summary>
		/// Gives the shared state empty starting values, so handlers called before any Start_test
		/// find non-null lists and dictionaries.
		/// </summary>
		static Testing()
		{
			Bit_errors_messages = new List<string>();
			Bit_warnings_messages = new List<string>();
			Test_canceled = false;
			System_failure = "";
			Current_bit_test_id = 0;
			Current_test = new TestType();
			Bit_test_pass = false;
			Configuration_parameters = new Dictionary<string, object>();
		}
		private static RobotAPI Robot_api;
		/// <summary>
		/// Keeps the API only when the device type is Robot; other types leave Robot_api as it was,
		/// although the Api, Miscellaneous and BIT commands below all call Robot_api.
		/// </summary>
		public static void Set_Device_under_test(DeviceTypeAPI tested_robot, DeviceType deviceType)
		{
			switch (deviceType)
			{
				case (DeviceType.Robot):
					Robot_api = (RobotAPI)tested_robot;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// A Pass_next_command equal to this marks the last command on the pass branch. The fail
		/// branch compares against the string "-1" instead, because Fail_next_command may also hold
		/// an error-to-command mapping.
		/// </summary>
		public const int TEST_END_SIGN = -1;
		/// <summary>
		/// The test whose commands the loop is running; it is replaced by the sub-test while one
		/// runs and restored afterwards.
		/// </summary>
		private static TestType Current_test;
		/// <summary>
		/// The top-level test of the run, kept so that tree rows from sub-tests still use its
		/// Show_in_tests flag.
		/// </summary>
		private static TestType First_diagnostic_test;
		/// <summary>
		/// Id of the BIT test last started or reported; it selects which rows of
		/// Bit_error_messages_table apply.
		/// </summary>
		private static int Current_bit_test_id;
		/// <summary>
		/// Button from the last dialog, written by User_response_ready and read as the result of
		/// message and question commands.
		/// </summary>
		private static DialogsUserButton User_selected_button;
		/// <summary>
		/// Set by User_response_ready and cleared by Start_test and at the end of a canceled run;
		/// every wait loop polls it.
		/// </summary>
		public static bool Test_canceled;
		public static bool Bit_test_pass;
		public static string System_failure;
		/// <summary>
		/// Values saved by Save_configuration_parameter commands, keyed by parameter name and
		/// emptied at each Start_test.
		/// </summary>
		private static Dictionary<string, object> Configuration_parameters;
		public static async Task<TestState> Start_test(int test_id)
		{
			// The running test is flipped to Canceled for 150 ms, so a loop from an earlier run
			// that checks its condition in that window stops.
			Current_test.Test_state = TestState.Canceled;
			await Task.Delay(150);
			Current_test.Test_state = TestState.InProgress;
			Test_canceled = false;
			System_failure = string.Empty;
			Configuration_parameters = new Dictionary<string, object>();
			// The table must hold a test for this robot type and id with at least one command;
			// otherwise Find yields null or Min throws.
			Current_test = GlobalVariables.Tests_type_table.Find(Test => Test.Robot_type == (int)Manager.Robot_info.Robot_type && Test.Test_id == test_id);
			// The first command run is the one with the lowest Command_id, wherever it sits in the
			// list: ids 30, 10 and 20 start at 10.
			var command_index = Current_test.Test_commands.FindIndex(command => command.Command_id == Current_test.Test_commands.Min(id => id.Command_id));
			Current_test.Current_command = Current_test.Test_commands[command_index];
			Current_test.Test_state = TestState.InProgress;
			First_diagnostic_test = Current_test;
			// Task.Run moves the loop off the caller's thread; the returned state is the one the
			// loop ended in.
			return await Task.Run(() => Start_test());
		}
		/// <summary>
		/// Each pass runs one command from start to end. The loop ends once Finish_diagnostic_test
		/// or a cancel moves Test_state off InProgress. The same method also runs sub-tests after
		/// Test_command_performe has swapped Current_test.
		/// </summary>
		private static async Task<TestState> Start_test()
		{
			try
			{
				while (Current_test.Test_state == TestState.InProgress)
				{
					Manager.Robot_enable_keep_alive(true);

					await Test_command_performe(Current_test.Current_command);

					await Get_command_results(Current_test.Current_command);

					Analize_command_results(Current_test.Current_command);

					Update_test_tree(Current_test.Current_command);

					await handle_diagnostic_find_next_command(Current_test.Current_command);
					// Current_command has already moved on here, so the pause uses the next
					// command's Delay. It uses the same command's Delay only when the test has
					// ended.
					await Task.Delay(Current_test.Current_command.Delay);
				}
				return Current_test.Test_state;
			}
			catch (Exception e)
			{
				// Any exception ends the run with Unknown after the Manager reports it.
				Manager.Catch_exception(e);
				return TestState.Unknown;
			}
		}
		/// <summary>
		/// With show_user_message true, the command's dialog comes first and is waited on when it
		/// has buttons. Resampling passes false so that the dialog is not repeated.
		/// </summary>
		private static async Task Test_command_performe(TestCommandType command, bool show_user_message = true)
		{
			if (show_user_message)
				await Send_test_message_event(command.User_message, command.Image_path, command.Ok_button_text, command.Cancel_button_text);
			switch (command.Command_function)
			{
				case CommandFunctions.Sub_test:
					// The internal command runs before the swap, so it is looked up among the
					// parent test's commands.
					await Check_for_internal_command(command);
					// Current_test is swapped to the sub-test and its loop is awaited here on the
					// same task. The sub-test's end state becomes the command's result, and the
					// parent is restored afterwards.
					var original_test = Current_test;
					Current_test = GlobalVariables.Tests_type_table.Find(Test => Test.Robot_type == (int)Manager.Robot_info.Robot_type && Test.Test_id == command.Internal_test_id);
					var command_index = Current_test.Test_commands.FindIndex(new_command => new_command.Command_id == Current_test.Test_commands.Min(id => id.Command_id));
					Current_test.Current_command = Current_test.Test_commands[command_index];
					Current_test.Test_state = TestState.InProgress;
					command.Internal_test_result = await Start_test();
					Current_test = original_test;
					break;
				case CommandFunctions.User_message:
				case CommandFunctions.User_question:
					await Check_for_internal_command(command);
					break;
				case CommandFunctions.Api:
					Dictionary<int, string> parameter_to_change;
					List<byte> parameters;
					// Branches on the name mapped from the message id; any name other than Bit,
					// Telemetry and Miscellaneous is sent as a plain packet.
					switch (Manager.Get_robot_api_message_id(command.Api_message_id))
					{
						case "Bit":
							parameter_to_change = null;
							// range1 and range2 are read as parallel lists: each range1 entry is a
							// parameter index, and the range2 entry at the same position is its
							// value. An index repeated anywhere makes Dictionary.Add throw. With
							// no ranges, null is passed on.
							var change_params = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters_to_change);
							if (change_params.Count > 0)
							{
								parameter_to_change = new Dictionary<int, string>();
								foreach (var range in change_params)
								{
									for (int i = 0; i < range.range1.Count; i++)
									{
										parameter_to_change.Add(range.range1[i], range.range2[i].ToString());
									}
								}
							}
							// Cleared before starting, so a pass set by an earlier BIT run is not
							// read as this one's. Current_bit_test_id selects the error messages
							// the handlers will use.
							Bit_test_pass = false;
							Current_bit_test_id = command.Api_test_id;
							// Started without waiting: the result comes later through the bit
							// result handlers, and Get_command_results waits for it when
							// Wait_for_result is set. Here the internal command runs after the
							// start, unlike the other cases.
							Start_bit_test(command.Api_test_type, command.Api_test_id, parameter_to_change);
							await Check_for_internal_command(command);
							break;
						case ("Telemetry"):
							await Check_for_internal_command(command);
							Manager.Get_robot_telemetry();

							break;

						case "Miscellaneous":
							parameters = null;
							// Only the range2 values are used, cast to byte, which keeps the low 8
							// bits, so 300 becomes 44; range1 only sets how many values are taken.
							var change_params2 = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters_to_change);
							if (change_params2.Count > 0)
							{
								parameters = new List<byte>();
								foreach (var range in change_params2)
								{
									for (int i = 0; i < range.range1.Count; i++)
									{
										parameters.Add((byte)range.range2[i]);
									}
								}
							}
							await Check_for_internal_command(command);
							Robot_api.Robot_send_miscellaneous(command.Api_test_id, parameters, false, 500);
							break;

						default://Servo commands
							List<byte> command_parameters = null;
							// Built the same way as the Miscellaneous bytes, then packed into a
							// packet for this message id and sent.
							var change_params3 = GlobalFunctions.Convert_db_complex_string_to_list(command.Parameters_to_change);
							if (change_params3.Count > 0)
							{
								command_parameters = new List<byte>();
								foreach (var range in change_params3)
								{
									for (int i = 0; i < range.range1.Count; i++)
									{
										command_parameters.Add((byte)range.range2[i]);
									}
								}
							}
							await Check_for_internal_command(command);
							var packet = Robot_api.Robot_prepare_packet_to_send(command.Api_message_id, parameters: command_parameters);
							Robot_api.Robot_packet_send(packet);
							break;
					}
					break;
				case CommandFunctions.Save_configuration_parameter:
					// Reads the EEPROM value now; Get_command_results later reads it back from
					// Configuration_parameters under the same name.
					var param_value = Get_configuration_param_value(command);
					// Saving the same parameter name again in one run (e.g. a command re-run
					// while sampling) replaces the value kept before.
					Configuration_parameters[command.Parameters_to_change] = param_value;
					break;
			}
			// A cancel during the dialog or the action marks the test and its current command
			// Canceled. That ends the loop and makes Analize_command_results and Update_test_tree
			// skip their work.
			if (Test_canceled)
			{
				Current_test.Test_state = TestState.Canceled;
				Current_test.Current_command.Command_state = TestState.Canceled;
			}
		}
		/// <summary>
		/// Turns the parameter name into its position in the EepromParameterId enum and reads the
		/// EEPROM value at that index, so the name must match an enum member.
		/// </summary>
		private static long Get_configuration_param_value(TestCommandType command)
		{
			return Manager.Get_robot_eeprom_parameter_value_by_index((short)Manager.Get_index_of_enum_value(nameof(RsAPI.EepromParameterId), command.Parameters_to_change));
		}
		/// <summary>
		/// Fills each Test_Results entry in turn. While a numeric value falls outside its required
		/// range or expected set, the command is repeated silently until Sampling_timeout ms have
		/// passed since that result's stopwatch restart, or until the test is canceled.
		/// </summary>
		private static async Task Get_command_results(TestCommandType command)
		{
			int result_int = 0;
			var required_value_stopwatch = new Stopwatch();
			// Declared once per call, so every Added_value result of this command measures from
			// the first telemetry value read: reads of 120 and then 135 give 0 and then 15.
			long? first_measured_value = null;
			for (int i = 0; i < command.Test_Results.Count(); i++)
			{
				required_value_stopwatch.Restart();
				bool continue_sampling_condition = false;
				do
				{
					// A retry logs the out-of-range value as an interim tree row before running
					// the command again without its dialog.
					if (continue_sampling_condition)
					{
						continue_sampling_condition = false;
						Update_test_tree(command, true, i);
						await Test_command_performe(command, false);
					}
					switch (command.Command_function)
					{
						case CommandFunctions.Sub_test:
							command.Test_Results[i].Result_values = command.Internal_test_result;
							break;
						case (CommandFunctions.User_message):
						case (CommandFunctions.User_question):
							command.Test_Results[i].Result_values = User_selected_button;
							break;
						case (CommandFunctions.Api):
							switch (Manager.Get_robot_api_message_id(command.Api_message_id))
							{
								case "Bit":
									if (command.Wait_for_result)
										await Waiting_for_bit_result(command.Test_Results[i].Sampling_timeout);
									// Waits until a handler clears Wait_for_bit_result or
									// Sampling_timeout passes; the result is the count of error
									// messages gathered.
									command.Test_Results[i].Result_values = Bit_errors_messages.Count();
									break;
								case "Telemetry":
									if (command.Test_Results[i].Analize_function == ResultAnalizeFunction.Added_value)
									{
										if (first_measured_value == null)
											first_measured_value = Manager.Get_robot_telemetry_by_index(command.Test_Results[i].Result_index);
										command.Test_Results[i].Result_values = Manager.Get_robot_telemetry_by_index(command.Test_Results[i].Result_index) - first_measured_value;
									}
									else
										command.Test_Results[i].Result_values = Manager.Get_robot_telemetry_by_index(command.Test_Results[i].Result_index);
									break;
								default:
									break;
							}
							break;
						case (CommandFunctions.Save_configuration_parameter):
							command.Test_Results[i].Result_values = Configuration_parameters.FirstOrDefault(param => param.Key == command.Parameters_to_change).Value;
							break;
					}
					await Task.Delay(command.Test_Results[i].Sampling_delay);
					// A value that is not an integer string ends sampling at once. A TestState or
					// button result prints its enum name, so sub-test and dialog commands are
					// never retried.
					if (!int.TryParse(command.Test_Results[i].Result_values.ToString(), out result_int))
						break;
					// A null Required_value_min or max makes that comparison false, so it sets no
					// bound, and an empty Expected_values accepts any value in range. With min 10,
					// max 20 and expected {15}, a value of 15 stops sampling and 12 retries.
					if (!(result_int < command.Test_Results[i].Required_value_min) && !(result_int > command.Test_Results[i].Required_value_max) && (command.Test_Results[i].Expected_values.Count() <= 0 || command.Test_Results[i].Expected_values.Contains(result_int)))
						break;
					// Past the timeout the flag stays false, and the last sampled value is kept
					// for grading.
					if (required_value_stopwatch.ElapsedMilliseconds < command.Test_Results[i].Sampling_timeout)
						continue_sampling_condition = true;
				} while (continue_sampling_condition && !Test_canceled);
			}
		}

		/// <summary>
		/// Grades the command and sets Command_state. Results are checked in order, and the first
		/// Fail stops further checks. An empty result list, or an Api command other than Bit and
		/// Telemetry, leaves the grade at Pass. Sub_test, dialog and Bit grades do not depend on
		/// the result entry, so each entry repeats the same check.
		/// </summary>
		private static void Analize_command_results(TestCommandType command)
		{
			if (Current_test.Test_state == TestState.Canceled)
				return;
			var status = TestState.Pass;
			foreach (var result in command.Test_Results)
			{
				if (status == TestState.Fail)
				{
					break;
				}
				switch (command.Command_function)
				{
					case CommandFunctions.Sub_test:
						if (command.Internal_test_result == TestState.Finish_Success)
						{
							status = TestState.Pass;
						}
						else//	... == TestState.Finish_Fail, Canceled, ...
						{
							status = TestState.Fail;
						}
						break;
					case CommandFunctions.User_message:
					case (CommandFunctions.User_question):
						if (User_selected_button == command.Ok_button_text)
						{
							status = TestState.Pass;
						}
						else//	ok_no, Cancel
						{
							status = TestState.Fail;
						}
						break;
					case (CommandFunctions.Api):
						switch (Manager.Get_robot_api_message_id(command.Api_message_id))
						{
							case ("Bit"):
								if (Bit_test_pass)
								{
									status = TestState.Pass;
									// The Bit result is replaced by a message list, which
									// Update_test_tree then joins into one line per message.
									result.Result_values = new List<string> { "Test Pass" };
								}
								else
								{
									status = TestState.Fail;
									result.Result_values = Bit_errors_messages;
								}
								break;
							case "Telemetry":
								// Telemetry grading uses Min_expected_value and Max_expected_value
								// rather than the Required bounds used while sampling; any result
								// function other than these two passes.
								if (((result.Result_function == TestResultFunctions.Between_Thresholds) && ((result.Result_values < result.Min_expected_value) || (result.Result_values > result.Max_expected_value)))
									|| ((result.Result_function == TestResultFunctions.Equal_to_value) && (!result.Expected_values.Contains((int)result.Result_values))))
									status = TestState.Fail;
								else
									status = TestState.Pass;
								break;
						}
						break;
					case CommandFunctions.Save_configuration_parameter:
						// A value of -1 read from EEPROM counts as a failure.
						if (result.Result_values == -1)
							status = TestState.Fail;
						else
							status = TestState.Pass;
						break;
				}
			}
			// A pass whose next command is TEST_END_SIGN ends the test as a success, and a fail
			// whose next command is "-1" ends it as a failure. Otherwise the state only chooses
			// the branch.
			if (status == TestState.Pass)
			{
				if (command.Pass_next_command == TEST_END_SIGN)
					command.Command_state = TestState.Finish_Success;
				else
					command.Command_state = TestState.Pass;
			}
			else if (status == TestState.Fail)
			{
				if (command.Fail_next_command == "-1")
					command.Command_state = TestState.Finish_Fail;
				else
					command.Command_state = TestState.Fail;
			}
		}
		private static async Task handle_diagnostic_find_next_command(TestCommandType command)
		{
			// A cancel overrides the grade, so the switch below ends the test instead of moving
			// on.
			if (Test_canceled)
				command.Command_state = TestState.Canceled;
			switch (command.Command_state)
			{
				case TestState.Pass:
					// The dialog always gets an Ok button, and a second Ok only when both a
					// message and an image are set. It is shown only when there is a message or an
					// image, and then it is waited on.
					var button_to_show_in_next_message = ((command.Pass_user_message != string.Empty) && (command.Pass_Image_Path != string.Empty)) ? DialogsUserButton.Ok : DialogsUserButton.None;
					await Send_test_message_event(command.Pass_user_message, command.Pass_Image_Path, DialogsUserButton.Ok, button_to_show_in_next_message);
					Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == command.Pass_next_command);
					break;
				case TestState.Fail:
					int next_command_id;
					//Find specific fail step
					var button_to_show_in_next_message1 = ((command.Fail_user_message != string.Empty) && (command.Fail_Image_Path != string.Empty)) ? DialogsUserButton.Ok : DialogsUserButton.None;
					// A plain number is a direct jump. Anything else is read as a mapping from BIT
					// error bits in range1 to command ids in range2 at the same position.
					if (int.TryParse(command.Fail_next_command, out next_command_id))
					{
						await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path, DialogsUserButton.Ok, button_to_show_in_next_message1);
						Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == next_command_id);
					}
					else
					{

						var db_complex_string = new List<DBComplexStringParse>();
						db_complex_string = GlobalFunctions.Convert_db_complex_string_to_list(command.Fail_next_command);
						bool test_end = true;
						// Ranges and their error ids are checked in order, and the first id found
						// among the bits of the last BIT failure picks the next command. With
						// range1 {3, 5}, range2 {10, 12} and bit 5 set, command 12 runs next.
						foreach (var range in db_complex_string)
						{
							foreach (var errorId in range.range1)
							{
								if (Bit_test_errors_bit.Contains(errorId))
								{
									next_command_id = range.range2[range.range1.FindIndex(a => a == errorId)];
									Current_test.Current_command = Current_test.Test_commands.Find(next_command => next_command.Command_id == next_command_id);
									test_end = false;
									break;
								}
							}
							if (!test_end)
								break;
						}
						// No match ends the test as Finish_Fail and leaves Current_command on this
						// command, whose fail message is shown at the end.
						if (test_end)
							Finish_diagnostic_test(TestState.Finish_Fail);
						else
							await Send_test_message_event(command.Fail_user_message, command.Fail_Image_Path, button_to_show_in_next_message1, DialogsUserButton.Cancel);
					}
					break;
				case TestState.Finish_Success:
				case TestState.Finish_Fail:
				case TestState.Canceled:
					Finish_diagnostic_test(command.Command_state);
					break;
			}
		}
		/// <summary>
		/// Sets Test_state before its first await, so the loop, which does not await this async
		/// void method, sees the end at its next check. The end dialog comes from the current
		/// command's pass or fail fields.
		/// </summary>
		private static async void Finish_diagnostic_test(TestState test_state)
		{
			Current_test.Test_state = test_state;
			var test_tree = "Test Diagram:" + Environment.NewLine;
			var end_message = string.Empty;
			var end_image_path = string.Empty;
			switch (test_state)
			{
				case TestState.Finish_Fail:
					end_message = Current_test.Current_command.Fail_user_message;
					end_image_path = Current_test.Current_command.Fail_Image_Path;
					break;
				case TestState.Finish_Success:
					end_message = Current_test.Current_command.Pass_user_message;
					end_image_path = Current_test.Current_command.Pass_Image_Path;
					break;
				case TestState.Canceled:
					// A cancel publishes an empty dialog, and then an empty end message that is
					// still published because Test_canceled is true. Its wait returns within one
					// 500 ms poll for the same reason, and only then is the flag cleared for the
					// next run.
					Manager.Publish(new TestResultEvent(Current_test, string.Empty, string.Empty, DialogsUserButton.Ok, DialogsUserButton.Cancel));
					break;
			}
			await Send_test_message_event(end_message, end_image_path, DialogsUserButton.Ok, DialogsUserButton.None, test_tree);
			if (test_state == TestState.Canceled)
				Test_canceled = false;
		}

		/// <summary>
		/// An Internal_command_id of 0 means none. Otherwise the command with that id in the
		/// current test runs with its dialog after its own Delay, and it may name an internal
		/// command of its own, which runs the same way.
		/// </summary>
		private static async Task Check_for_internal_command(TestCommandType command)
		{
			if (command.Internal_command_id != 0)
			{
				var command1 = Current_test.Test_commands.Find(internal_command => internal_command.Command_id == command.Internal_command_id);
				await Task.Delay(command1.Delay);
				await Test_command_performe(command1);
			}
		}

		/// <summary>
		/// With is_update, adds one interim row for the result at index during resampling;
		/// otherwise it adds a row for each result that has a value. Each row is stored in
		/// Current_test.Test_tree and published.
		/// </summary>
		private static void Update_test_tree(TestCommandType command, bool is_update = false, int index = 0)
		{
			if (Current_test.Test_state == TestState.Canceled)
				return;
			var results = command.Test_Results;
			// Looks up the name by Test_id alone, so the first table entry with that id supplies
			// it, whatever its robot type.
			var test_name = GlobalVariables.Tests_type_table.Find(test => test.Test_id == command.Test_id).Test_name;
			TestTreeType row;
			string min_expected_value; string max_expected_value;
			// Show_in_tests comes from the top-level test, and Show_in_calibrations from the test
			// now running, which may be a sub-test.
			bool first_diagnostic_test_show_in_tests = First_diagnostic_test.Show_in_tests;
			bool current_test_show_in_calibrations = Current_test.Show_in_calibrations;
			if (is_update)
			{
				// The shown bounds are the Required ones when they are set, otherwise the expected
				// ones used by Analize_command_results.
				min_expected_value = results[index].Required_value_min != null ? results[index].Required_value_min.ToString() : results[index].Min_expected_value.ToString();
				max_expected_value = results[index].Required_value_max != null ? results[index].Required_value_max.ToString() : results[index].Max_expected_value.ToString();
				row = new TestTreeType(test_name, command.Command_name, results[index].Result_name, results[index].Result_values.ToString(), min_expected_value, max_expected_value);
				Current_test.Test_tree.Add(row);
				Manager.Publish(new UpdateTestTreeEvent(row, true, first_diagnostic_test_show_in_tests, current_test_show_in_calibrations));
			}
			else
			{
				foreach (var result in results)
				{
					// A generic value, such as the message list from BIT grading, is joined into
					// one string with a newline after each item and written back into the result.
					if (result.Result_values.GetType().IsGenericType)
					{
						var results_list = string.Empty;
						foreach (var results_value in result.Result_values)
							results_list += results_value.ToString() + Environment.NewLine;
						result.Result_values = results_list;
					}
					if (result.Result_values != null)
					{
						min_expected_value = result.Required_value_min != null ? result.Required_value_min.ToString() : result.Min_expected_value.ToString();
						max_expected_value = result.Required_value_max != null ? result.Required_value_max.ToString() : result.Max_expected_value.ToString();
						row = new TestTreeType(test_name, command.Command_name, result.Result_name, result.Result_values.ToString(), min_expected_value, max_expected_value);
						Current_test.Test_tree.Add(row);
						Manager.Publish(new UpdateTestTreeEvent(row, false, first_diagnostic_test_show_in_tests, current_test_show_in_calibrations));
					}
				}
			}
		}

		/// <summary>
		/// Replaces the two-character sequence \n in the text with a real line break, so message
		/// must not be null. Nothing is published when there is neither text nor image, unless the
		/// test is canceled. The call waits for the user only when a button is shown.
		/// </summary>
		public static async Task Send_test_message_event(string message, string image_path = null, DialogsUserButton ok_button_text = DialogsUserButton.Ok, DialogsUserButton cancel_button_text = DialogsUserButton.Cancel, string test_tree_string = null, List<TestTreeType> test_tree = null)
		{
			message = message.Replace("\\n", Environment.NewLine);
			if ((!string.IsNullOrEmpty(message)) || (!string.IsNullOrEmpty(image_path)) || Test_canceled)
			{
				Manager.Publish(new TestResultEvent(Current_test, message, image_path, ok_button_text, cancel_button_text));
				if (ok_button_text != DialogsUserButton.None || cancel_button_text != DialogsUserButton.None)
					await Waiting_for_user_resonse();
			}
		}

		/// <summary>
		/// Polls every 500 ms until User_response_ready or a cancel clears Wait_for_user_response;
		/// an exception ends the wait without a report.
		/// </summary>
		public static async Task Waiting_for_user_resonse()
		{
			try
			{
				Manager.Wait_for_user_response = true;
				while (Manager.Wait_for_user_response)
				{
					await Task.Delay(500);
					if (Test_canceled)
					{
						Manager.Wait_for_user_response = false;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Polls every 50 ms until Diagnostic_bit_result_handler or a cancel clears
		/// Wait_for_bit_result, and a null time_out never expires. The timeout is checked before
		/// each delay, so with 1000 ms the wait gives up after about 1000 to 1050 ms.
		/// </summary>
		public static async Task Waiting_for_bit_result(int? time_out = null)
		{
			try
			{
				Manager.Wait_for_bit_result = true;
				System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
				stopwatch.Restart();
				while (Manager.Wait_for_bit_result)
				{
					if (((time_out != null) && (stopwatch.ElapsedMilliseconds > time_out)))
						break;
					await Task.Delay(50);
					if (Test_canceled)
					{
						Manager.Wait_for_bit_result = false;
					}
				}
				// Cleared on every exit, so a timeout does not leave the flag set for the next
				// wait.
				Manager.Wait_for_bit_result = false;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Stores the button before clearing the wait flag, so the waiting command reads this
		/// choice. Cancel stops the test only when the current command allows it; otherwise it is
		/// graded as an answer that is not Ok.
		/// </summary>
		public static void User_response_ready(DialogsUserButton user_selected_button)
		{
			User_selected_button = user_selected_button;
			if (user_selected_button == DialogsUserButton.Cancel && Current_test.Current_command.Is_cancel_button_stop_test)
			{
				Test_canceled = true;
			}
			Manager.Wait_for_user_response = false;
		}
		/// <summary>
		/// Builds and publishes a BitTestResultsEvent from a BIT report. A nonzero bit_errors fills
		/// Bit_test_errors_bit with the bit numbers known for this test and robot type, and fills
		/// the event with their messages, or with "Unknown error" when none are known.
		/// Bit_test_pass is set only when bit_errors is zero, and this handler does not clear
		/// Wait_for_bit_result.
		/// </summary>
		public static void Bit_result_handler(int bit_test_id, List<string> output_names, List<string> output_values, long bit_errors, long bit_warnings)
		{
			Current_bit_test_id = bit_test_id;
			var bit_results_event = new BitTestResultsEvent(null, null, true);
			// Each report starts from fresh lists, so error bits from an earlier report do not
			// steer fail routing.
			GlobalVariables.Bit_errors_messages = new List<string>();
			GlobalVariables.Bit_warnings_messages = new List<string>();
			GlobalVariables.Bit_test_errors_bit = new List<int>();
			bit_results_event.Output_names = output_names;
			bit_results_event.Output_values = output_values;
			if (bit_errors != 0)
			{
				bit_results_event.Test_pass = false;
				GlobalVariables.Bit_test_errors_bit = Get_bit_error_ids(Current_bit_test_id, Manager.Robot_info.Robot_type, bit_errors);
				bit_results_event.Errors_messages = Manager.Get_bit_error_messages(Current_bit_test_id, Manager.Robot_info.Robot_type, bit_errors);
				if (bit_results_event.Errors_messages.Count() == 0)
					bit_results_event.Errors_messages.Add("Unknown error");
			}
			else
			{
				Bit_test_pass = true;
			}

			if (bit_warnings != 0)
			{
				bit_results_event.Warnings_messages = GlobalVariables.Bit_warnings_messages;
			}
			Manager.Publish(bit_results_event);
		}
		/// <summary>
		/// Records a BIT report for a running diagnostic and releases Waiting_for_bit_result. In
		/// smart mode, each set bit among the low 32 adds the table message and bit number for
		/// Current_bit_test_id and the robot type; bit_errors 5 sets bits 0 and 2. If no set bit
		/// has a row, the raw number is added. Otherwise the raw number is always added, even 0,
		/// and the pass flag follows bit_errors alone.
		/// </summary>
		public static void Diagnostic_bit_result_handler(long bit_errors, long bit_warnings, bool smart_test)
		{
			Bit_test_pass = false;
			if (smart_test)
			{
				if (bit_errors != 0)
				{
					long flag = 0x0001;
					int bit_length = 32;
					var bit_error_messages = new Dictionary<int, string>();
					foreach (var bit_test_error_message in Bit_error_messages_table)
					{
						if (bit_test_error_message.test_id == Current_bit_test_id && bit_test_error_message.robot_type == (int)Manager.Robot_info.Robot_type)
						{
							// Two table rows with the same bit number for one test and robot type
							// make Add throw.
							bit_error_messages.Add(bit_test_error_message.error_bit_number, bit_test_error_message.message);
						}
					}
					for (int i = 0; i < bit_length; i++)
					{
						if ((bit_errors & flag) != 0)
						{
							if (bit_error_messages.ContainsKey(i))
							{
								Bit_errors_messages.Add(bit_error_messages[i]);
								Bit_test_errors_bit.Add(i);
							}
						}
						flag <<= 1;
					}
					if (!Bit_errors_messages.Any())
						Bit_errors_messages.Add("error number: " + bit_errors);
				}
				else
				{
					Bit_test_pass = true;
				}
			}
			else
			{
				Bit_errors_messages.Add("error number: " + bit_errors);
				Bit_test_pass = (bit_errors != 0) ? false : true;
			}
			Manager.Wait_for_bit_result = false;
		}
		/// <summary>
		/// Both overloads empty the message and error-bit lists before starting, so a handler's
		/// output for this run is not mixed with the last run's; this one names the test, the other
		/// gives its id.
		/// </summary>
		public static void Start_bit_test(byte test_type, string test_name, Dictionary<int, string> param_to_change = null)
		{
			GlobalVariables.Bit_errors_messages = new List<string>();
			GlobalVariables.Bit_test_errors_bit = new List<int>();
			Robot_api.Robot_start_bit(test_type, test_name, param_to_change);
		}
		public static void Start_bit_test(byte test_type, int test_id, Dictionary<int, string> param_to_change = null)
		{
			GlobalVariables.Bit_errors_messages = new List<string>();
			GlobalVariables.Bit_test_errors_bit = new List<int>();
			Robot_api.Robot_start_bit(test_type, test_id, param_to_change);
		}
		/// <summary>
		/// Returns, in rising order, the numbers of the set bits among the low 32 of error_number
		/// that have a table row for this test and robot type. For example, 10 has bits 1 and 3,
		/// and with a row only for bit 3 the result is [3].
		/// </summary>
		public static List<int> Get_bit_error_ids(int bit_test_id, RobotType robot_type, long error_number)
		{
			long flag = 0x0001;
			int bit_length = 32;
			var bit_error_messages = new Dictionary<int, string>();
			var error_id_list = new List<int>();
			foreach (var bit_test_error_message in Bit_error_messages_table)
			{
				if (bit_test_error_message.test_id == bit_test_id && bit_test_error_message.robot_type == (int)robot_type)
				{
					bit_error_messages.Add(bit_test_error_message.error_bit_number, bit_test_error_message.message);
				}
			}
			for (int i = 0; i < bit_length; i++)
			{
				if ((error_number & flag) != 0)
				{
					if (bit_error_messages.ContainsKey(i))
					{
						error_id_list.Add(i);
					}
				}
				flag <<= 1;
			}
			return error_id_list;
		}
	}
}
