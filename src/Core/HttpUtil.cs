using System;
using System.IO;
using System.Net;

namespace FMRadio.Core
{
    public static class HttpUtil
    {
        public delegate void AsyncHttpDownloadCallback(string path, bool succeeded);
        private delegate bool HttpDownloadDelegate(string url, string path);

        /// <summary>
        /// Starts the download on a pool thread and returns. The callback, when given, runs when it
        /// ends.
        /// </summary>
        public static void AsyncHttpDownload(string url, string path, AsyncHttpDownloadCallback callback)
        {
            HttpDownloadDelegate d = new HttpDownloadDelegate(HttpDownload);
            d.BeginInvoke(url, path, delegate (IAsyncResult ar)
            {
                bool succeeded = d.EndInvoke(ar);
                if (callback != null)
                {
                    callback(path, succeeded);
                }
            }, null);
        }

        /// <summary>
        /// The file is written beside path and moved there once complete, so a file under path is
        /// always whole. A failure leaves nothing and returns false.
        /// </summary>
        public static bool HttpDownload(string url, string path)
        {
            string partPath = path + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, partPath);
                }
                File.Delete(path);
                File.Move(partPath, path);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(partPath);
                }
                catch (Exception) { }
                return false;
            }
        }
    }
}
