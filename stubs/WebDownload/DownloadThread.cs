// Stand-in for RJH.Utils.WebDownload, the downloader that the Update program was written against,
// which is not here. It holds only the members that Update's MainWindow uses.
using System.IO;
using System.Net;

namespace RJH.Utils.WebDownload
{
    public delegate void DownloadProgressHandler(int bytesSoFar, int totalBytes);

    public delegate void DownloadCompleteHandler(byte[] dataDownloaded);

    public class DownloadThread
    {
        public string DownloadUrl;

        public event DownloadProgressHandler ProgressCallback;
        public event DownloadCompleteHandler CompleteCallback;

        private WebRequest request;
        private volatile bool aborted;

        /// <summary>
        /// Downloads DownloadUrl in chunks, reporting progress after each, then hands over the
        /// whole body. A failed or aborted download completes nothing.
        /// </summary>
        public void Download()
        {
            try
            {
                request = WebRequest.Create(DownloadUrl);
                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    MemoryStream data = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    int read;
                    while (!aborted && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        if (ProgressCallback != null)
                            ProgressCallback((int)data.Length, (int)response.ContentLength);
                    }
                    if (!aborted && CompleteCallback != null)
                        CompleteCallback(data.ToArray());
                }
            }
            catch
            {
            }
        }

        public void Abort()
        {
            aborted = true;
            if (request != null)
                request.Abort();
        }
    }
}
