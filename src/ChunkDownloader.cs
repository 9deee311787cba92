using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PantheonLauncher.Properties;

namespace PantheonLauncher
{
    /// <summary>
    /// Downloads queued chunks in parallel, up to Settings.Default.MaxThreads at a time. Chunk i of
    /// a URL is the blob URL + "." + i; an empty URL means the file history's VersionPath under the
    /// blob prefix. The patchers call Tick about every 100 ms and wait until every chunk is in
    /// completed; a failed chunk is queued again, so none is dropped.
    /// </summary>
    public class ChunkDownloader
    {
        public class ChunkInfo
        {
            public FileDownloader owner;
            public Globals.VersionFileHistory fileData;
            public string savePath;
            public string fullSavePath;
            public int patchIndex;
            public int chunk;
            public uint hash;
            public string url;
            public bool IgnoreCompression;
        }

        public static ConcurrentQueue<ChunkInfo> inQueue = new ConcurrentQueue<ChunkInfo>();
        public static ConcurrentDictionary<ChunkInfo, Task<bool>> tasks = new ConcurrentDictionary<ChunkInfo, Task<bool>>();
        public static ConcurrentDictionary<ChunkInfo, bool> busy = new ConcurrentDictionary<ChunkInfo, bool>();
        public static ConcurrentQueue<ChunkInfo> completed = new ConcurrentQueue<ChunkInfo>();

        /// <summary>
        /// Bytes received since the patchers last read and reset it for the data rate.
        /// </summary>
        public static long DownloadedBytes = 0;

        public static void ResetAll()
        {
            while (inQueue.TryDequeue(out _)) { }
            while (completed.TryDequeue(out _)) { }
            tasks.Clear();
            busy.Clear();
            DownloadedBytes = 0;
        }

        /// <summary>
        /// Only queues the chunk, so the caller can still set IgnoreCompression on the entry
        /// before the next Tick starts it.
        /// </summary>
        public static ChunkInfo AddDownload(FileDownloader owner, Globals.VersionFileHistory fileData, string savePath, string fullSavePath, int patchIndex, int chunk, uint hash, string url)
        {
            ChunkInfo info = new ChunkInfo()
            {
                owner = owner,
                fileData = fileData,
                savePath = savePath,
                fullSavePath = fullSavePath,
                patchIndex = patchIndex,
                chunk = chunk,
                hash = hash,
                url = url
            };

            inQueue.Enqueue(info);

            return info;
        }

        public static void Tick()
        {
            foreach (var pair in tasks)
            {
                if (!pair.Value.IsCompleted)
                {
                    continue;
                }

                tasks.TryRemove(pair.Key, out _);
                busy.TryRemove(pair.Key, out _);

                if (pair.Value.Result)
                {
                    completed.Enqueue(pair.Key);

                    // The owner waits there until every queue is empty, so it gets a thread of its
                    // own rather than a counted task.
                    if (pair.Key.owner != null)
                    {
                        new Thread(() => pair.Key.owner.OnPatchSegmentDownloaded(pair.Key)) { IsBackground = true }.Start();
                    }
                }
            }

            while (!Globals.ABORT && busy.Count < Settings.Default.MaxThreads && inQueue.TryDequeue(out ChunkInfo next))
            {
                busy[next] = true;
                tasks[next] = Task.Run(() => Download(next));
            }
        }

        /// <summary>
        /// True when the chunk is saved, checked and uncompressed. On failure the chunk is queued
        /// again after a second, unless Globals.ABORT is set.
        /// </summary>
        private static bool Download(ChunkInfo info)
        {
            string url = (string.IsNullOrEmpty(info.url) ? Globals.GetTargetBlobPrefix() + info.fileData.VersionPath : info.url) + "." + info.chunk;

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(info.fullSavePath));

                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(info.fullSavePath))
                {
                    long total = Math.Max(1, response.ContentLength);
                    long received = 0;
                    byte[] buffer = new byte[65536];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (Globals.ABORT)
                        {
                            return false;
                        }

                        output.Write(buffer, 0, read);
                        received += read;
                        Interlocked.Add(ref DownloadedBytes, read);
                        info.owner?.OnUpdateChunkProgress(info, (float)received / total);
                    }
                }

                if (info.hash != 0 && FileDownloader.GetFileHash(info.fullSavePath) != info.hash)
                {
                    throw new InvalidDataException("Hash check failed for " + url);
                }

                if (!info.IgnoreCompression)
                {
                    using (FileStream input = File.OpenRead(info.fullSavePath))
                    using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
                    using (FileStream output = File.Create(info.fullSavePath + ".uncompressed"))
                    {
                        gzip.CopyTo(output);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                if (Globals.ABORT)
                {
                    return false;
                }

                Console.WriteLine("Error downloading " + url + ": " + e.Message);
                Thread.Sleep(1000);
                inQueue.Enqueue(info);

                return false;
            }
        }
    }
}
