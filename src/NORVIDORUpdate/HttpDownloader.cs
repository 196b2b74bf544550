using System;
using System.IO;
using System.Net;

namespace GalleDex.NORVIDORUpdate
{
    /// <summary>
    /// Reports the bytes of the current file received so far
    /// </summary>
    public delegate void deDownloadEvent(object sender, double e);

    public class HttpDownloader
    {
        #region Variables
        /// <summary>
        /// Raised after each block read, with the running byte count of the file
        /// </summary>
        public event deDownloadEvent DownloadEvent;
        #endregion Variables

        #region Methods
        /// <summary>
        /// Downloads url over HTTP into localFile, replacing what is there
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="url"></param>
        public void GetServerFile(string localFile, string url)
        {
            WebRequest request = WebRequest.Create(new Uri(url));
            using (WebResponse response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(localFile, FileMode.Create, FileAccess.Write))
            {
                byte[] buffer = new byte[8192];
                double total = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    total += read;
                    if (DownloadEvent != null)
                        DownloadEvent(this, total);
                }
            }
        }
        #endregion Methods
    }
}
