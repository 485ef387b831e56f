using System;
using System.ComponentModel;
using System.IO;
using System.Net;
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
        /// is called when the download ends, with the error if it failed. The task does not fail:
        /// after a failed download local_path is empty.
        /// </summary>
        public static async Task File_download(string url, string local_path, string user_name, string password, AsyncCompletedEventHandler download_completed)
        {
            Exception error = null;
            using (FileStream file = new FileStream(local_path, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Credentials = new NetworkCredential(user_name, password);
                    using (WebResponse response = await request.GetResponseAsync())
                    using (Stream body = response.GetResponseStream())
                    {
                        await body.CopyToAsync(file);
                    }
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                    error = e;
                    file.SetLength(0);
                }
            }
            download_completed?.Invoke(null, new AsyncCompletedEventArgs(error, false, null));
        }

        /// <summary>
        /// Size in bytes of the file at url.
        /// </summary>
        public static async Task<int> File_size(string url)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "HEAD";
            using (WebResponse response = await request.GetResponseAsync())
            {
                return (int)response.ContentLength;
            }
        }
    }
}
