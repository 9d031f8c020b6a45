using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Server.API
{
    /// <summary>
    /// The station's HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Copies the file to local_path. A file the server does not have leaves an empty file, which
        /// the callers read as "not found".
        /// </summary>
        public static async Task File_download(string file_url, string local_path, string user, string password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(local_path));
            using (var request = new HttpRequestMessage(HttpMethod.Get, file_url))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                try
                {
                    using (var response = await client.SendAsync(request))
                    using (var local = File.Create(local_path))
                    {
                        if (response.IsSuccessStatusCode)
                            await response.Content.CopyToAsync(local);
                    }
                }
                catch (HttpRequestException)
                {
                    File.WriteAllBytes(local_path, new byte[0]);
                }
            }
        }

        /// <summary>
        /// The file's size in bytes; 0 when the server does not have it.
        /// </summary>
        public static async Task<int> File_size(string file_url)
        {
            try
            {
                using (var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, file_url)))
                    return response.IsSuccessStatusCode ? (int)(response.Content.Headers.ContentLength ?? 0) : 0;
            }
            catch (HttpRequestException)
            {
                return 0;
            }
        }
    }
}
