/*
 * Downloads a file over HTTP into memory, reports progress after each chunk, and saves the bytes
 * through DataFile.SaveFileBytes. The saved name is taken from the Content-Disposition header,
 * while the progress name is the last segment of the link. The result code is 0 on success, 404
 * when an error message contains "404", and 1 for any other failure.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.IO;

namespace Velbera.Droid
{
    public class WebSupport
    {
        public WebSupport()
        {
        }

		public static async Task<Int32> CreateDownloadTask(string LinkToDownload, IProgress<DownloadBytesProgress> progessReporter)
        {
            try
            {
                var fileName = new DirectoryInfo(LinkToDownload).Name;
                int bytesReceived = 0;

                using (System.Net.WebClient webClient = new WebClient())
                {
                    using (Stream stream = await webClient.OpenReadTaskAsync(LinkToDownload))
                    {
                        using (var ms = new MemoryStream())
                        {
                            byte[] buffer = new byte[5 * 1024]; // 5KB chunk
                            int bytesSize;
                            // A missing Content-Length header converts to 0, so TotalBytes is 0 in
                            // every progress report.
                            int totalBytes = Convert.ToInt32(webClient.ResponseHeaders["Content-Length"]);

                            while ((bytesSize = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, bytesSize);
                                bytesReceived += bytesSize;

                                if (progessReporter != null)
                                    progessReporter.Report(new DownloadBytesProgress(fileName, bytesReceived, totalBytes));
                            }

                            // Takes the text after the first '=' as the file name. For example,
                            // "attachment; filename=base.zip" gives base.zip, and quotes around
                            // the name are kept. A missing header throws here and makes the method
                            // return 1.
                            DataFile.SaveFileBytes(webClient.ResponseHeaders["Content-Disposition"].Split('=')[1], ms.ToArray());
                            await Task.Yield();
                        }

 
                        return 0;
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("404"))
                    return 404;
                return 1;
            }
        }
    }

	public class DownloadBytesProgress
	{
		public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
		{
			Filename = fileName;
			BytesReceived = bytesReceived;
			TotalBytes = totalBytes;
		}

		public int TotalBytes { get; private set; }

		public int BytesReceived { get; private set; }

		/// <summary>
		/// A fraction, not a percent. For example, 2560 of 10240 bytes gives 0.25.
		/// </summary>
		public float PercentComplete
		{
			get { return (float)BytesReceived / TotalBytes; }
		}

		public string Filename { get; private set; }

		/// <summary>
		/// True only when the received count is exactly equal to the reported total.
		/// </summary>
		public bool IsFinished { get { return BytesReceived == TotalBytes; } }
	}
}
