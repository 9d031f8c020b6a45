using System;
using System.Threading;

namespace Server
{
    public static partial class Manager
    {
        #region Background tasks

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
                    Robot_background_thread_pause_event.WaitOne(renew ? RENEW_COMMUNICATION_TIME_INTERVAL : Timeout.Infinite);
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
                    // The pause event is created set; this first pass is the start-up run.
                    Robot_background_thread_pause_event.Reset();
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
                    // The first pass connects to the servers; later passes retry while there is
                    // neither network nor a local database.
                    if (Renew_communication_retry == 0 || (!Network_connection && !Work_offline && Renew_communication_retry <= RENEW_COMMUNICATION_RETRY_MAX))
                    {
                        Renew_communication_retry++;
                        Check_network_connection();
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Background tasks
    }
}
