/*
 * Hashes every file under a folder to build a local version manifest, while a WinForms circular
 * progress bar and labels show how far it has got. Run resets the UI and hands back an empty
 * manifest at once when the folder is missing or holds no files. Otherwise it starts two
 * background tasks: one runs BuildCRCManifest, and the other polls the static FileCounter and
 * TotalFileCounter every 100 ms to drive the bar, then passes the finished manifest to the
 * callback. BuildCRCManifest queues one xxHash task per file, throttles the queue through a shared
 * dictionary, and returns once that dictionary is empty. ScanFolderForSmallFiles separately totals
 * the size and count of files under 10 MB.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Data.HashFunction.xxHash;
using CircularProgressBar;
using Newtonsoft.Json;
using System.Threading;


namespace PantheonLauncher
{
    /// <summary>
    /// Progress is tracked in static counters, so two hash runs at the same time would write the
    /// same FileCounter and TotalFileCounter.
    /// </summary>
    public class Win_HashLocal
    {
        public class VersionFileHistory
        {
            public bool bSource;
            public string VersionPath;
            public long FileLength;
            public uint Hash;
            public List<long> Segments = new List<long>();
            public List<long> Hashes = new List<long>();
        }

        public class VersionFileData
        {
            public string FilePath;
            public uint Hash;
            public long FileLength;
            public List<VersionFileHistory> History = new List<VersionFileHistory>();
        }


        /// <summary>
        /// Shape of the JSON in Version.txt as read by BuildCRCManifest; only Value is copied into
        /// the manifest.
        /// </summary>
        public class PantheonBuildVersion
        {
            public string Value;
            public string BuildTime;

        }


        public class VersionManifest2
        {
            public string BuildNumber;
            public List<VersionFileData> Files = new List<VersionFileData>();
        }

        /// <summary>
        /// Files hashed so far. Hashing tasks raise it with Interlocked.Increment, and the polling
        /// task in Run reads it.
        /// </summary>
        public static long FileCounter;
        /// <summary>
        /// Number of files found. While it is 0, the polling loop in Run treats the count as not
        /// yet known and keeps waiting.
        /// </summary>
        public static long TotalFileCounter;
        /// <summary>
        /// Invoke runs the change on the label's UI thread and blocks until it is done. Update
        /// repaints at once instead of waiting for the message loop.
        /// </summary>
        void UpdateLabel(string status, Label statusLabel)
        {
            if (statusLabel.InvokeRequired)
            {
                statusLabel.Invoke((MethodInvoker)(() =>
                {
                    statusLabel.Text = status;
                    statusLabel.Update();
                }));
            }
            else
            {
                statusLabel.Text = status;
                statusLabel.Update();
            }

        }


        /// <summary>
        /// Shows or hides the bar using the same thread marshalling as UpdateLabel.
        /// </summary>
        void UpdateProgressBar(bool bVisible, CircularProgressBar.CircularProgressBar bar)
        {
            if (bar.InvokeRequired)
            {
                bar.Invoke((MethodInvoker)(() =>
                {
                    bar.Visible = bVisible;
                    bar.Update();

                }));
            }
            else
            {
                bar.Visible = bVisible;
                bar.Update();
            }
        }
        //Get Local build
        public void Run(CircularProgressBar.CircularProgressBar progressBar, Label statusLabel, Label dataRate, Label toGo, Action<Globals.VersionManifest2> result)
        {
            Console.WriteLine("Checking local build....");
            UpdateLabel("Checking local build....", statusLabel);
            UpdateLabel("", dataRate);
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke((MethodInvoker)(() =>
                {
                    progressBar.Value = 0;
                }));
            }
            else
            {
                progressBar.Value = 0;
            }
            // Zeroing both counters before any task starts keeps the polling loop from finishing
            // early on counts left over from an earlier run.
            FileCounter = TotalFileCounter = 0;
            Globals.VersionManifest2 LocalVersion = null;

            UpdateProgressBar(true, progressBar);

            // Both early exits call result synchronously on the caller's thread; the normal path
            // calls it later from a pool thread.
            if (Directory.Exists(Globals.AppPath) == false)
            {
                result(new Globals.VersionManifest2());
                return;
            }

            if (Directory.GetFiles(Globals.AppPath, "*.*", SearchOption.AllDirectories).Length == 0)
            {
                result(new Globals.VersionManifest2());
                return;
            }

            // This task is not awaited. Run returns at once, and completion is seen only through
            // the counters and LocalVersion.
            Task.Run(() =>
            {
                try
                {
                    LocalVersion = BuildCRCManifest(Globals.AppPath);
                }
                catch (Exception e)
                {
                    // A manifest that cannot be built is handed on empty, and the counters end
                    // the polling loop below.
                    Console.WriteLine(e.ToString());
                    LocalVersion = new Globals.VersionManifest2();
                    FileCounter = TotalFileCounter = 1;
                }

            }).ConfigureAwait(false);

            Task.Run(() =>
            {

                // The loop ends only once the total is known (nonzero) and FileCounter has caught
                // up to it. BuildCRCManifest sets FileCounter to the total at the end, so files
                // that failed or were skipped still let the loop finish.
                while (TotalFileCounter == 0 || FileCounter < TotalFileCounter)
                {
                    // For example, 50 of 200 files gives 0.25 * 100 = 25. With the total still 0,
                    // the division is 0/0, and the clamps below keep whatever the cast yields
                    // between 0 and 100.
                    int Percent = (int)((float)FileCounter / TotalFileCounter * 100f);
                    if (Percent < 0)
                    {
                        Percent = 0;
                    }

                    if (Percent > 100)
                    {
                        Percent = 100;//sometimes a file is written and not hashed
                    }

                    if (progressBar.InvokeRequired)
                    {
                        progressBar.Invoke((MethodInvoker)(() =>
                        {
                            progressBar.Value = Percent;
                            progressBar.Update();
                        }));
                    }
                    else
                    {
                        progressBar.Value = Percent;
                        progressBar.Update();
                    }

                    if (toGo.InvokeRequired)
                    {
                        toGo.Invoke((MethodInvoker)(() =>
                        {
                            toGo.Text = $"{FileCounter}/{TotalFileCounter}";
                            toGo.Update();
                        }));
                    }
                    else
                    {
                        toGo.Text = $"{FileCounter}/{TotalFileCounter}";
                        toGo.Update();
                    }

                    Thread.Sleep(100);
                }

                // The counters reach the total inside BuildCRCManifest before it returns, so
                // LocalVersion can still be null here for a moment; this waits for the assignment.
                while (LocalVersion == null)
                {
                    Thread.Sleep(100);
                }

                // Runs on a pool thread, so the callback must marshal any UI access itself.
                result(LocalVersion);

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sums the sizes of files under 10 MB anywhere below folderPath and counts them. Larger
        /// files are only logged. A missing folder gives (0, 0).
        /// </summary>
        public static (long totalSize, int fileCount) ScanFolderForSmallFiles(string folderPath)
        {
            long totalSize = 0;
            int fileCount = 0;

            if (!Directory.Exists(folderPath))
                return (0, 0);

            // An exception stops the enumeration, and the totals gathered up to that point are
            // still returned.
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(folderPath);

                // Scan all files in the current directory and subdirectories
                foreach (FileInfo file in dirInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // A 2 MB file is added to totalSize and fileCount, while a 15 MB file only
                    // produces the log line below.
                    if (file.Length < 10 * 1024 * 1024) // Check if file size is less than 10 MB
                    {
                        totalSize += file.Length;
                        fileCount++;
                    }
                    else
                    {
                        Console.WriteLine("file: " + file.Name + " " + Globals.GetSizeStr(file.Length));
                    }
                }
            }
            catch (UnauthorizedAccessException) // Handle permission issues
            {
                Console.WriteLine("You do not have permission to access one or more directories.");
            }
            catch (Exception ex) // Handle other possible exceptions
            {
                Console.WriteLine("An error occurred: " + ex.Message);
            }

            return (totalSize, fileCount);
        }

        static Globals.VersionManifest2 BuildCRCManifest(string path)
        {
            // One xxHash instance, built with the library's default settings, is shared by every
            // hashing task below.
            var hashFunction = xxHashFactory.Instance.Create();
            Globals.VersionManifest2 result = new Globals.VersionManifest2();
            // Version.txt is JSON whose Value becomes BuildNumber. Without the file, or when it is
            // empty or null, BuildNumber stays null.
            string pantheonBuild = Path.Combine(path, "Pantheon_Data\\StreamingAssets\\Version.txt");
            // The JSON is read before the directory check, so a manifest from a folder that has
            // since disappeared can still carry a BuildNumber.
            if (File.Exists(pantheonBuild))
            {
                var raw = File.ReadAllText(pantheonBuild);
                PantheonBuildVersion version = JsonConvert.DeserializeObject<PantheonBuildVersion>(raw);
                result.BuildNumber = version?.Value;
            }
            var tempList = new ConcurrentBag<Globals.VersionFileData>();


            if (Directory.Exists(path) == false)
            {
                FileCounter = TotalFileCounter = 1;
                return result;//not zero => fake complete
            }

            // Raised for the duration of hashing and lowered after the wait below.
            Globals.HASHING = true;

            var allFiles = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
            // Once this is nonzero, the polling loop in Run starts computing real percentages.
            TotalFileCounter = allFiles.Length;
            FileCounter = 0;

            List<Task> taskList = new List<Task>();

            ConcurrentDictionary<string, string> fileDic = new ConcurrentDictionary<string, string>();
            for (int i = 0; i < TotalFileCounter; i++)
            {
                
                // After an abort, the remaining files are simply not queued. Tasks already started
                // still run to completion, and the wait below still drains them.
                if (Globals.ABORT) continue;
                // A fresh local per iteration keeps each lambda bound to its own file rather than
                // the shared loop variable.
                var index = i;
                var entry = allFiles[index];
                while (fileDic.TryAdd(entry, entry) == false) Thread.Sleep(100);
                var task = Task.Run(() =>
                {
                    // A file that cannot be read (locked, or gone) is left out of the manifest,
                    // and its path still leaves fileDic.
                    try
                    {
                        using (var fs = new FileStream(entry, FileMode.Open, FileAccess.Read))
                        {
                            // The digest's first four bytes are read little-endian into a uint:
                            // bytes 78 56 34 12 (hex) give 0x12345678.
                            byte[] hashcode = hashFunction.ComputeHash(fs).Hash;
                            uint hash = (uint)(hashcode[0] | (hashcode[1] << 8) | (hashcode[2] << 16) | (hashcode[3] << 24));
                            // FilePath is made relative by removing the root and the separator
                            // after it: root C:\Game and entry C:\Game\a\b.dll give a\b.dll.
                            tempList.Add(
                                new Globals.VersionFileData()
                                {
                                    Hash = hash,
                                    FileLength = new FileInfo(entry).Length,
                                    FilePath = entry.Replace(path, "").Substring(1)
                                });

                            // Counted only after a successful hash; a file that throws never
                            // raises FileCounter.
                            Interlocked.Increment(ref FileCounter);
                        }
                    }
                    finally
                    {
                        while (fileDic.TryRemove(entry, out _) == false) Thread.Sleep(100);
                    }
                });
                taskList.Add(task);

                // Deadline for the next "Busy checking" log while queuing is paused.
                var timeOut = DateTime.Now.AddSeconds(10);
                // This caps how far queuing runs ahead of hashing. Each path is put in fileDic
                // as its task is queued and stays until the task is done, and queuing pauses
                // while more than 32 are in there.
                // Every 10 seconds it logs the files still busy.
                while (fileDic.Count > 32)
                {
                    if (DateTime.Now > timeOut)
                    {
                        foreach (var f in fileDic)
                        {
                            Console.WriteLine("Busy checking " + Path.GetFileName(f.Key) + "...");
                        }
                        timeOut = DateTime.Now.AddSeconds(10);
                    }
                    Thread.Sleep(100);
                }
            }

            // Same 10-second logging cadence as above, now while the last tasks finish.
            var wait = DateTime.Now.AddSeconds(10);

            // Each task removes its path only after adding its result to tempList, or after
            // failing to read the file. An empty fileDic is how the end of hashing is detected.
            while (fileDic.Count > 0)
            {
                if (DateTime.Now > wait)
                {
                    foreach (var f in fileDic)
                    {
                        Console.WriteLine("Busy checking " + Path.GetFileName(f.Key) + "...");
                    }
                    wait = DateTime.Now.AddSeconds(10);
                }
                Thread.Sleep(100);
            }

            // Forces the counters equal so the polling loop ends even when files failed to read or
            // were skipped by ABORT.
            FileCounter = TotalFileCounter;
            Globals.HASHING = false;

            // ConcurrentBag does not keep insertion order, so Files is not in the order GetFiles
            // returned.
            result.Files = tempList.ToList();
                       
            return result;
        }

    }
}
