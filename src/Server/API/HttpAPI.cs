using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Server
{
    /// <summary>
    /// File transfer from the HTTP file server.
    /// </summary>
    public static class HttpAPI
    {
        /// <summary>
        /// Downloads url to local_path with the given credentials; download_completed (may be null)
        /// is called when the download ends.
        /// </summary>
        public static Task File_download(string url, string local_path, string user_name, string password, AsyncCompletedEventHandler download_completed)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Size in bytes of the file at url.
        /// </summary>
        public static Task<int> File_size(string url)
        {
            throw new NotImplementedException();
        }
    }
}
