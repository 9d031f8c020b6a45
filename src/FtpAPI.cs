using System;
using System.Collections.Generic;

namespace Server.API
{
    /// <summary>
    /// The station's FTP file server.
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

        public List<GlobalVariables.FtpFileInfoType> Get_info_files(string folder_url) => throw new NotImplementedException();
        public List<GlobalVariables.FtpFileInfoType> Get_all_files(string folder_url) => throw new NotImplementedException();
        public int File_size(string file_url) => throw new NotImplementedException();
        public void File_download(string file_url, string local_path, bool overwrite, int file_size) => throw new NotImplementedException();
    }
}
