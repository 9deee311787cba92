/*
 * Brings one game file up to the latest remote version. It downloads a chain of patches in
 * segments, joins them and applies them in order. Prime chooses the patches from the file's
 * history and the local hash, checks that the file's path stays inside both the game and temp
 * folders, and queues every segment with ChunkDownloader. Each finished segment calls
 * OnPatchSegmentDownloaded; the call that empties the pending set joins the segments, applies the
 * patches to a working copy with FastRsync and checks the final hash. The result replaces the
 * installed file, and the patcher is told through OnFileDownloaded, also after a fatal error.
 */
using FastRsync.Delta;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.HashFunction.xxHash;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PantheonLauncher
{
    public class FileDownloader
    {
        /// <summary>
        /// Counts downloaders made since the last ResetAll: each constructor adds one.
        /// </summary>
        public static int TotalFiles = 0;
        public static long DownloadRate = 0;
        public static long TotalDeltasToGo = 0;

        /// <summary>
        /// Prints a file's FastRsync progress to the console in steps of ten percent, starting over
        /// at each new operation type.
        /// </summary>
        public class ConsoleProgressReporter : IProgress<FastRsync.Diagnostics.ProgressReport>
        {
            private FastRsync.Diagnostics.ProgressOperationType currentOperation;
            private int progressPercentage;
            public string FilePath;

            public void Report(FastRsync.Diagnostics.ProgressReport progress)
            {
                // Rounds the position to a whole percent: 456 of 1000 gives 45.6 + 0.5 = 46.1,
                // truncated to 46.
                int p = (int)((double)progress.CurrentPosition / progress.Total * 100d + .5);

                if (currentOperation != progress.Operation)
                {
                    // -1 matches no percentage, so the next multiple of ten, such as 0%, prints
                    // even if the last operation ended on that value.
                    progressPercentage = -1;
                    currentOperation = progress.Operation;
                }

                // Only multiples of ten that differ from the last printed value are shown, so 46
                // prints nothing and 50 prints once.
                if (progressPercentage != p && (p % 10) == 0)
                {
                    progressPercentage = p;

                    Console.WriteLine(string.Format("[{0}] {1}: {2}%", System.IO.Path.GetFileName(FilePath), currentOperation, p));
                }
            }
        }

        /// <summary>
        /// Zeroes the static counters shared by all downloaders.
        /// </summary>
        public static void ResetAll()
        {
            TotalDeltasToGo = 0;
            TotalFiles = 0;
            DownloadRate = 0;
        }

        /// <summary>
        /// Game file path relative to Globals.AppPath, taken from the remote data in Prime; the
        /// same relative path names the working files under Globals.TempPath.
        /// </summary>
        private string savePath;
        private string postSuffix;

        private Globals.VersionFileData remoteData;
        /// <summary>
        /// Hash of the installed file, compared with each history entry's hash to find where
        /// patching starts.
        /// </summary>
        private uint localHash;

        /// <summary>
        /// Set by the one callback that goes on to join and patch, so later callbacks return at
        /// once; Prime clears it.
        /// </summary>
        private bool LockFile = false;
        /// <summary>
        /// Patches to apply in order, oldest first; the first may be a full source marked bSource.
        /// Its indexes name the segment and joined files.
        /// </summary>
        private List<Globals.VersionFileHistory> deltasToDownload = new List<Globals.VersionFileHistory>();

        /// <summary>
        /// Chunks queued but not yet reported done, keyed by the ChunkInfo that
        /// ChunkDownloader.AddDownload returns; the instance is also the lock object in
        /// OnPatchSegmentDownloaded.
        /// </summary>
        private ConcurrentDictionary<ChunkDownloader.ChunkInfo, bool> _downloadedSegments = new ConcurrentDictionary<ChunkDownloader.ChunkInfo, bool>();
        
        private Win_Patcher patcher = null;

        public FileDownloader(Win_Patcher patcher, uint localHash, Globals.VersionFileData remoteData, string postSuffix = "")
        {
            this.patcher = patcher;
            this.postSuffix = postSuffix;
            this.remoteData = remoteData;
            this.localHash = localHash;
            TotalFiles++;
        }

        /// <summary>
        /// Starts or restarts the work for this file, clearing the lock and any pending chunks left
        /// from an earlier run before choosing patches.
        /// </summary>
        public void Prime(bool bIgnoreOutput)
        {
            LockFile = false;
            _downloadedSegments.Clear();
            Prime(localHash, remoteData, bIgnoreOutput);
        }

        /// <summary>
        /// Walks the history from newest to oldest to the entry whose hash equals the local hash,
        /// then takes every later entry. With hashes [A, B, C, D] and local B the list is [C, D].
        /// With a local hash found nowhere the loop stops at index 0 and takes A as a full source,
        /// then B, C and D. With local D the list is empty.
        /// </summary>
        private void Prime(uint localHash, Globals.VersionFileData remoteData, bool bIgnoreOutput)
        {
            deltasToDownload.Clear();

            for (int i = remoteData.History.Count - 1; i >= 0; i--)
            {
                if (remoteData.History[i].Hash == localHash || i == 0)
                {
                    if (remoteData.History[i].Hash != localHash)
                    {
                        deltasToDownload.Add(remoteData.History[0]);
                        // The mark tells the patch step to use this entry's joined file as the
                        // base instead of a copy of the installed file.
                        remoteData.History[0].bSource = true;
                    }

                    for (int x = i + 1; x < remoteData.History.Count; x++)
                    {
                        deltasToDownload.Add(remoteData.History[x]);
                    }

                    break;
                }
            }

            savePath = remoteData.FilePath;

            // The path is combined with both roots, so it must resolve inside each. A path whose
            // .. leaves either root stops this file with a fatal error before anything is
            // downloaded.
            if (!IsInsideFolder(Globals.AppPath, savePath) || !IsInsideFolder(Globals.TempPath, savePath))
            {
                Console.WriteLine("[" + savePath + "] Error: File path is outside the game folder");
                Globals.FATAL_ERROR = true;

                patcher.OnFileDownloaded(this);

                return;
            }

            StartDownloading(bIgnoreOutput);
        }

        /// <summary>
        /// Resolves the base (the current folder when empty) and the combined path, then tests for
        /// a case-insensitive prefix. With root C:\Game and path ..\x, the full path is C:\x and
        /// the test fails.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string relativePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string full = Path.GetFullPath(Path.Combine(root, relativePath));

            // The trailing separator keeps a sibling such as C:\GameData from passing as inside
            // C:\Game.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        public void OnUpdateChunkProgress(ChunkDownloader.ChunkInfo chunk, float percent)
        {
        }

        /// <summary>
        /// Called as each queued chunk finishes. The call that removes the last pending chunk joins
        /// the segments, applies the patches and installs the result, blocking its own thread until
        /// that work ends.
        /// </summary>
        public void OnPatchSegmentDownloaded(ChunkDownloader.ChunkInfo chunk)
        {
            if (LockFile)
            {
                return;
            }

            if (Globals.ABORT)
            {
                return;
            }

            string sTag = chunk.fullSavePath + "_" + chunk.patchIndex + "_" + chunk.chunk;

            // Removal is retried every 100 ms until it succeeds, so a chunk must be in the pending
            // set before its callback can get past this loop.
            while (_downloadedSegments.TryRemove(chunk, out _) == false)
            {
                Console.WriteLine("[" + System.IO.Path.GetFileName(chunk.fullSavePath) + "] Error: Failed to remove " + sTag + ". Retrying...");

                Thread.Sleep(100);
            }

            if (!Globals.QuietMode)
            {
                Console.WriteLine(string.Format("[{0}] Block downloaded. [{1} to go]", System.IO.Path.GetFileName(chunk.fullSavePath), _downloadedSegments.Count));
            }

            // Only the callback that removes the last pending chunk goes on to join and patch.
            // Callbacks run at once on threads of their own, so two can both find no chunk left:
            // the first to lock the file goes on.
            lock (_downloadedSegments)
            {
                if (_downloadedSegments.Any() || LockFile)
                {
                    return;
                }

                LockFile = true;
            }

            // Polls once a second until ChunkDownloader has no tasks, queued items or busy items
            // left, counting those of other files too.
            while (ChunkDownloader.tasks.Count > 0 || ChunkDownloader.inQueue.Count > 0 || ChunkDownloader.busy.Count > 0)
            {
                Thread.Sleep(1000);
            }

            // Working files share this base: segments add .<patch>.<segment>.uncompressed, joined
            // patches add .p<patch>, the working copy adds .tmp and each patch output adds .new.
            string segmentFilesPath = System.IO.Path.Combine(Globals.TempPath, chunk.savePath);

            // Every segment of every patch must exist. A missing one is logged and marks a fatal
            // error, but the check goes on so that all missing files are listed.
            for (int i = 0; i < deltasToDownload.Count; i++)
            {
                for (int x = 0; x < deltasToDownload[i].Segments.Count; x++)
                {
                    string s = segmentFilesPath + "." + i + "." + x + ".uncompressed";

                    if (!System.IO.File.Exists(s))
                    {
                        Console.WriteLine(s + " not found!");
                        Globals.FATAL_ERROR = true;
                    }
                }
            }

            // On abort the method returns without telling the patcher.
            if (Globals.ABORT)
            {
                return;
            }

            if (Globals.FATAL_ERROR)
            {
                patcher.OnFileDownloaded(this);

                return;
            }

            if (!Globals.QuietMode)
            {
                Console.WriteLine("[" + System.IO.Path.GetFileName(chunk.fullSavePath) + "] All segments downloaded.");
            }

            // totalProcess counts segments plus patches: patches of 3 and 2 segments give 5 + 2 =
            // 7, so the first applied patch reports 1/7.
            int totalProcess = 0, processIndex = 0;
            for (int i = 0; i < deltasToDownload.Count; i++)
            {
                totalProcess += deltasToDownload[i].Segments.Count;
            }
            totalProcess += deltasToDownload.Count;

            // Joins each patch's segments, in segment order, into one .p file on a worker thread
            // while this thread polls every 100 ms.
            var joinTask = Task.Run(() =>
            {
                for (int i = 0; i < deltasToDownload.Count; i++)
                {
                    if (Globals.ABORT)
                    {
                        return;
                    }

                    List<string> files = new List<string>();
                    List<ulong> positions = new List<ulong>();

                    ulong joinedFileSize = 0;

                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    for (int x = 0; x < deltasToDownload[i].Segments.Count; x++)
                    {
                        if (Globals.ABORT)
                        {
                            return;
                        }

                        string sSegmentFile = segmentFilesPath + "." + i + "." + x + ".uncompressed";

                        if (File.Exists(sSegmentFile))
                        {
                            files.Add(sSegmentFile);
                            positions.Add(joinedFileSize);

                            // The running size gives each segment's offset in the joined file:
                            // segments of 10 and 4 bytes start at 0 and 10.
                            joinedFileSize += GetFileSize(sSegmentFile);
                        }
                        else
                        {
                            Console.WriteLine(sSegmentFile + " not found!");
                            Globals.FATAL_ERROR = true;
                        }
                    }

                    if (Globals.ABORT)
                    {
                        return;
                    }

                    // The patcher is told once, after the task.
                    if (Globals.FATAL_ERROR)
                    {
                        return;
                    }

                    if (!Globals.QuietMode)
                    {
                        Console.WriteLine(string.Format("[{0}] Segments info took {1}ms", System.IO.Path.GetFileName(chunk.fullSavePath), stopwatch.ElapsedMilliseconds));
                    }

                    string joinedFile = segmentFilesPath + ".p" + i;

                    // Any .p file left from an earlier run is removed before the new one is
                    // created.
                    SafeDelete(joinedFile);

                    stopwatch.Restart();

                    try
                    {
                        using (FileStream mergeStream = new FileStream(joinedFile, FileMode.Create, FileAccess.Write))
                        {
                            foreach (string file in files)
                            {
                                if (Globals.ABORT)
                                {
                                    return;
                                }

                                using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read))
                                {
                                    long size = input.Length;
                                    // Each segment is read whole into one buffer and written
                                    // directly after the previous one.
                                    byte[] b = new byte[size];

                                    input.Read(b, 0, (int)size);
                                    mergeStream.Write(b, 0, (int)size);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[" + System.IO.Path.GetFileName(chunk.fullSavePath) + "] Error: Failed to join segments " + joinedFile);
                        Console.WriteLine(e.ToString());
                        Globals.FATAL_ERROR = true;
                    }

                    if (!Globals.QuietMode)
                    {
                        Console.WriteLine(string.Format("[{0}] combining segments took {1}ms", System.IO.Path.GetFileName(chunk.fullSavePath), stopwatch.ElapsedMilliseconds));
                    }

                    GC.Collect();

                    // Segment files are removed once their patch has been joined.
                    foreach (string file in files)
                    {
                        SafeDelete(file);
                    }
                }
            }).ConfigureAwait(false);

            while (!joinTask.GetAwaiter().IsCompleted)
            {
                Thread.Sleep(100);
            }

            if (Globals.ABORT)
            {
                return;
            }

            if (Globals.FATAL_ERROR)
            {
                patcher.OnFileDownloaded(this);

                return;
            }

            // Absolute path of the installed file. It is the base for the first patch unless a
            // full source was downloaded.
            string gamefileSavePath = System.IO.Path.Combine(Globals.AppPath, savePath);

            bool baseFileCopied = false;
            // Offset from an index in deltasToDownload to its .p file number; it becomes 1 once
            // the source entry is removed from the list.
            int startPosition = 0;

            var patchTask = Task.Run(() =>
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                // A copy of the installed file becomes the working .tmp. Any old .tmp is deleted
                // first, retrying every second until the delete succeeds.
                if (File.Exists(gamefileSavePath))
                {
                    while (true)
                    {
                        try
                        {
                            if (System.IO.File.Exists(segmentFilesPath + ".tmp"))
                            {
                                System.IO.File.Delete(segmentFilesPath + ".tmp");
                            }
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(1000);

                            continue;
                        }

                        break;
                    }

                    System.IO.File.Copy(gamefileSavePath, segmentFilesPath + ".tmp");

                    baseFileCopied = true;

                    Console.WriteLine(string.Format("[{0}] Copying local base file took {1}ms", System.IO.Path.GetFileName(chunk.fullSavePath), stopwatch.ElapsedMilliseconds));
                }

                if (Globals.ABORT)
                {
                    return;
                }

                // The joined source replaces any copied base. After the source is removed from the
                // list, patch i reads .p(i + 1): [source, C, D] becomes [C, D], which read .p1 and
                // .p2.
                if (deltasToDownload[0].bSource)
                {
                    SafeMove(segmentFilesPath + ".p0", segmentFilesPath + ".tmp");

                    // A source with no delta after it is checked against its own hash here.
                    if (deltasToDownload.Count == 1 && GetFileHash(segmentFilesPath + ".tmp") != deltasToDownload[0].Hash)
                    {
                        Console.WriteLine(string.Format("[{0}] Error: Source failed hash check", System.IO.Path.GetFileName(savePath)));
                        Globals.FATAL_ERROR = true;

                        return;
                    }

                    baseFileCopied = true;
                    startPosition = 1;

                    deltasToDownload.RemoveAt(0);
                }

                if (Globals.ABORT)
                {
                    return;
                }

                // With no installed file and no source there is nothing to patch.
                if (!baseFileCopied)
                {
                    Console.WriteLine("[" + System.IO.Path.GetFileName(savePath) + "] Error: No base file found <<<<<<<<<<<<<<<<<<<<<");
                    Globals.FATAL_ERROR = true;

                    return;
                }

                if (Globals.ABORT)
                {
                    return;
                }

                // Each patch turns .tmp into .new, and moving .new over .tmp makes it the base for
                // the next patch.
                for (int i = 0; i < deltasToDownload.Count; i++)
                {
                    if (Globals.ABORT)
                    {
                        return;
                    }

                    // Reports processIndex over totalProcess before each patch is applied.
                    patcher.OnFileUpdated(this, (float)++processIndex / totalProcess, 1, processIndex, totalProcess);

                    GC.Collect();

                    DeltaApplier deltaApplier = new DeltaApplier(4194304)
                    {
                        SkipHashCheck = false
                    };

                    bool good = false;

                    if (Globals.ABORT)
                    {
                        return;
                    }

                    if (!Globals.QuietMode)
                    {
                        Console.WriteLine(string.Format("[{0}] Applying patch {1} of {2}.", System.IO.Path.GetFileName(chunk.fullSavePath), i + 1, deltasToDownload.Count));
                    }

                    // Apply runs on its own task so this loop can poll every 100 ms and print a
                    // busy line every 3 seconds.
                    Task applyTask = Task.Run(() =>
                    {
                        try
                        {
                            ConsoleProgressReporter progressReporter = new ConsoleProgressReporter();
                            progressReporter.FilePath = savePath;

                            try
                            {
                                // A leftover .new is removed. A failed delete is ignored, since
                                // FileMode.Create below truncates an existing file anyway.
                                if (System.IO.File.Exists(segmentFilesPath + ".new"))
                                {
                                    System.IO.File.Delete(segmentFilesPath + ".new");
                                }
                            }
                            catch (Exception)
                            {

                            }

                            using (var dSrcStream = (new FileStream(segmentFilesPath + ".tmp", FileMode.Open, FileAccess.Read, FileShare.Read)))
                            using (FileStream deltaStream = new FileStream(segmentFilesPath + ".p" + (i + startPosition), FileMode.Open, FileAccess.Read, FileShare.Read))
                            using (FileStream outputStream = new FileStream(segmentFilesPath + ".new", FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                            {
                                deltaApplier.Apply(dSrcStream, new BinaryDeltaReader(deltaStream, progressReporter, 4194304), outputStream);

                                // good becomes true only if Apply returned without throwing.
                                good = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("[" + savePath + "] Error doing delta");
                            Console.WriteLine(e.ToString());
                            Globals.FATAL_ERROR = true;
                        }
                    });

                    DateTime patchTime = DateTime.Now.AddSeconds(3);

                    while (!applyTask.IsCompleted)
                    {
                        if (DateTime.Now > patchTime)
                        {
                            Console.WriteLine("Busy patching " + System.IO.Path.GetFileName(chunk.fullSavePath) + "...");

                            patchTime = DateTime.Now.AddSeconds(3);
                        }

                        Thread.Sleep(100);
                    }

                    if (Globals.ABORT)
                    {
                        return;
                    }

                    if (!good)
                    {
                        Console.WriteLine(string.Format("[{0}] Error: Patch {1} failed to apply", savePath, i));
                        Globals.FATAL_ERROR = true;

                        return;
                    }

                    try
                    {
                        if (System.IO.File.Exists(segmentFilesPath + ".new"))
                        {
                            // Only the final output is hashed, against the last entry's Hash;
                            // intermediate outputs replace .tmp unchecked.
                            if (i == deltasToDownload.Count - 1)
                            {
                                patcher.OnFileUpdated(this, 0f, 2, 0, 0);

                                Console.WriteLine(string.Format("[{0}] Checking hash {1}...", System.IO.Path.GetFileName(savePath), i + 1));

                                if (GetFileHash(segmentFilesPath + ".new") == deltasToDownload[i].Hash)
                                {
                                    SafeMove(segmentFilesPath + ".new", segmentFilesPath + ".tmp");

                                    Console.WriteLine(string.Format("[{0}] completed patch {1}", System.IO.Path.GetFileName(savePath), i + 1));
                                }
                                else
                                {
                                    Console.WriteLine(string.Format("[{0}] Error: Patch {1} failed hash check", System.IO.Path.GetFileName(savePath), i));
                                    Globals.FATAL_ERROR = true;

                                    break;
                                }
                            }
                            else
                            {
                                SafeMove(segmentFilesPath + ".new", segmentFilesPath + ".tmp");

                                Console.WriteLine(string.Format("[{0}] completed patch {1}", System.IO.Path.GetFileName(savePath), i + 1));
                            }

                        }
                        else
                        {
                            Console.WriteLine("[" + System.IO.Path.GetFileName(savePath) + "] Error: Patch " + segmentFilesPath + ".new doesn't exist. Undelta failed! <<<<<<<<<<<<<<<<<<<<<<<<<");
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[" + System.IO.Path.GetFileName(savePath) + "] Error. <<<<<<<<<<<<<<<<<<<<<<<<<<");
                        Console.WriteLine(e.ToString());
                    }
                }
            }).ConfigureAwait(false);

            while (!patchTask.GetAwaiter().IsCompleted)
            {
                Thread.Sleep(100);
            }

            // A task that threw, such as a failed copy of the local base file, is a fatal error,
            // so the installed file is kept.
            try
            {
                patchTask.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Console.WriteLine("[" + System.IO.Path.GetFileName(savePath) + "] Error patching");
                Console.WriteLine(e.ToString());
                Globals.FATAL_ERROR = true;
            }

            if (Globals.ABORT)
            {
                return;
            }

            if (Globals.FATAL_ERROR)
            {
                patcher.OnFileDownloaded(this);

                return;
            }

            Console.WriteLine("[" + System.IO.Path.GetFileName(chunk.fullSavePath) + "] Finished file");

            // The installed file is deleted, then the result moves to the game path with
            // postSuffix appended. With the default empty suffix, the result takes the installed
            // file's place.
            SafeDelete(gamefileSavePath);

            try
            {
                // The folder is created for files that are new to this install.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(gamefileSavePath));
                SafeMove(segmentFilesPath + ".tmp", gamefileSavePath + postSuffix);
            }
            catch (Exception e)
            {
                Console.WriteLine("[" + System.IO.Path.GetFileName(chunk.fullSavePath) + "] Error3: Failed to move " + segmentFilesPath + ".tmp => " + gamefileSavePath + postSuffix);
                Console.WriteLine(e.ToString());

                Globals.FATAL_ERROR = true;
            }

            // Reached both on success and when the final move failed.
            patcher.OnFileDownloaded(this);
        }

        /// <summary>
        /// Deletes the file if present. Failures are only logged and, unlike SafeMove and SafeCopy,
        /// do not mark a fatal error.
        /// </summary>
        private void SafeDelete(string path)
        {
            try
            {
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error deleting " + path);
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Replaces dstPath with srcPath; any failure is logged and marks a fatal error.
        /// </summary>
        private void SafeMove(string srcPath, string dstPath)
        {
            try
            {
                if (System.IO.File.Exists(dstPath))
                {
                    System.IO.File.Delete(dstPath);
                }

                System.IO.File.Move(srcPath, dstPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error moving " + srcPath + " => " + dstPath);
                Console.WriteLine(e.ToString());

                Globals.FATAL_ERROR = true;
            }
        }

        /// <summary>
        /// Replaces dstPath with a copy of srcPath; any failure is logged and marks a fatal error.
        /// </summary>
        private void SafeCopy(string srcPath, string dstPath, int tries = 3)
        {
            try
            {
                if (System.IO.File.Exists(dstPath))
                {
                    System.IO.File.Delete(dstPath);
                }

                System.IO.File.Copy(srcPath, dstPath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error copying " + srcPath + " => " + dstPath);
                Console.WriteLine(e.ToString());

                Globals.FATAL_ERROR = true;
            }
        }

        public Globals.VersionFileData GetRemote()
        {
            return remoteData;
        }
        
        /// <summary>
        /// Queues every segment of every chosen patch. The list index passed as patchIndex is the
        /// same i that the join step uses to find the files. An empty list, as when the local hash
        /// is the newest, is only logged.
        /// </summary>
        private void StartDownloading(bool bIgnoreOutput)
        {
            if (!bIgnoreOutput)
            {
                Console.WriteLine("DL " + System.IO.Path.GetFileName(remoteData.FilePath));
            }

            if (deltasToDownload.Count == 0)
            {
                Console.WriteLine("[" + savePath + "] No deltas to download!");

                return;
            }

            string deltaSavePath = System.IO.Path.Combine(Globals.TempPath, savePath);

            for (int i = 0; i < deltasToDownload.Count; i++)
            {
                Globals.VersionFileHistory fileData = deltasToDownload[i];

                DownloadPatch(deltaSavePath, fileData, i);
            }

        }

        /// <summary>
        /// Queues each segment of one patch under .&lt;patchIndex&gt;.&lt;segment&gt; and records
        /// the returned chunk as pending. A segment with no entry in Hashes gets 0 as its
        /// compressed hash. If the add fails, each 100 ms retry calls AddDownload again.
        /// </summary>
        public void DownloadPatch(string deltaSavePath, Globals.VersionFileHistory fileData, int patchIndex)
        {
            for (int i = 0; i < fileData.Segments.Count; i++)
            {
                string segmentPath = deltaSavePath + "." + patchIndex + "." + i;
                long compressedHash = i < fileData.Hashes.Count ? fileData.Hashes[i] : 0;

                while (true)
                {
                    if (_downloadedSegments.TryAdd(ChunkDownloader.AddDownload(this, fileData, savePath, segmentPath, patchIndex, i, (uint)compressedHash, ""), false))
                    {
                        break;
                    }

                    Console.WriteLine("[" + System.IO.Path.GetFileName(savePath) + "] Error: Failed to add " + segmentPath + " to _downloadedSegments. Retrying...");

                    Thread.Sleep(100);
                }
            }

            return;
        }

        /// <summary>
        /// Retries once a second until the file's length can be read.
        /// </summary>
        private static ulong GetFileSize(string path)
        {
            FileInfo fileInfo;
            ulong size;

            while (true)
            {
                try
                {
                    fileInfo = new FileInfo(path);
                    size = (ulong)fileInfo.Length;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error getting file size for " + path);
                    Console.WriteLine(e.ToString());
                    Thread.Sleep(1000);

                    continue;
                }

                break;
            }

            return size;
        }

        /// <summary>
        /// Hashes the file with xxHash and returns the first four hash bytes as a little-endian
        /// uint: bytes 01 02 03 04 give 0x04030201. A missing file returns 0.
        /// </summary>
        internal static uint GetFileHash(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return 0;
            }

            uint sourceHash = 0;

            // Hashing runs on a task so the caller can print a busy line every 10 seconds. If
            // hashing throws, the fault is not rethrown and 0 is returned.
            Task task = Task.Run(() =>
            {
                IxxHash xxHash = xxHashFactory.Instance.Create();

                using (FileStream source = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    byte[] b = xxHash.ComputeHash(source).Hash;

                    sourceHash = (uint)(b[0] | (b[1] << 8) | (b[2] << 16) | (b[3] << 24));
                }
            });

            DateTime hashTime = DateTime.Now.AddSeconds(10);

            while (!task.IsCompleted)
            {
                if (DateTime.Now > hashTime)
                {
                    Console.WriteLine("Busy checking " + System.IO.Path.GetFileName(filePath) + "...");

                    hashTime = DateTime.Now.AddSeconds(10);
                }

                Thread.Sleep(100);
            }

            return sourceHash;
        }

    }
}
