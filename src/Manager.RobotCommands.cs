/*
 * Captures robot debug samples into temporary text files and, when enabled, into an Excel
 * workbook. It also forwards commands to the robot through Robot_api, runs the mainboard
 * replacement and software burning sequences, and keeps a connection loop that finds the robot and
 * then polls it. The Excel path shares state across its methods: Debug_excel, Sheets_name, the
 * Debug_selection_data_to_save queue, Debug_user_selection_table and Excel_file_empty.
 * Init_debug_excel_param must run before rows are added, and Save_debug_file calls it again to
 * start a new capture. Connection_handler searches over serial ports or HTTP until a robot
 * answers, then uses stopwatches to run each enabled periodic request at its own interval.
 */
using static Server.RobotAPI;
using Server.API;
using Server.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Server.GlobalVariables;

namespace Server
{
    public static partial class Manager
    {
        #region Excel Files

        /// <summary>
        /// Queues a sample for Excel under Debug_selection_lock. When Excel output is on, it sets
        /// Robot_background_thread_pause_event so the waiting thread wakes, and that happens even
        /// when the sample itself was not queued.
        /// </summary>
        public static void Add_new_debug_line_to_excel_file(DebugInfoType debug_info)
        {
            // A null sample, or a queue not yet created by Init_debug_excel_param, is skipped
            // instead of throwing.
            if (debug_info != null && Debug_selection_data_to_save != null)
                lock (Debug_selection_lock) Debug_selection_data_to_save.Add(debug_info);
            if (Enable_excel_file == true)
                Robot_background_thread_pause_event.Set();
        }

        /// <summary>
        /// Starts a new capture. When Excel is on, it replaces the workbook, the sheet map, the
        /// queue and the selection table. In every case it deletes both temporary text files, so
        /// rows from an earlier capture are never appended to.
        /// </summary>
        public static void Init_debug_excel_param()
        {
            if (Enable_excel_file == true)
            {
                // The old workbook is closed and released first, so only one Excel instance is
                // held at a time.
                Release_excel_file();
                Debug_excel = new ExcelAPI();
                Sheets_name = new Dictionary<string, int>();
                Debug_selection_data_to_save = new List<DebugInfoType>();
                // Only the "User Selection" sheet exists at the start; per-debug sheets are added
                // on the first sample of each kind in Add_debug_row_to_excel.
                int sheet_number = Debug_excel.Create_excel_application("User Selection");
                Sheets_name.Add("User Selection", sheet_number);
                Debug_user_selection_table = new DataTable();
                Debug_user_selection_table.Columns.Add("Time Stamp");
                // Stays true until Add_debug_row_to_excel writes a row, which lets Save_debug_file
                // skip an untouched workbook.
                Excel_file_empty = true;
            }
            // File.Delete does not throw when the file is absent, but it does throw if the Temp
            // folder itself is missing.
            File.Delete(Manager.Application_local_folder_path + "Temp/" + Debug_file_name + ".txt");
            File.Delete(Manager.Application_local_folder_path + "Temp/unfiltered_" + Debug_file_name + ".txt");
        }

        /// <summary>
        /// Stops debug collection, moves the text files to the target folder, saves the workbook if
        /// it has rows, then restarts collection. For example, file_path "C:/logs" and file_name
        /// "run1" give "C:/logs/run1.txt" and "C:/logs/run1_unfiltered.txt", and the workbook is
        /// saved in "C:/logs" under the name "run1".
        /// </summary>
        public static void Save_debug_file(string file_path, string file_name, bool override_file)
        {
            // Collection is switched off before the files move, so no row is appended to a file
            // while it is being moved.
            Set_debug_parameters(false);
            string result = string.Empty;
            try
            {
                // Only the filtered file's existence is checked before both moves; an exception
                // from either move lands in the catch below.
                if (File.Exists(Manager.Application_local_folder_path + "Temp/" + Debug_file_name + ".txt"))
                {
                    Move_File(Manager.Application_local_folder_path + "Temp/" + Debug_file_name + ".txt", file_path + "/" + file_name + ".txt", false);
                    Move_File(Manager.Application_local_folder_path + "Temp/unfiltered_" + Debug_file_name + ".txt", file_path + "/" + file_name + "_unfiltered.txt", false);
                    result = "Text File Saved";
                }
                else
                    result += "There is no text file to save.";
            }
            catch (Exception)
            {
                result = "Error, Text File Not Saved";
            }
            // Excel_file_empty is cleared only by Add_debug_row_to_excel, so a workbook with no
            // sample rows is neither saved nor reset here.
            if (Enable_excel_file == true && Excel_file_empty == false)
            {
                // Nothing in this loop removes items. It keeps publishing the remaining count
                // until another thread has emptied the queue into the workbook, and it does not
                // time out.
                while (Debug_selection_data_to_save.Count() != 0)
                {
                    Publish(new UpdateProgressBarEvent(ProccesState.in_proccess, Double.NaN, "Left Rows: " + Debug_selection_data_to_save.Count().ToString()));
                }
                // The selection table is written only after every queued row has been drained, so
                // it holds the full capture.
                Debug_excel.Add_table(Debug_user_selection_table, Sheets_name["User Selection"], "User Selection", true, 0);
                bool excel_saved = Debug_excel.Save_excel(Path.GetDirectoryName(file_path + "/" + file_name), Path.GetFileName(file_path + "/" + file_name), override_file);
                Debug_excel.Release_excel();

                // Reinitialising after the save gives the next capture a new workbook and deletes
                // the temporary text files again.
                Init_debug_excel_param();
                // The Excel outcome is added on a new line after the text file outcome, so the
                // final event reports both.
                result += Environment.NewLine + (excel_saved ? "Excel File Saved" : "Error, Excel File Not Saved");
            }
            // The finish event carries the combined message whether the save succeeded or not, and
            // collection is then turned back on.
            Publish(new UpdateProgressBarEvent(ProccesState.finish, double.NaN, result));
            Set_debug_parameters(true);
        }

        /// <summary>
        /// Closes and releases the workbook if one exists and marks it empty. It is called before a
        /// new workbook is created and when Excel output is disabled.
        /// </summary>
        public static void Release_excel_file()
        {
            if (Debug_excel != null)
            {
                Debug_excel.Close_excel();
                Debug_excel.Release_excel();
                Excel_file_empty = true;
            }
        }
        #endregion
        #region Debug Window API
        /// <summary>
        /// Filters Debug_info_Table by the connected robot type and debug id, then flattens the
        /// parameter names of every match in table order. For example, two matches with parameters
        /// A, B and C give [A, B, C]. No match gives an empty list.
        /// </summary>
        public static List<string> Get_robot_all_debug_parameters(int debug_type)
        {
            return Debug_info_Table.FindAll(selected_debug => selected_debug.Robot_type == Manager.Robot_info.Robot_type && selected_debug.Debug_id == debug_type).SelectMany(debug_data => debug_data.Debug_data.Select(names => names.Name)).ToList();
        }

        /// <summary>
        /// Uses the same filter as the method above but returns whole entries, so callers see the
        /// names together with their settings.
        /// </summary>
        public static List<DebugInfoType> Get_robot_debug_setting(int debug_type)
        {
            return Debug_info_Table.FindAll(y => y.Robot_type == Robot_info.Robot_type && y.Debug_id == debug_type);
        }

        /// <summary>
        /// Appends one row to the filtered file and one to the unfiltered file. AppendAllText
        /// creates each file on first use, after Init_debug_excel_param has deleted it.
        /// </summary>
        public static void Add_debug_row_to_text_file(string row_data, string unfiltered_raw_data)
        {
            File.AppendAllText(Manager.Application_local_folder_path + "Temp/" + Debug_file_name + ".txt", row_data);
            File.AppendAllText(Manager.Application_local_folder_path + "Temp/unfiltered_" + Debug_file_name + ".txt", unfiltered_raw_data);
        }

        /// <summary>
        /// Writes one sample as a row on its own sheet and copies the parameters marked for display
        /// into the shared selection table. It depends on Init_debug_excel_param having created the
        /// workbook, the sheet map and the table. Any exception is swallowed, so a failing sample
        /// is dropped without notice.
        /// </summary>
        public static void Add_debug_row_to_excel(DebugInfoType debug_info_type)
        {
            try
            {
                if (debug_info_type != null)
                {
                    // The flag is cleared before any Excel call, so a sample that later throws
                    // still makes Save_debug_file write the workbook.
                    Excel_file_empty = false;
                    List<string> headrs_name = new List<string>();
                    List<string> row_record = new List<string>();
                    // The sheet key joins the debug name and row number, so Debug_name "Motor"
                    // with row number 3 gives the sheet "Motor_3".
                    string sheet_name = debug_info_type.Debug_name + "_" + debug_info_type.Debug_row_number;
                    // The first sample of each kind creates its sheet and a header row of "Time
                    // Stamp" followed by the parameter names, in the same order the values are
                    // written below.
                    if (Sheets_name.ContainsKey(sheet_name) == false)
                    {
                        Sheets_name.Add(sheet_name, Debug_excel.Create_new_sheet(sheet_name));
                        headrs_name.Add("Time Stamp");
                        headrs_name.AddRange(debug_info_type.Debug_data.Select(param => param.Name));
                        Debug_excel.Add_row(Sheets_name[sheet_name], headrs_name, true);
                        headrs_name = new List<string>();
                    }
                    // A data row is the time stamp followed by each value in Debug_data order,
                    // which matches the header order.
                    row_record.Add(debug_info_type.Time_stamp);
                    foreach (DebugInfoType.DebugParametersType param_value in debug_info_type.Debug_data)
                    {
                        row_record.Add(param_value.Value);
                        if (param_value.Show_param == true)
                        {
                            // A new selection row is started only when the time stamp differs from
                            // the last row's (by text). Shown parameters from the same sample
                            // therefore share one row.
                            if ((Debug_user_selection_table.Rows.Count == 0) || (Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"].ToString() != debug_info_type.Time_stamp))
                            {
                                Debug_user_selection_table.Rows.Add();
                                Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1]["Time Stamp"] = debug_info_type.Time_stamp;
                            }
                            // Columns are added the first time a name is shown, so rows written
                            // before that have no value in the new column.
                            if (!Debug_user_selection_table.Columns.Contains(param_value.Name))
                                Debug_user_selection_table.Columns.Add(param_value.Name);
                            Debug_user_selection_table.Rows[Debug_user_selection_table.Rows.Count - 1][param_value.Name] = param_value.Value;
                        }
                    }
                    // The row goes to the sheet found or created above for this sample's name and
                    // row number.
                    Debug_excel.Add_row(Sheets_name[sheet_name], row_record, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Save on the Register the parametrs opened on the user window
        /// </summary>
        public static void Set_debug_window_view_configuration(bool debug_show_raw_data_window, bool debug_show_selection_window, bool debug_show_graph_window)
        {
            // The in-memory flags and the saved settings are updated together, so the chosen
            // windows open again on the next start.
            Debug_show_raw_data_window = debug_show_raw_data_window;
            Debug_show_selection_window = debug_show_selection_window;
            Debug_show_graph_window = debug_show_graph_window;
            Server.Properties.Settings.Default.Debug_window_show_raw_data = debug_show_raw_data_window;
            Server.Properties.Settings.Default.Debug_window_show_selection = debug_show_selection_window;
            Server.Properties.Settings.Default.Debug_window_show_graph = debug_show_graph_window;
            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();
        }

        /// <summary>
        /// Enable Debug to excel
        /// </summary>
        /// <param name="enable">true - enable, false - disable</param>
        public static void Enable_debug_excel_file(bool enable)
        {
            // Leaving early when nothing changed keeps a repeated enable from replacing the
            // workbook and losing the rows already collected.
            if (Enable_excel_file == enable)
            {
                return;
            }

            Enable_excel_file = enable;
            Server.Properties.Settings.Default.Enable_excel_file = enable;
            Server.Properties.Settings.Default.Save();
            Server.Properties.Settings.Default.Upgrade();
            // Enabling starts a new workbook and also deletes the temporary text files; disabling
            // only closes and releases the workbook.
            if (enable == true)
            {
                Init_debug_excel_param();
            }
            else
            {
                Release_excel_file();
            }
        }
        #endregion

        /// <summary>
        /// Sends the factory default command and optionally reports the result. The event is
        /// published only when show_message_to_user is true. Its message is the converted enum item
        /// name followed by "Success." or "Failed.".
        /// </summary>
        public static void Robot_factory_default(RobotAPI.FactoryDefaultType factory_default_type, bool wait_for_ack = false, int max_waiting_time = 1000, bool show_message_to_user = false)
        {
            bool result = Robot_api.Factory_default_performe(factory_default_type, wait_for_ack, max_waiting_time);
            if (show_message_to_user == true)
            {
                string message = string.Empty;
                if (result == true) 
                    message = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + "Success.";
                else
                    message = GlobalFunctions.Convert_enum_item_to_string(factory_default_type.ToString()) + "Failed.";
                Publish(new FactoryDefaultEvent(result, message, factory_default_type));
            }
        }

        /// <summary>
        /// Returns the result of the reset command alone. The optional wake-up wait sleeps
        /// SHORT_TIME_FOR_ROBOT_RESPONSE and then sends a dummy request with
        /// MAX_FTP_CONNECTION_TIMEOUT, and that request's outcome is not returned.
        /// </summary>
        public static bool Robot_reset(bool wait_for_wake_up, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            bool result = Robot_api.Reset(wait_for_ack, max_waiting_time);
            if (wait_for_wake_up == true)
            {
                System.Threading.Thread.Sleep(SHORT_TIME_FOR_ROBOT_RESPONSE);
                Robot_dummy(MAX_FTP_CONNECTION_TIMEOUT);
            }
            return result;
        }

        public static bool Robot_dummy(int max_waiting_time = 500)
        {
            return Robot_api.Dummy(max_waiting_time);
        }

        public static void Final_test_enable()
        {
            Robot_api.Final_test_enable();
        }

        public static RobotType Robot_get_configuration(bool wait_for_ack = false, int max_waiting_time = 500)
        {
            return Robot_api.Robot_get_configuration(wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Turns the miscellaneous name into its enum index before sending. Without an
        /// acknowledgement wait, the method returns true whatever the send returned.
        /// </summary>
        public static bool Robot_miscellaneous(string miscellaneous_type, List<byte> parameters, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            bool result = Robot_api.Robot_send_miscellaneous(Get_index_of_enum_value("MiscellaneousType", miscellaneous_type), parameters, wait_for_ack, max_waiting_time);
            if (wait_for_ack == true)
                return result;
            return true;
        }

        public static void Robot_fake_button_press(byte button_index)
        {
            Robot_api.Robot_fake_button_press(button_index);
        }

        public static void Robot_mow_motors_enable(short time, byte left_pwm, byte right_pwm, byte left_direction, byte right_direction)
        {
            Robot_api.Mow_motors_enable(time, left_pwm, right_pwm, left_direction, right_direction);
        }

        public static void Robot_drive_motors_enable(byte left_direction, byte right_direction, byte left_pwm, byte right_pwm)
        {
            Robot_api.Drive_motors_enable(left_direction, right_direction, left_pwm, right_pwm);
        }

        /// <summary>
        /// Replaces the mainboard in steps. It checks for pending software updates, reads the
        /// mainboard serial, gets the software version from PriorityAPI, writes the robot serial
        /// and version to EEPROM, restores hardware defaults, sends the Bluetooth naming commands,
        /// then resets the robot and reports the required calibrations. Each failure publishes a
        /// MainboardReplecementEvent and stops the sequence. Every path returns null.
        /// </summary>
        public static Task Robot_mainboard_replacement(string serial_number)
        {
            try
            {
                Server.Events.SoftwareUpdatesEvent softwareUpdatesTables = Get_Software_Update_Event();
                // A failed update check is reported with its error text, and an available update
                // is reported with the third flag set. Either one stops the replacement before any
                // robot command is sent.
                if (softwareUpdatesTables.Check_Fail == true)
                {
                    Publish(new MainboardReplecementEvent(softwareUpdatesTables.Error_message, true, false));
                    return null;
                }
                if (softwareUpdatesTables.Have_update == true)
                {
                    Publish(new MainboardReplecementEvent("", false, true));
                    return null;
                }
                string get_api_event_result = string.Empty;
                // The same index is passed as both start and end, so only the mainboard serial
                // string is read.
                int index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_MAINBOARD_SERIAL_NUMBER");
                // Get mainboard serial number and software version
                if (Robot_info.Is_connected == false)
                {
                    get_api_event_result = "Please Connect Robot before performe mainboard replacement";
                    Publish(new MainboardReplecementEvent(get_api_event_result));
                }
                else if (!Get_robot_eeprom_strings(index, index, LONG_TIME_FOR_ROBOT_RESPONSE))
                {
                    get_api_event_result = "eeprom get problem - Check communication with robot";
                    Publish(new MainboardReplecementEvent(get_api_event_result));
                }
                else
                {
                    // The new robot serial, the robot type and the mainboard version and serial
                    // are sent with the replacement procedure.
                    get_api_event_result = PriorityAPI.Update_priority_parameters(serial_number, (int)Robot_info.Robot_type, Robot_info.Mainboard_version, Robot_info.Mainboard_serial_number, PriorityAPI.PriorityUpadateParamsProcedure.Mainboard_replacement);
                    // An empty reply or one reporting an unsuccessful replacement stops the
                    // sequence. Any other reply is treated as the software version number and
                    // parsed below.
                    if ((get_api_event_result == string.Empty) || (get_api_event_result.Contains(@"Replacement procedure was: Unsuccessful")))
                    {
                        Publish(new MainboardReplecementEvent(get_api_event_result));
                        return null;
                    }
                    index = Get_index_of_enum_value("EepromStringId", "API_EEPROM_STRING_ID_ROBOT_SERIAL_NUMBER");
                    if (!Robot_api.Robot_set_eeprom_string(index, serial_number))
                    {
                        get_api_event_result = "eeprom set problem - Check communication with robot";
                        Publish(new MainboardReplecementEvent(get_api_event_result));
                        return null;
                    }
                    index = Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_SOFTWARE_VERSION");
                    // A reply that is not a valid unsigned number throws here. The catch at the
                    // end then passes it to Catch_exception and publishes no replacement event.
                    uint software_version = uint.Parse(get_api_event_result);
                    if (!Robot_api.Robot_set_eeprom_param((byte)index, software_version, false, LONG_TIME_FOR_ROBOT_RESPONSE))
                    {
                        get_api_event_result = "eeprom set problem - Check communication with robot";
                        Publish(new MainboardReplecementEvent(get_api_event_result));
                        return null;
                    }
                    // On an RX robot, the telemetry request must be answered within
                    // SHORT_TIME_FOR_ROBOT_RESPONSE. Api_params_returned is reset first so a
                    // signal left over from an earlier reply does not count.
                    if (Robot_info.Robot_type == RobotType.RX_robot)
                    {
                        Api_params_returned.Reset();
                        Robot_api.Robot_get_telemetry();
                        if (!Api_params_returned.WaitOne(SHORT_TIME_FOR_ROBOT_RESPONSE))
                        {
                            get_api_event_result = "Check communication with robot";
                            Publish(new MainboardReplecementEvent(get_api_event_result));
                            return null;
                        }

                    }
                    // The hardware factory default waits up to 1500 ms for an acknowledgement. Its
                    // result is not checked, and a fixed LONG_TIME_FOR_ROBOT_RESPONSE sleep
                    // follows before the Bluetooth commands.
                    Robot_factory_default(FactoryDefaultType.Factory_default_hardware, true, 1500);
                    System.Threading.Thread.Sleep(LONG_TIME_FOR_ROBOT_RESPONSE);
                    // These locals set both the 250 ms pause and the 20-count limit used by each
                    // of the three retry blocks below.
                    int SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS = 250;
                    int SOFTWARE_UPDATE_START_RETRY = 20;
                    bool ble_connected = false;
                    int start_passes = 0;
                    // Each pass sends the command and then polls the BLE link up to 20 times at
                    // 250 ms, about 5 s of polling plus the sleeps. Passes repeat while UART is
                    // not connected, up to 20 passes, but an RX robot always leaves after one pass.
                    do
                    {
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                        Robot_miscellaneous("bluetooth_mainboard_serial_number", new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                        for (int i = 0; i < SOFTWARE_UPDATE_START_RETRY; i++)
                        {
                            System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                            if (Robot_api.Wait_for_ble_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                    } while (!Robot_api.Wait_for_uart_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS) && (Robot_info.Robot_type != RobotType.RX_robot) && ++start_passes < SOFTWARE_UPDATE_START_RETRY);

                    // The second and third blocks repeat the first block's retry structure but
                    // send "bluetooth_device_name". The flag and pass counter are reset before
                    // each block so it starts fresh.
                    System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                    ble_connected = false;
                    start_passes = 0;
                    do
                    {
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                        for (int i = 0; i < SOFTWARE_UPDATE_START_RETRY; i++)
                        {
                            System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                            if (Robot_api.Wait_for_ble_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                    } while (!Robot_api.Wait_for_uart_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS) && (Robot_info.Robot_type != RobotType.RX_robot) && ++start_passes < SOFTWARE_UPDATE_START_RETRY);

                    System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                    ble_connected = false;
                    start_passes = 0;
                    do
                    {
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                        Robot_miscellaneous("bluetooth_device_name", new List<byte>(), false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                        for (int i = 0; i < SOFTWARE_UPDATE_START_RETRY; i++)
                        {
                            System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                            if (Robot_api.Wait_for_ble_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS))
                            {
                                ble_connected = true;
                                break;
                            }
                        }
                        if (ble_connected)
                            break;
                        System.Threading.Thread.Sleep(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS);
                    } while (!Robot_api.Wait_for_uart_connection(SOFTWARE_UPDATE_START_WAIT_BETWEEN_COMMAND_MS) && (Robot_info.Robot_type != RobotType.RX_robot) && ++start_passes < SOFTWARE_UPDATE_START_RETRY);

                    // The report starts with the converted software version. Only RS, RC and RX
                    // robots get a numbered calibration list, so any other type gets the header
                    // line with nothing after it.
                    get_api_event_result =  "Mainboard Replacement procedure Finished Successfully." + Environment.NewLine +
                                            "Software model: " + GlobalFunctions.Convert_robot_software_version_to_string(software_version) + " was updated." + Environment.NewLine +
                                            "Factory default hardware was done." + Environment.NewLine + 
                                            "Note: These Calibrations must be executed:" + Environment.NewLine;
                    if (Robot_info.Robot_type == RobotType.RS_robot)
                    {
                        get_api_event_result    += "1. Wire Calibration." + Environment.NewLine + 
                                                "2. Front Wheel Calibration." + Environment.NewLine + 
                                                "3. Bumper Calibration." + Environment.NewLine + 
                                                "4. Tilt Calibration.";
                    }
                    else if (Robot_info.Robot_type == RobotType.RC_robot)
                    {
                        get_api_event_result    += "1. Wire Calibration." + Environment.NewLine + 
                                                "2. Front Wheel Calibration." + Environment.NewLine + 
                                                "3. Tilt Calibration.";
                    }
                    else if (Robot_info.Robot_type == RobotType.RX_robot)
                    {
                        get_api_event_result    += "1. Drive Calibration." + Environment.NewLine + 
                                                "2. Wire Calibration." + Environment.NewLine + 
                                                "3. Tilt Calibration.";
                    }
                    // The robot is reset and waited on before the report is published. Its EEPROM
                    // strings are then read again so the stored values reflect the new board.
                    Robot_reset(true, false, SHORT_TIME_FOR_ROBOT_RESPONSE);
                    Publish(new MainboardReplecementEvent(get_api_event_result));
                    Get_robot_eeprom_strings(0, -1, LONG_TIME_FOR_ROBOT_RESPONSE);
                }
            }
            catch (Exception e)
            {
                Catch_exception(e, "Robot_mainboard_replacement");
            }
            return null;
        }

        /// <summary>
        /// Burns software from a given file or, when path is null, from the local copy of the
        /// server version, downloading it only if no local copy exists. As an async void method it
        /// cannot be awaited, so progress is seen only through published events. Periodic
        /// communication is turned back on both on the empty-download exit and after burning.
        /// </summary>
        public static async void Robot_burnning(RobotType robot_type, string baud_rate, string path = null, string com_port = null, bool verify = false)
        {
            if (path == null)
            {
                string software_version_file_name = Path.GetFileName(Robot_info.Software_update_version_path);
                // The local name reuses the file name from the server path, so a file already
                // downloaded is reused without checking the server again.
                software_version_local_full_path = Manager.Application_local_folder_path + @"Software Versions/" + software_version_file_name;
                if (!File.Exists(software_version_local_full_path))
                {
                    long server_software_version_size = 0;
                    await File_download_http(Robot_info.Software_update_version_path, software_version_local_full_path);
                    server_software_version_size = new FileInfo(software_version_local_full_path).Length;
                    // An empty downloaded file is reported as not found on the server. It is not
                    // kept, so a later call downloads it again, and nothing is burned.
                    if (server_software_version_size == 0)
                    {
                        Publish(new UpdateProgressBarEvent(ProccesState.file_download, 0, "Can't Find the file in the server, Please check your FTP connection."));
                        File.Delete(software_version_local_full_path);
                        Robot_enable_periodic_communication(true);
                        return;
                    }
                    else
                        Publish(new UpdateProgressBarEvent(ProccesState.file_download, 0, "Download Burning File"));
                }
                path = software_version_local_full_path;
            }
            // Periodic communication is re-enabled only after the burn finishes, and EEPROM
            // strings 0 to 3 are then read again.
            await Burn_new_software_verion(robot_type, baud_rate, path, com_port);
            Robot_enable_periodic_communication(true);
            Get_robot_eeprom_strings(0, 3, LONG_TIME_FOR_ROBOT_RESPONSE);
        }

        /// <summary>
        /// Enable Remote Control
        /// </summary>
        public static void Robot_remote_control(bool mow_enable, bool down_enable, bool up_enable, bool right_enable, bool left_enable)
        {
            Robot_api.Remote_control_enable(mow_enable, down_enable, up_enable, right_enable, left_enable);
        }

        /// <summary>
        /// Writes the GSM flag as 1 or 0, waits 400 ms, reads it back and returns true on the first
        /// match. With the default of 3 attempts, a robot that never matches costs about 1.2 s of
        /// sleeps plus the command waits. A max_retry of 0 or less returns false without sending
        /// anything.
        /// </summary>
        public static bool Robot_set_gsm_enable_flag(bool gsm_enable, int max_retry = 3)
        {
            uint pvalue = gsm_enable == true ? 1u : 0u;
            short param_index = (short)Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_ENABLE_GSM");
            for (int i = 0; i < max_retry; i++)
            {
                Robot_api.Robot_set_eeprom_param(param_index, pvalue, false, LONG_TIME_FOR_ROBOT_RESPONSE);
                System.Threading.Thread.Sleep(400);
                Robot_api.Robot_get_eeprom_param(param_index);
                // The read-back is taken from the shared Requested_eeprom_param_value, so this
                // comparison depends on the get call having updated it before it returns.
                if (RobotAPI.Requested_eeprom_param_value == (long)pvalue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for the ROM CRC, with up to three acknowledged attempts, then compares the stored
        /// Robot_info.Rom_crc with the first parameter of the "rom_memory_test" response. A match
        /// publishes a passing RomCrcTestEvent and anything else a failing one.
        /// </summary>
        public static void Robot_check_rom_crc()
        {
            // A missing stored CRC is reported, but the request and comparison below still run.
            if (Robot_info.Rom_crc == null)
                Publish(new RomCrcTestEvent(false, "Unknown Rom CRC"));
            bool connection = false;
            for (int i = 0; i < 3; i++)
            {
                // Each attempt waits up to ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME for an
                // acknowledgement, and the first acknowledged attempt ends the loop.
                if (Robot_api.Robot_get_rom_crc(wait_for_ack: true, max_waiting_time: ROBOT_CONNRCTOR_KEEP_ALIVE_DEFAULT_TIME))
                {
                    connection = true;
                    break;
                }
            }
            if (connection == false)
            {
                Publish(new RomCrcTestEvent(false, "No Connection to Robot"));
                return;
            }

            // The reply is read from Response_info by message id, so it is the last stored
            // response to that message.
            if (Robot_info.Rom_crc == (long)Response_info[Get_robot_api_message_id("rom_memory_test")].api_parameters[0].parameter)
                Publish(new RomCrcTestEvent(true, ""));
            else
                Publish(new RomCrcTestEvent(false, ""));
        }

        /// <summary>
        /// Builds the byte payload for a named API message and sends it. A null parameter list
        /// sends no parameter bytes.
        /// </summary>
        public static byte[] Robot_api_message(string api_message_name, List<uint> parameters = null, int parameter_id = 0, byte bitmap = 0, bool wait_for_ack = false, int max_waiting_time = 500)
        {
            List<byte> sending_api_params = new List<byte>();
            int api_message_id = Get_index_of_enum_value("ApiMessageId", api_message_name);
            foreach (var param in parameters ?? new List<uint>())
            {
                // For Eeprom_param_set, each value is expanded through
                // Convert_long_value_to_byte_array. Every other message sends only the low byte of
                // each value, so 300 becomes 44.
                if (api_message_name == "Eeprom_param_set")
                {
                    sending_api_params.AddRange(GlobalFunctions.Convert_long_value_to_byte_array(param).ToList());
                }
                else
                {
                    sending_api_params.Add((byte)param);
                }
            }
            return Robot_api.Robot_send_api_message(api_message_id, sending_api_params, parameter_id, bitmap, wait_for_ack, max_waiting_time);
        }

        /// <summary>
        /// Polls the robot with dummy requests every 10 ms until one succeeds or max_waiting_time
        /// ms pass; -1 means no limit. The event is published after either outcome, so it does not
        /// by itself mean the robot answered. Each dummy request can block up to
        /// SHORT_TIME_FOR_ROBOT_RESPONSE, so the wait can run past the limit by about one request.
        /// </summary>
        public static async void Wait_for_robot_response(bool publish_response = true, int max_waiting_time = -1)
        {
            Stopwatch waiting_time = new Stopwatch();
            waiting_time.Restart();
            while (Robot_dummy(SHORT_TIME_FOR_ROBOT_RESPONSE) == false && ((max_waiting_time == -1) || (waiting_time.ElapsedMilliseconds < max_waiting_time)))
            {
                await Task.Delay(10);
            }

            waiting_time.Stop();
            if (publish_response)
                Publish(new RobotResponseEvent());
        }

        /// <summary>
        /// Returns the shared table itself when it exists, so callers that change the list change
        /// the global table; otherwise it returns a new empty list.
        /// </summary>
        public static List<GlobalVariables.SoftwareVerions> Get_software_version_table()
        {
            if (GlobalVariables.Software_version_table != null)
                return GlobalVariables.Software_version_table;
            return new List<GlobalVariables.SoftwareVerions>();
        }

        public static void Erase_operation_log_data()
        {
            // After the erase, EEPROM parameters are read again before both log tables are
            // published, so the window shows the state after the erase.
            Robot_api.Erase_operation_log();
            Get_robot_eeprom_parameters(false, 0);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        public static void Erase_battery_run_time_log_data()
        {
            // This follows the same erase, refresh and publish order as Erase_operation_log_data,
            // with the battery run time log erased instead.
            Robot_api.Erase_battery_run_time_log();
            Get_robot_eeprom_parameters(false, 0);
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        public static void Get_lawn_options_data()
        {
            // Publishes the lawn options table and both forms of lawn option info together in one
            // event.
            Publish(new LawnOptionsResponseEvent(Robot_api.Get_lawn_options_table(), Robot_api.Get_lawn_options_info(), Robot_api.Get_lawn_options_alternative_info()));
        }
        public static void Get_operation_log_data()
        {
            Publish(new OperationLogResponseEvent(Robot_api.Get_operation_events_log_table(), Robot_api.Get_battery_run_time_log_table()));
        }

        /// <summary>
        /// Two overloads send either the standard or the alternative lawn options info and return
        /// the robot API's result.
        /// </summary>
        public static bool Send_lawn_options_data(GlobalVariables.LawnOptionsInfo lawn_options_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_info);
        }

        public static bool Send_lawn_options_data(GlobalVariables.LawnOptionsAlternativeInfo lawn_options_alt_info)
        {
            return Robot_api.Send_lawn_options_info(lawn_options_alt_info);
        }

        /// <summary>
        /// Copies each user setting's current value from Eeprom_param_values by matching
        /// Parameter_id to Param_index. Any exception is logged and returns false, and settings
        /// copied before it keep their new values.
        /// </summary>
        public static bool Save_user_setting()
        {
            bool result;
            try
            {
                for (int i = 0; i < User_settings_dictionary.Count(); i++)
                {
                    User_settings_dictionary[i].Param_value = Eeprom_param_values.Find(eeprom => eeprom.Parameter_id == User_settings_dictionary[i].Param_index).Parameter_value;
                }
                result = true;
            }
            catch (Exception e)
            {
                Catch_exception(e, "Save_user_setting");
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Chooses the configuration of the first software version entry that matches the robot
        /// type and lists the current mainboard version, then publishes it. The method returns
        /// false without publishing when the table is missing, the robot is not connected or the
        /// lookup throws.
        /// </summary>
        private static bool Find_robot_configuration()
        {
            if ((GlobalVariables.Software_version_table != null) && (Manager.Robot_info.Is_connected == true))
            {
                try
                {
                    Manager.Robot_info.Robot_configuration = GlobalVariables.Software_version_table.Find(software_version => ((software_version.Robot_type == (int)Manager.Robot_info.Robot_type) && software_version.Mainboard_versions.Contains(Manager.Robot_info.Mainboard_version))).Configuration;
                    Publish(new RobotConfigurationEvent(Robot_info.Robot_type, Robot_info.Robot_configuration));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs forever on its own thread and blocks on Robot_connection_thread_pause_event before
        /// each pass. While searching, it tries each device to find a robot. Once a robot is found,
        /// it runs the periodic requests whose intervals have passed. On every pass it retries the
        /// network check at most every 30 s while offline.
        /// </summary>
        private static void Connection_handler()
        {
            while (true)
            {
                Robot_connection_thread_pause_event.WaitOne(Timeout.Infinite);

                if (Search_robot_enable == true)
                {
                    foreach (DeviceTypeAPI iConn in Devices)
                    {
                        // Null entries in Devices are skipped, so the list may hold empty slots.
                        if (iConn == null)
                        {
                            continue;
                        }
                        switch (iConn.Connection_type)
                        {
                            case ConnectionType.Serial_port:
                                // In all-ports mode the port list is rebuilt before each search.
                                // After a robot is found, the mode switches to the single port
                                // that answered, so later searches try only that port.
                                if (Saerch_mode == SearchRobotComPortMode.all_ports)
                                {
                                    Get_Comport_list();
                                }
                                foreach (string com_port in Search_robot_com_ports)
                                {
                                    try
                                    {
                                        RobotType temp_type = Robot_api.Find_robot(com_port);
                                        if (temp_type != RobotType.None)
                                        {
                                            Saerch_mode = SearchRobotComPortMode.singel_port;
                                            Search_robot_com_ports = new List<string> { com_port };
                                            Set_robot_type(temp_type);
                                            Start_robot_communication();
                                            // This break leaves only the port loop, so the
                                            // remaining devices in Devices are still visited in
                                            // this pass.
                                            break;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A port that throws resets the robot type and connection
                                        // state and keeps searching, and the loop moves on to the
                                        // next port.
                                        Set_robot_type(RobotType.None);
                                        Search_robot_enable = true;
                                        Robot_info.Is_connected = false;
                                        Catch_exception(e, "Connection_handler");
                                    }
                                }
                                break;
                            case ConnectionType.Http_client:
                                try
                                {
                                    // The HTTP search passes an empty port name and stores the
                                    // resulting type even when it is None.
                                    RobotType temp_type = Robot_api.Find_robot("");
                                    Set_robot_type(temp_type);
                                    if (temp_type != RobotType.None)
                                    {
                                        // Stopping the search here moves later passes into the
                                        // polling branch. The stopwatches started below time that
                                        // branch.
                                        Search_robot_enable = false;
                                        Robot_check_connection(true);
                                        Robot_reset_sleep_counter(true);
                                        Robot_api.Robot_get_telemetry();
                                        System.Threading.Thread.Sleep(30);
                                        Get_robot_settings(2000, 2000);
                                        Robot_get_setting_enable = false;
                                        // Publishes the debug bitmap read during the settings
                                        // fetch so listeners get its current value.
                                        Publish(new EepromParameterResponseEvent((short)Manager.Get_index_of_enum_value("EepromParameterId", "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"), (int)(Manager.robot_debug_bitmap), "API_EEPROM_PARAM_ID_DEBUG_MISC_BITMAP"));
                                        Manager.check_connection_stopwatch.Start();
                                        Manager.keep_alive_connector_connection_stopwatch.Start();
                                        Manager.telemetry_connection_stopwatch.Start();
                                        Manager.analog_reading_connection_stopwatch.Start();
                                        Manager.reset_sleep_counter_stopwatch.Start();
                                        Manager.get_robot_messages_stopwatch.Start();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Set_robot_type(RobotType.None);
                                    Search_robot_enable = true;
                                    Robot_info.Is_connected = false;
                                    Catch_exception(e, "Connection_handler");
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // Each periodic task runs when it is enabled and its stopwatch has reached its
                    // interval. The stopwatch restarts before the call, so the interval counts
                    // from the start of the call. For example, with Robot_telemetry_time at 1000
                    // and 1003 ms elapsed, telemetry is requested and the count goes back to 0.
                    if ((Robot_telemetry_enable == true) && !(Manager.telemetry_connection_stopwatch.ElapsedMilliseconds < Robot_telemetry_time))
                    {
                        Manager.telemetry_connection_stopwatch.Restart();
                        Get_robot_telemetry();
                    }
                    if ((Robot_analog_data_enable == true) && !(Manager.analog_reading_connection_stopwatch.ElapsedMilliseconds < Robot_analog_data_time))
                    {
                        Manager.analog_reading_connection_stopwatch.Restart();
                        Get_robot_analog_data();
                    }

                    if ((Robot_connection_enable == true) && !(Manager.check_connection_stopwatch.ElapsedMilliseconds < Robot_Check_connection_time))
                    {
                        Manager.check_connection_stopwatch.Restart();
                        // The configuration request waits as long as the check interval, and a
                        // None reply is treated as a lost connection.
                        if (Robot_api.Robot_get_configuration(true, Robot_Check_connection_time) == RobotType.None)
                        {
                            Robot_lost_connection();
                        }
                    }

                    if ((Robot_connector_keep_alive_enable == true) && !(Manager.keep_alive_connector_connection_stopwatch.ElapsedMilliseconds < Robot_connector_keep_alive_time))
                    {
                        Manager.keep_alive_connector_connection_stopwatch.Restart();
                        Robot_api.Robot_connector_keep_alive(0);
                    }
                    if ((Robot_reset_sleep_counter_enable == true) && !(Manager.reset_sleep_counter_stopwatch.ElapsedMilliseconds < Robot_reset_sleep_counter_time))
                    {
                        Manager.reset_sleep_counter_stopwatch.Restart();
                        Robot_api.Robot_reset_sleep_counter(0);
                        // Each reset is logged with the interval and the current battery_state
                        // telemetry value.
                        Add_line_to_log_file("Reset Sleep Counter", "Sleep Counter - " + Robot_reset_sleep_counter_time + ", battery State - " + Get_robot_telemetry_by_index(Manager.Get_index_of_enum_value("TelemetryIndex", "battery_state"), true));
                    }

                    if ((Robot_get_messages_enable == true) && !(Manager.get_robot_messages_stopwatch.ElapsedMilliseconds < Robot_get_messages_time))
                    {
                        Manager.get_robot_messages_stopwatch.Restart();
                        Robot_api.Robot_get_user_messages();
                    }
                }

                // Offline mode retries the network check once every 30000 ms, checked on each pass
                // of the loop whether the robot is connected or not.
                if ((Manager.Network_connection == false) && (Manager.Work_offline == true) && !(Manager.Renew_network_communication_stopwatch.ElapsedMilliseconds < 30000))
                {
                    Renew_network_communication_stopwatch.Restart();
                    Check_network_connection();
                }
            }
        }
    }
}
