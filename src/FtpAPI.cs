using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace Server.API
{
    /// <summary>
    /// The station's FTP file server (FtpWebRequest). Paths in the lists are relative to the folder
    /// asked for; the dates are the server's modification times.
    /// </summary>
    public class FtpAPI
    {
        private readonly string user;
        private readonly string password;

        public FtpAPI(string user, string password)
        {
            this.user = user;
            this.password = password;
        }

        /// <summary>
        /// The files directly in the folder (folders left out).
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_info_files(string folder_url)
        {
            return List_details(folder_url).Where(entry => !entry.Is_folder).Select(entry => entry.File).ToList();
        }

        /// <summary>
        /// The files in the folder and its subfolders, with paths like "sub/name".
        /// </summary>
        public List<GlobalVariables.FtpFileInfoType> Get_all_files(string folder_url)
        {
            var files = new List<GlobalVariables.FtpFileInfoType>();
            try
            {
                foreach (var entry in List_details(folder_url))
                {
                    if (!entry.Is_folder)
                        files.Add(entry.File);
                    else
                        files.AddRange(Get_all_files(folder_url.TrimEnd('/') + "/" + entry.File.Path + "/").Select(f => new GlobalVariables.FtpFileInfoType(entry.File.Path + "/" + f.Path, f.Date_time, f.Size)));
                }
            }
            catch (Exception ex)
            {
                Manager.Catch_exception(ex, "Get_all_files");
            }
            return files;
        }

        /// <summary>
        /// The file's size in bytes; 0 when it is not on the server.
        /// </summary>
        public int File_size(string file_url)
        {
            try
            {
                string name = Uri.UnescapeDataString(file_url.TrimEnd('/').Split('/').Last());
                var entry = List_details(file_url.Substring(0, file_url.TrimEnd('/').LastIndexOf('/') + 1)).FirstOrDefault(e => !e.Is_folder && e.File.Path == name);
                return entry == null ? 0 : (int)entry.File.Size;
            }
            catch (WebException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Copies the file to local_path, replacing what is there when overwrite is set.
        /// </summary>
        public void File_download(string file_url, string local_path, bool overwrite, int file_size)
        {
            if (!overwrite && File.Exists(local_path))
                return;
            using (var response = Request(file_url, WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (var remote = response.GetResponseStream())
            using (var local = File.Create(local_path))
                remote.CopyTo(local);
        }

        private FtpWebRequest Request(string url, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = new NetworkCredential(user, password);
            request.UsePassive = true;
            return request;
        }

        private class Entry
        {
            public bool Is_folder;
            public GlobalVariables.FtpFileInfoType File;
        }

        /// <summary>
        /// The folder's listing in the Unix "ls -l" form FTP servers give: kind and rights, links,
        /// owner, group, size, month, day, time or year, name.
        /// </summary>
        private List<Entry> List_details(string folder_url)
        {
            var entries = new List<Entry>();
            using (var response = Request(folder_url, WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                foreach (string line in reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] fields = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                    if (fields.Length < 9)
                        continue;
                    string when = fields[5] + " " + fields[6] + " " + fields[7];
                    DateTime date_time = fields[7].Contains(":")
                        ? DateTime.ParseExact(when + " " + DateTime.Now.Year, "MMM d HH:mm yyyy", CultureInfo.InvariantCulture)
                        : DateTime.ParseExact(when, "MMM d yyyy", CultureInfo.InvariantCulture);
                    if (date_time > DateTime.Now.AddDays(1))
                        date_time = date_time.AddYears(-1);
                    entries.Add(new Entry { Is_folder = line.StartsWith("d"), File = new GlobalVariables.FtpFileInfoType(fields[8], date_time, long.Parse(fields[4])) });
                }
            }
            return entries;
        }
    }
}
