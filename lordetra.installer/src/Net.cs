/*
 * Downloads one file for an install task and blocks until the download ends. Any existing file at
 * the destination is deleted, or moved to a random name in the same folder when it is busy. The
 * WebClient download runs asynchronously, while the calling thread waits on a ManualResetEvent set
 * by the completion handler. Afterwards .tmp files in the destination folder are removed, and the
 * result is either added to SizeCounter or thrown as InstallDownloadException. GetUrl resolves a
 * content path against Config.Bootstrap.
 */
using lordetra.services.Logs;
using lordetra.installer.Exceptions;
using lordetra.installer.Tasks;
using System.IO;
using System.Net;
using System;
using System.Threading;

namespace lordetra.installer
{
    internal static class Net
    {
        private static readonly LoggerScope log = new("NET");


        public static bool Download(string title, string url, string destination, Action<string, int>? progress, InstallTask parent)
        {
            log.Info("Process: " + url);
            Exception? result = null;
            ManualResetEvent complete = new ManualResetEvent(false);
            WebClient wc = new();


            // Filled from the first progress event, then reused so the size text stays fixed.
            string size = "";
            // Whole seconds.
            long start = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
            long downsize = 0;

            if (File.Exists(destination))
            {
                log.Info("Destination file exists: " + destination);

                try
                {
                    File.Delete(destination);
                    log.Success("Deleted successfully");
                }
                catch
                {
                    var dest = Path.GetDirectoryName(destination);
                    // The random name in the same folder frees the destination path while the busy
                    // file stays where it is.
                    dest = Path.Combine(dest, Path.GetRandomFileName());

                    log.Warning("File busy. Try to move to: " + dest);

                    try
                    {
                        File.Move(destination, dest);
                    }
                    catch(Exception e)
                    {
                        throw new InstallDownloadException("Ошибка нет доступа к файлу " + destination + ". Закройте все приложения использующие файл и повторите попытку.", e);
                    }
                }
            }

            wc.DownloadProgressChanged += (sender, args) =>
            {
                // Cancellation is only noticed when a progress event arrives.
                if (parent.IsCanceled) wc.CancelAsync();

                if (size == "")
                    size = Utils.GetSize(args.TotalBytesToReceive);

                // Holds the total expected size, not the bytes received so far; this is the value
                // passed to SizeCounter.
                downsize = args.TotalBytesToReceive;

                var end = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
                var speed = "";

                // Average rate in bits per second since start, skipped during the first second to
                // avoid dividing by zero; 5,000,000 bytes after 4 seconds gives 10,000,000.
                if ((end - start) > 0)
                    speed = ", " + Utils.GetSpeed((args.BytesReceived * 8) / (end - start));

                // UI failures are ignored so they cannot interrupt the download.
                try
                {
                    UI.Invoke(() =>
                    {
                        progress?.Invoke($"Загрузка {title} ({size}{speed})", args.ProgressPercentage);
                    });
                }
                catch { }
            };

            wc.DownloadFileCompleted += (sender, args) =>
            {
                result = args.Error;
                complete.Set();
            };

            wc.DownloadFileAsync(new Uri(url), destination);

            // The calling thread blocks here until DownloadFileCompleted sets the event.
            complete.WaitOne();
            complete.Close();

            // Removes every .tmp file in the destination folder, not just this download's; files
            // that cannot be deleted are left in place.
            var files = Directory.GetFiles(Path.GetDirectoryName(destination), "*.tmp");
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                    log.Info("Removed temporal file: " + file);
                }
                catch {  }

            }


            // A successful download returns true; every failure throws, so false is never
            // returned.
            if (result == null)
            {
                SizeCounter.Append(downsize);
                return true;
            }

            throw new InstallDownloadException("Ошибка загрузки [" + url + "]: " + result.Message, result);
        }

        /// <summary>
        /// After %cdn% is replaced, a result starting with "http" (any case) is returned as it is.
        /// Otherwise the original url is appended to Bootstrap plus "content/", so with Bootstrap
        /// "B" the url "/a/b.zip" becomes "B/content/a/b.zip".
        /// </summary>
        public static string GetUrl(string url)
        {
            var u =  url.Replace("%cdn%", Config.Bootstrap);

            if (u.ToLower().StartsWith("http"))
                return u;

            var @base = Config.Bootstrap;

            if (!@base.EndsWith("/"))
                @base += "/";
            @base += "content/";

            if (url.StartsWith("/"))
                @base += url[1..];
            else
                @base += url;

            return @base;
        }
    }
}
