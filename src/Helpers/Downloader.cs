using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Ax5Helpers
{
    public delegate void DownloadProgressHandler(object sender, long position, long total, string status);

    /// <summary>
    /// Downloads one URL into the workspace as "&lt;name&gt;.part", then moves it into the target
    /// folder, replacing any file of the same name.
    /// </summary>
    public class Downloader
    {
        private readonly string _workspace;

        public int ProgressTrigger { get; set; }
        public int BufferLength { get; set; }

        public event EventHandler<string> OnStart;
        public event DownloadProgressHandler OnProgress;
        public event EventHandler<string> OnDone;

        public Downloader(string workspace)
        {
            _workspace = workspace;
        }

        public Task Download(string url, string folder) => Task.Run(() =>
        {
            LogHelp.Debug("Downloader.Download()");
            OnStart?.Invoke(this, url);
            var name = Path.GetFileName(new Uri(url).LocalPath);
            var partial = Path.Combine(_workspace, name + ".part");

            using (var response = WebRequest.CreateHttp(url).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(partial))
            {
                // ContentLength is -1 when the server sends no length, so the status total then
                // shows 0 KB.
                var total = response.ContentLength;
                // BufferLength must be above zero; with a zero-length buffer Read returns 0 and
                // the loop ends with an empty file.
                var buffer = new byte[BufferLength];
                long position = 0, reported = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    position += read;
                    // Reports fire only after ProgressTrigger more bytes; with a trigger of 100000
                    // and full 5120-byte reads, the first comes at 102400.
                    if (position - reported < ProgressTrigger) continue;
                    reported = position;
                    OnProgress?.Invoke(this, position, total, $"{position / 1024} / {total / 1024} KB");
                }
            }

            var path = Path.Combine(folder, name);
            // File.Move throws if the destination exists, so an earlier copy is deleted first.
            if (File.Exists(path))
                File.Delete(path);
            File.Move(partial, path);
            OnDone?.Invoke(this, path);
            LogHelp.Debug("\\Downloader.Download");
        });
    }
}
