using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PantheonLauncher
{
    /// <summary>
    /// Verifies and repairs an installed build file by file: every file that the game folder lacks,
    /// or whose hash differs from the build's manifest, gets a FileDownloader, which applies the
    /// file's deltas, from its full source when no history entry matches.
    /// </summary>
    public class Win_Patcher
    {
        private CircularProgressBar.CircularProgressBar progressBar;
        private Label statusLabel;
        private Label toGo;
        private int filesDone;
        private int filesTotal;

        public void Run(Globals.VersionManifest2 local, string latestVersion, CircularProgressBar.CircularProgressBar progressBar, Label statusLabel, Label dataRate, Label toGo, Action onDone)
        {
            this.progressBar = progressBar;
            this.statusLabel = statusLabel;
            this.toGo = toGo;

            // Runs on a thread pool thread and returns at once, like Win_PatchNew.Run.
            Task.Run(() =>
            {
                string versionRequest = Globals.GetWebRequest(Globals.GetTargetBlobPrefix() + latestVersion + "/manifest2.txt", 4, false);

                Globals.VersionManifest2 remote = string.IsNullOrEmpty(versionRequest) ? null : JsonConvert.DeserializeObject<Globals.VersionManifest2>(versionRequest);

                if (remote == null)
                {
                    Console.WriteLine(latestVersion + " file manifest not available.");

                    onDone();
                    return;
                }

                Globals.FATAL_ERROR = false;
                ChunkDownloader.ResetAll();
                FileDownloader.ResetAll();

                statusLabel.UpdateTextThreadSafe("Repairing files...");

                List<FileDownloader> downloaders = new List<FileDownloader>();

                // Local files by path with '/', any case; the first of paths that differ only in case.
                Dictionary<string, Globals.VersionFileData> localFiles = local.Files
                    .GroupBy(o => o.FilePath.Replace('\\', '/'), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

                foreach (Globals.VersionFileData remoteFile in remote.Files)
                {
                    localFiles.TryGetValue(remoteFile.FilePath.Replace('\\', '/'), out Globals.VersionFileData localFile);

                    // An absent file has hash 0, which matches no history entry.
                    if (localFile == null || localFile.Hash != remoteFile.Hash)
                    {
                        downloaders.Add(new FileDownloader(this, localFile?.Hash ?? 0, remoteFile));
                    }
                }

                filesDone = 0;
                filesTotal = downloaders.Count;

                foreach (FileDownloader downloader in downloaders)
                {
                    downloader.Prime(false);
                }

                DateTime dataRateUpdate = DateTime.Now;

                while (!Globals.ABORT && (filesDone < filesTotal || ChunkDownloader.inQueue.Count > 0 || ChunkDownloader.tasks.Count > 0 || ChunkDownloader.busy.Count > 0))
                {
                    ChunkDownloader.Tick();

                    // DownloadedBytes holds about two seconds of data here, as in Win_PatchNew.
                    if (DateTime.Now > dataRateUpdate)
                    {
                        Win_PatchNew.UpdateDataRate(dataRate);
                        ChunkDownloader.DownloadedBytes = 0;
                        dataRateUpdate = DateTime.Now.AddSeconds(2.0d);
                    }

                    Thread.Sleep(100);
                }

                Win_PatchNew.ClearDataRate(dataRate);

                onDone();
            }).ConfigureAwait(false);
        }

        public void OnFileUpdated(FileDownloader file, float progress, int stage, int index, int total)
        {
            string step = stage == 1 ? $"Patching {index}/{total}" : "Checking hash";

            statusLabel.UpdateTextThreadSafe($"{System.IO.Path.GetFileName(file.GetRemote().FilePath)}: {step}");
        }

        public void OnFileDownloaded(FileDownloader file)
        {
            int done = Interlocked.Increment(ref filesDone);

            toGo.UpdateTextThreadSafe($"{done}/{filesTotal} files");

            Win_PatchNew.UpdateProgressBar(progressBar, done, filesTotal);
        }
    }
}
