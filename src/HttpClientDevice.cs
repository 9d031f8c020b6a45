using System;
using System.Threading;

namespace Server.API
{
    /// <summary>
    /// The robot link through the remote-access HTTP server.
    /// </summary>
    public class HttpClientDevice : CommunicationType
    {
        public static HttpClientDevice Instance(ref AutoResetEvent incoming_event)
        {
            throw new NotImplementedException();
        }

        public override bool Open(int retries = 1, bool discard_buffers = true) => throw new NotImplementedException();
        public override bool Close(string caller) => throw new NotImplementedException();
        public override bool Is_open() => false;
        public override void Write(byte[] data, int offset, int count) => throw new NotImplementedException();
        public int Get_http_server_type() => throw new NotImplementedException();
        public int Get_Session_id() => throw new NotImplementedException();
        public void Set_client_setting(int http_server_type, int robot_get_configuration_wait_time, int pull_data_interval) => throw new NotImplementedException();
    }
}
