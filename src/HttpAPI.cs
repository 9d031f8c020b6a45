using System;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// The station's HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        public static Task File_download(string file_url, string local_path, string user, string password) => throw new NotImplementedException();
        public static Task<int> File_size(string file_url) => throw new NotImplementedException();
    }
}
