using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Server.Events;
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
        /// Files of the folder itself (sub-folders left out), paths relative to it.
        /// </summary>
        public List<FtpFileInfoType> Get_info_files(string folder_url)
        {
            return List_folder(folder_url, "", false);
        }

        /// <summary>
        /// Files of the folder and of all its sub-folders, paths relative to it ("sub/name").
        /// </summary>
        public List<FtpFileInfoType> Get_all_files(string folder_url)
        {
            return List_folder(folder_url, "", true);
        }

        /// <summary>
        /// Size in bytes of the remote file, 0 when it cannot be read.
        /// </summary>
        public int File_size(string remote_file_path)
        {
            try
            {
                using (FtpWebResponse response = Request(remote_file_path, WebRequestMethods.Ftp.GetFileSize))
                {
                    return (int)response.ContentLength;
                }
            }
            catch (WebException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Downloads the remote file to local_file_path, publishing the progress against
        /// expected_size when show_progress. A failed download leaves what arrived.
        /// </summary>
        public void File_download(string remote_file_path, string local_file_path, bool show_progress, int expected_size)
        {
            using (FileStream file = new FileStream(local_file_path, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    using (FtpWebResponse response = Request(remote_file_path, WebRequestMethods.Ftp.DownloadFile))
                    using (Stream body = response.GetResponseStream())
                    {
                        byte[] buffer = new byte[65536];
                        int read;
                        while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, read);
                            if (show_progress && expected_size > 0)
                                Manager.Publish(new UpdateProgressBarEvent(ProcesState.file_download, 100.0 * file.Length / expected_size, "Download burning file"), false);
                        }
                    }
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                }
            }
        }

        /// <summary>
        /// The files under folder_url + prefix; sub-folders (LIST lines starting with 'd') are
        /// entered when recursive. Times and sizes are the server's (MDTM, LIST).
        /// </summary>
        private List<FtpFileInfoType> List_folder(string folder_url, string prefix, bool recursive)
        {
            List<FtpFileInfoType> files = new List<FtpFileInfoType>();
            List<string> lines = new List<string>();
            using (FtpWebResponse response = Request(folder_url + prefix, WebRequestMethods.Ftp.ListDirectoryDetails))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lines.Add(line);
            }

            foreach (string line in lines)
            {
                // perms links owner group size month day time-or-year name
                string[] fields = line.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 9 || fields[8] == "." || fields[8] == "..")
                    continue;
                string path = prefix + fields[8];
                if (fields[0].StartsWith("d"))
                {
                    if (recursive)
                        files.AddRange(List_folder(folder_url, path + "/", true));
                    continue;
                }
                using (FtpWebResponse response = Request(folder_url + path, WebRequestMethods.Ftp.GetDateTimestamp))
                {
                    files.Add(new FtpFileInfoType(path, response.LastModified, long.Parse(fields[4])));
                }
            }
            return files;
        }

        private FtpWebResponse Request(string url, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = new NetworkCredential(User_name, Password);
            request.UsePassive = true;
            request.UseBinary = true;
            return (FtpWebResponse)request.GetResponse();
        }
    }
}
