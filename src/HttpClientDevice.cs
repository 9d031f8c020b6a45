/*
 * Carries robot frames over HTTP instead of a serial port, behind the same CommunicationType
 * interface. One shared instance is obtained through Instance. Update_port_parameters must run
 * before Open, because Open sends those stored values and then replaces session_id with the number
 * the server returns. A successful Open starts a background thread that polls for incoming bytes;
 * Write posts outgoing bytes, and Close posts a close request and clears is_open, which ends the
 * polling loop. Every request blocks the calling thread on .Result, bounded by the five-second
 * client timeout, and failures are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace Server.API
{
    /// <summary>
    /// The robot link through the remote-access HTTP server (HTTP_SERVER_DNS_* by server type, on
    /// HTTP_CLIENT_PORT). Open asks the server for a session with the robot serial and station;
    /// frames written are posted to the session, and the robot's bytes are pulled every
    /// pull interval into the same cyclic buffer and event as ComPort.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        /// <summary>
        /// With session 42, Write posts to the selected server name followed by
        /// ":8082/remote_access/session/42/to_robot".
        /// </summary>
        public const int HTTP_CLIENT_PORT = 8082;
        public const string HTTP_CLIENT_PATH = "/remote_access/";
        /// <summary>
        /// Indexed by http_server_type: 0 is the main server, and 1 and 2 are the backups. Any
        /// other index makes Session_url throw, and each caller catches and logs that.
        /// </summary>
        private static readonly string[] http_servers = { GlobalVariables.HTTP_SERVER_DNS_MAIN, GlobalVariables.HTTP_SERVER_DNS_BACKUP1, GlobalVariables.HTTP_SERVER_DNS_BACKUP2 };
        /// <summary>
        /// Guards only the creation of the shared instance and the binding done in Instance, not
        /// the session fields.
        /// </summary>
        private static readonly object lockObj = new object();
        private static HttpClientDevice instance;
        private readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };
        private int http_server_type = 0;
        /// <summary>
        /// Milliseconds slept between polls. The loop reads it on every pass, so a change applies
        /// to a thread that is already running.
        /// </summary>
        private int pull_data_interval = 100;
        private string robot_serial = string.Empty;
        private string station_name = string.Empty;
        private int session_id = 0;
        /// <summary>
        /// Sent as "True" or "False", the text that bool.ToString gives.
        /// </summary>
        private bool new_session = true;
        private bool is_open = false;
        private Thread pull_thread;

        /// <summary>
        /// Bind_incoming_event is called on every call, not only when the instance is first made.
        /// </summary>
        public static HttpClientDevice Instance(ref AutoResetEvent incoming_event)
        {
            lock (lockObj)
            {
                if (instance == null)
                    instance = new HttpClientDevice();
                instance.Bind_incoming_event(ref incoming_event);
                return instance;
            }
        }

        private string Session_url(string request) => http_servers[http_server_type] + ":" + HTTP_CLIENT_PORT + HTTP_CLIENT_PATH + "session/" + request;

        /// <summary>
        /// Only stores the values and always returns true; nothing is sent until the next Open.
        /// </summary>
        public override bool Update_port_parameters(string robot_serial, string station_name, int session_id, bool new_session)
        {
            this.robot_serial = robot_serial;
            this.station_name = station_name;
            this.session_id = session_id;
            this.new_session = new_session;
            return true;
        }

        /// <summary>
        /// Opens a session (the saved id is offered); the server's id is kept. An open session
        /// stays as it is.
        /// </summary>
        public override bool Open(int retries = 1, bool discard_buffers = true)
        {
            if (is_open)
                return true;
            var form = new Dictionary<string, string>
            {
                { "user", GlobalVariables.HTTP_CLIENT_USERNAME },
                { "password", GlobalVariables.HTTP_CLIENT_PASSWORD },
                { "robot_serial", robot_serial },
                { "station", station_name },
                { "session_id", session_id.ToString() },
                { "new_session", new_session.ToString() },
            };
            // retries counts attempts, so zero or less makes no request and Open returns false.
            // The loop stops at the first success.
            for (int i = 0; i < retries && !is_open; i++)
            {
                try
                {
                    using (var response = client.PostAsync(Session_url("open"), new FormUrlEncodedContent(form)).Result)
                    {
                        string answer = response.Content.ReadAsStringAsync().Result;
                        // Needs both a success status and an integer body. A body of "17" sets
                        // session_id to 17, while a success status with a non-numeric body is
                        // logged as refused.
                        if (response.IsSuccessStatusCode && int.TryParse(answer, out int id))
                        {
                            session_id = id;
                            is_open = true;
                        }
                        else
                            Manager.Add_line_to_log_file("Remote Access", "Session refused: " + answer);
                    }
                }
                catch (Exception ex)
                {
                    Manager.Add_line_to_log_file("Remote Access", "Open - " + ex.Message);
                }
            }
            if (is_open)
            {
                // Done before the pull thread starts, so nothing this session pulls can be
                // discarded here.
                if (discard_buffers)
                    Discard_in_buffer();
                // The reader takes this link's buffer up before the robot's first bytes arrive.
                Incoming_byte_auto_reset_event?.Set();
                // A new thread is made for every open, and an earlier thread sees pull_thread
                // replaced and leaves its loop. It is a background thread, so it doesn't keep the
                // process alive.
                pull_thread = new Thread(Pull_data) { IsBackground = true, Name = "Remote access pull" };
                pull_thread.Start();
            }
            return is_open;
        }

        public override bool Close(string caller)
        {
            if (!is_open)
                return true;
            // Cleared before the request, so polling and writes stop even when the close request
            // fails. Close reports true either way.
            is_open = false;
            Manager.Add_line_to_log_file("Remote Access", "Session " + session_id + " closed by " + caller);
            try
            {
                client.PostAsync(Session_url(session_id + "/close"), null).Result.Dispose();
            }
            catch (Exception ex)
            {
                Manager.Add_line_to_log_file("Remote Access", "Close - " + ex.Message);
            }
            return true;
        }

        public override bool Is_open() => is_open;

        public override void Write(byte[] data, int offset, int count)
        {
            // Data written while the session is closed is dropped without notice.
            if (!is_open)
                return;
            try
            {
                var content = new ByteArrayContent(data, offset, count);
                client.PostAsync(Session_url(session_id + "/to_robot"), content).Result.Dispose();
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Write");
            }
        }

        /// <summary>
        /// Pulls the robot's bytes from the server every pull interval while the session is open;
        /// a later session's thread takes over.
        /// </summary>
        private void Pull_data()
        {
            // Both checks matter. is_open ends polling after Close, and the thread check stops an
            // older thread that slept through a Close and a new Open from polling alongside the
            // new one.
            while (is_open && pull_thread == Thread.CurrentThread)
            {
                try
                {
                    byte[] data = client.GetByteArrayAsync(Session_url(session_id + "/from_robot")).Result;
                    // An empty reply means nothing is waiting, so the buffer and the event are
                    // left untouched.
                    if (data.Length > 0)
                        Add_received_bytes(data, data.Length);
                }
                catch (Exception ex)
                {
                    Manager.Add_line_to_log_file("Remote Access", "Pull - " + ex.Message);
                }
                // Sleeps after failures too, so a failing server is retried at the same pace. One
                // pass can take up to the five-second timeout plus the interval.
                Thread.Sleep(pull_data_interval);
            }
        }

        public int Get_http_server_type() => http_server_type;
        public int Get_Session_id() => session_id;

        /// <summary>
        /// -1 leaves a value unchanged.
        /// </summary>
        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval)
        {
            // Set_client_setting(-1, -1, 250) changes only the poll interval, to 250 ms. A new
            // server type also sends the running session's later requests to that server, still
            // with the same session id.
            if (http_server_type != -1) this.http_server_type = http_server_type;
            if (robot_get_configuration_wait_time != -1) Robot_get_configuration_wait_time = robot_get_configuration_wait_time;
            if (pull_data_interval != -1) this.pull_data_interval = pull_data_interval;
        }
    }
}
