using System;
using System.Collections.Generic;
using static Server.GlobalVariables;

namespace Server.API
{
    /// <summary>
    /// File listing and transfer on the FTP file server.
    /// </summary>
    public class FtpAPI
    {
        private readonly string User_name;
        private readonly string Password;

        public FtpAPI(string user_name, string password)
        {
            User_name = user_name;
            Password = password;
        }

        /// <summary>
        /// Entries of the folder itself (files and sub-folders), paths relative to it.
        /// </summary>
        public List<FtpFileInfoType> Get_info_files(string folder_url)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Files of the folder and of all its sub-folders, paths relative to it.
        /// </summary>
        public List<FtpFileInfoType> Get_all_files(string folder_url)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Size in bytes of the remote file, 0 when it cannot be read.
        /// </summary>
        public int File_size(string remote_file_path)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Downloads the remote file to local_file_path, reporting progress against expected_size.
        /// </summary>
        public void File_download(string remote_file_path, string local_file_path, bool show_progress, int expected_size)
        {
            throw new NotImplementedException();
        }
    }
}
