using System;
using System.IO;
using System.Linq;
using System.Threading;
using Server.API;
using Server.Events;

namespace Server
{
    public static partial class Manager
    {
        #region Background tasks

        private static bool Renew_network_connection_due;

        /// <summary>
        /// Guards Debug_selection_data_to_save, filled by the robot's parser thread and drained here.
        /// </summary>
        private static readonly object Debug_selection_lock = new object();

        /// <summary>
        /// The background thread. It waits for Client_up, then runs the states of
        /// BackgroundThreadState in order; after Finish it sleeps until Robot_background_thread_pause_event
        /// is set again and runs the states from Search_robot_configuration. No exception leaves
        /// the thread: a failing state is logged and the next one runs.
        /// </summary>
        private static void Background_tasks_handler()
        {
            // The thread starts before the static constructor has created the events.
            while (Client_up_pause_event == null || Robot_background_thread_pause_event == null)
                Thread.Sleep(10);
            Client_up_pause_event.WaitOne();
            Background_thread_state = GlobalVariables.BackgroundThreadState.Start;
            while (true)
            {
                try
                {
                    Background_task(Background_thread_state);
                }
                catch (Exception ex)
                {
                    Catch_exception(ex, "Background_tasks_handler", error_description: Background_thread_state.ToString());
                }
                if (Background_thread_state == GlobalVariables.BackgroundThreadState.Finish)
                {
                    // Without network or local database the connection is tried again after
                    // RENEW_COMMUNICATION_TIME_INTERVAL, at most RENEW_COMMUNICATION_RETRY_MAX times.
                    bool renew = !Network_connection && !Work_offline && Renew_communication_retry <= RENEW_COMMUNICATION_RETRY_MAX;
                    Renew_network_connection_due = !Robot_background_thread_pause_event.WaitOne(renew ? RENEW_COMMUNICATION_TIME_INTERVAL : Timeout.Infinite);
                    Robot_background_thread_pause_event.Reset();
                    Background_thread_state = GlobalVariables.BackgroundThreadState.Search_robot_configuration;
                }
                else
                    Background_thread_state++;
            }
        }

        /// <summary>
        /// The work of one background state.
        /// </summary>
        private static void Background_task(GlobalVariables.BackgroundThreadState state)
        {
            switch (state)
            {
                case GlobalVariables.BackgroundThreadState.Start:
                    // The pause event is created set; this first pass is the start-up run. The
                    // local database and the STM programmer are checked, so they are fetched when missing.
                    Robot_background_thread_pause_event.Reset();
                    Check_for_local_files();
                    break;
                case GlobalVariables.BackgroundThreadState.Search_robot_configuration:
                    // Set_robot_type looks the configuration up once, possibly before the tables
                    // were loaded.
                    if (Robot_info.Is_connected && !Robot_info.Robot_configuration_recived)
                        Robot_info.Robot_configuration_recived = Find_robot_configuration();
                    break;
                case GlobalVariables.BackgroundThreadState.Get_settings:
                    // Get_robot_settings clears the request once every string and parameter arrived.
                    if (Robot_get_setting_enable && Robot_info.Is_connected)
                        Get_robot_settings();
                    break;
                case GlobalVariables.BackgroundThreadState.Renew_network_connection:
                    // The first pass connects to the servers; a retry is due when the wait after
                    // a pass without network or local database ran out.
                    if (Renew_communication_retry == 0 || Renew_network_connection_due)
                    {
                        try
                        {
                            Check_network_connection();
                            // The file servers' listing marks what to download next.
                            if (Network_connection)
                                Check_for_new_files_to_download(Project_type);
                        }
                        finally
                        {
                            Renew_communication_retry++;
                        }
                    }
                    break;
                case GlobalVariables.BackgroundThreadState.Download_files:
                    // With the network up, the files the listing marked (missing here, older or of
                    // another size) are fetched from the HTTP file server.
                    if (Network_connection)
                    {
                        var files = Remote_server_files_to_download.ToList();
                        Remote_server_files_to_download.Clear();
                        for (int i = 0; i < files.Count; i++)
                        {
                            Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.file_download, 100.0 * i / files.Count, "Download " + Path.GetFileName(files[i].Value)));
                            File_download_http(files[i].Key, files[i].Value).Wait();
                            if (Path.GetFileName(files[i].Value) == GlobalVariables.LOCAL_ZIP_FILE_NAME_LOCAL_DB_TAMPLATE)
                                Local_db_tamplates_exist = false;
                            if (Path.GetFileName(files[i].Value) == GlobalVariables.LOCAL_ZIP_FILE_NAME_STM_PROGRAMER)
                                Stm_files_exist = false;
                        }
                        if (files.Count > 0)
                            Publish(new UpdateProgressBarEvent(GlobalVariables.ProccesState.finish, 100, files.Count + " files downloaded"));
                    }
                    break;
                case GlobalVariables.BackgroundThreadState.Download_files_tamlates:
                    // A new or missing local database is made again from the downloaded template.
                    string template = Application_local_folder_path + GlobalVariables.LOCAL_ZIP_FILE_NAME_LOCAL_DB_TAMPLATE;
                    if (!Local_db_tamplates_exist && File.Exists(template))
                    {
                        Delete_all_files(Application_local_folder_path + "Local DB/");
                        Extract_zip_file(template, Application_local_folder_path + "Local DB/");
                        Local_db_tamplates_exist = true;
                    }
                    break;
                case GlobalVariables.BackgroundThreadState.Download_stm_files:
                    string programmer = Application_local_folder_path + GlobalVariables.LOCAL_ZIP_FILE_NAME_STM_PROGRAMER;
                    if (!Stm_files_exist && File.Exists(programmer))
                    {
                        if (Directory.Exists(GlobalVariables.SOFTWARE_PROGRAMER_FOLDER))
                            ForceDeleteDirectory(GlobalVariables.SOFTWARE_PROGRAMER_FOLDER);
                        Extract_zip_file(programmer, GlobalVariables.SOFTWARE_PROGRAMER_FOLDER);
                        Stm_files_exist = true;
                    }
                    break;
                case GlobalVariables.BackgroundThreadState.Download_loacl_db:
                    // The tables just loaded from SQL Server are copied into the local database,
                    // which the station falls back to when no SQL server answers.
                    // A connection check on another thread clears Remote_sql_server_connection and
                    // adds tables while it runs, so the backup waits for it to end.
                    lock (Network_connection_check_lock)
                    {
                        if (Remote_sql_server_connection)
                        {
                            foreach (var table in Remote_sql_server_tables_to_backup)
                            {
                                new AccessOleDbAPI
                                {
                                    Database_path = Local_sql_server_path.Dns_path,
                                    Database_username = Local_sql_server_path.User_name,
                                    Database_password = Local_sql_server_path.Password,
                                    Database_initial_catalog = table.Database_initial_catalog
                                }.Backup_sql_table_to_mdb_files(table.Table, table.Table_name, true);
                            }
                        }
                        Remote_sql_server_tables_to_backup.Clear();
                    }
                    break;
                case GlobalVariables.BackgroundThreadState.Save_debug_param:
                    // Each queued debug row goes into the workbook; it leaves the queue only once
                    // written, so Save_debug_file, which waits for an empty queue, sees every row.
                    while (Enable_excel_file)
                    {
                        GlobalVariables.DebugInfoType row;
                        lock (Debug_selection_lock)
                        {
                            if (Debug_selection_data_to_save == null || Debug_selection_data_to_save.Count == 0)
                                break;
                            row = Debug_selection_data_to_save[0];
                        }
                        Add_debug_row_to_excel(row);
                        lock (Debug_selection_lock)
                            Debug_selection_data_to_save.Remove(row);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Background tasks

        #region Robot EEPROM reads

        /// <summary>
        /// The connection thread and the background thread both read the robot's EEPROM; their
        /// requests share the reply events, so one read runs at a time. Set_robot_type builds a
        /// new robot API object under it too, as that object replaces the tables a read uses.
        /// </summary>
        private static readonly object Robot_eeprom_read_lock = new object();

        public static bool Get_robot_eeprom_parameter_by_index(short param_index, int max_retries = 2)
        {
            lock (Robot_eeprom_read_lock)
                return Get_robot_eeprom_parameter_by_index_unlocked(param_index, max_retries);
        }

        public static bool Get_robot_eeprom_parameters(bool get_default_params = false, short first_param_index = 0, short last_param_index = -1, int max_retries = 20, int wait_for_param_recive = TIME_FOR_ROBOT_RESPONSE)
        {
            lock (Robot_eeprom_read_lock)
                return Get_robot_eeprom_parameters_unlocked(get_default_params, first_param_index, last_param_index, max_retries, wait_for_param_recive);
        }

        private static bool Get_robot_eeprom_strings(int first_string_index = 0, int last_string_index = -1, int wait_for_string_recive = LONG_TIME_FOR_ROBOT_RESPONSE)
        {
            lock (Robot_eeprom_read_lock)
                return Get_robot_eeprom_strings_unlocked(first_string_index, last_string_index, wait_for_string_recive);
        }

        #endregion Robot EEPROM reads
    }
}
