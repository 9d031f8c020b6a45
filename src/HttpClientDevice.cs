using System.Threading;

namespace Server.API
{
    /// <summary>
    /// The robot link through the remote-access HTTP server. The session with the server is not
    /// implemented yet: no session opens, so Remote_access reports the failure and goes back to the
    /// serial port.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        private static readonly object lockObj = new object();
        private static HttpClientDevice instance;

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

        public override bool Open(int retries = 1, bool discard_buffers = true) => false;
        public override bool Close(string caller) => true;
        public override bool Is_open() => false;
        public override void Write(byte[] data, int offset, int count) { }
        public int Get_http_server_type() => 0;
        public int Get_Session_id() => 0;
        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval) { }
    }
}
