/*
 * Updates the game client on a background task. It fetches a JSON manifest for the latest version
 * and chooses a pack: the full pack for that version, or a pack keyed by the installed version
 * when that version's .bin is kept beside the executable. The pack's chunks are downloaded through
 * ChunkDownloader, joined in index order and gunzipped. A full pack becomes the latest version's
 * .bin, while a keyed pack is applied as a FastRsync delta to the old .bin to produce it. That
 * .bin is then unpacked into the game folder. UI controls are updated through Invoke helpers, and
 * the line-based newfiles.manifest methods at the end are not called by Run.
 */
using FastRsync.Delta;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static PantheonLauncher.FileDownloader;
using CircularProgressBar;
using System.Windows.Forms.DataVisualization.Charting;

namespace PantheonLauncher
{
  /// <summary>
  /// Holds only the chart reference as state; every other helper is static and takes its controls
  /// as arguments.
  /// </summary>
  public class Win_PatchNew
  {
    /// <summary>
    /// Set by Run and read by UpdateSpeed, so UpdateSpeed needs Run to have been called first.
    /// </summary>
    private Chart speedChart;

    /// <summary>
    /// Returns at once and does not wait for the update. Most outcomes end in onDone, but a failed
    /// disk-space check exits the process, and two failure paths call Run again instead.
    /// </summary>
    public void Run(bool fake, string latestVersion,
                               string currentVersion,
                               CircularProgressBar.CircularProgressBar progressBar,
                               Label statusLabel,
                               Label dataRate,
                               Label toGo,
                               Chart speedChart,
                               Action onDone)
    {
      this.speedChart = speedChart;

      // All work below runs on a pool thread, which is why every control change goes through the
      // InvokeRequired helpers.
      Task.Run(() =>
      {
        // Only a failure of this update counts in onDone's caller.
        Globals.FATAL_ERROR = false;

        // An empty or null response counts as the build not being published yet.
        string versionRequest = Globals.GetWebRequest(Globals.GetTargetBlobPrefix() + latestVersion + "/manifest.txt", 4, false);

        NewManifest manifest = null;

        if (string.IsNullOrEmpty(versionRequest))
        {
          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " client build not available yet. [1]");
          Console.WriteLine("-------------");

          onDone();
          return;
        }

        // Newtonsoft returns null for a body of "null", which the check below handles.
        manifest = JsonConvert.DeserializeObject<NewManifest>(versionRequest);

        if (manifest == null)
        {
          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " client build not available yet. [2]");
          Console.WriteLine("-------------");

          onDone();
          return;
        }

        // By default the full pack for latestVersion is used; the block at the current version's
        // .bin may switch it to a delta pack.
        NewPackInfo packToDownload = null;

        string versionOfPackToDownload = "";

        try
        {
          // The indexer throws when no pack is keyed by latestVersion, and a null Packs also
          // throws; both are reported as message [3].
          packToDownload = manifest.Packs[latestVersion];

          versionOfPackToDownload = latestVersion;
        }
        catch (Exception)
        {
          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " client build not available yet. [3]");
          Console.WriteLine("-------------");

          onDone();
          return;
        }

        // A .bin named after the latest version already holds the full game, so it is unpacked
        // directly and nothing is downloaded.
        string newerVersionBin = Path.Combine(Globals.GetEXEPath(), latestVersion + ".bin");
        if (File.Exists(newerVersionBin))
        {
          try
          {
            ExtractFullPackToGameFolder(progressBar, statusLabel, toGo, newerVersionBin);
          }
          catch (Exception e)
          {
            Console.WriteLine(latestVersion + " Error with large pack file.");

            Console.WriteLine(e);

            // With the bad .bin gone, the restarted Run skips this branch and downloads a pack
            // instead.
            if (File.Exists(Path.Combine(Globals.GetEXEPath(), latestVersion + ".bin")))
            {
              File.Delete(Path.Combine(Globals.GetEXEPath(), latestVersion + ".bin"));
            }

            // Redo running everything, doing a full update
            this.Run(fake, latestVersion, currentVersion, progressBar, statusLabel, dataRate, toGo, speedChart, onDone);
            return;
          }

          // Only top-level temp files are cleared here, whereas the download path deletes the
          // whole temp folder.
          UpdateToGo(toGo, 0);
          this.RemoveOldTempFiles();

          onDone();
          return;
        }

        string olderVersionBin = Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin");
        if (File.Exists(olderVersionBin))
        {
          // FirstOrDefault on a dictionary yields a default pair with a null Value when the key is
          // missing, hence the Value check.
          KeyValuePair<string, NewPackInfo> pair = manifest.Packs.FirstOrDefault(o => o.Key == currentVersion);

          if (pair.Value != null)
          {
            packToDownload = pair.Value;

            versionOfPackToDownload = pair.Key;
          }
        }

        // Cleanup old .bin files
        foreach (string file in Directory.GetFiles(Globals.GetEXEPath(), "*.bin", SearchOption.TopDirectoryOnly))
        {
          // The current version's .bin is kept as the delta basis. Other .bin files are deleted
          // only when their names have four dot-separated parts: "1.0.0.0.bin" is removed,
          // "tools.bin" stays.
          if (file != Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin"))
          {
            string[] files = Path.GetFileNameWithoutExtension(file).Split('.');
            if (files.Length == 4) // 1.0.0.0 (four numbers)
            {
              File.Delete(file);
            }
          }
        }

        long alreadyDownloaded = 0;

        if (Directory.Exists(Globals.AppPath))
        {
          alreadyDownloaded = Globals.GetFolderSize(Globals.AppPath);
        }

        // Can go negative when the existing install is larger than the new game size.
        long deltaDownloadSize = manifest.TotalGameSize - alreadyDownloaded;

        long dataSize = packToDownload.Chunks.Sum(o => o.ChunkSize);

        // (latest version size) + (download amount) + (pack download size) + (pack extraction size)
        long requiredSpace = manifest.TotalGameSize +
                             deltaDownloadSize +
                             dataSize +
                             packToDownload.UncompressedPackSize;

        // Give a little breathing space
        requiredSpace += requiredSpace * 10 / 100;

        // A failed check ends the process with code -1; onDone is not called.
        if (!Globals.CheckForValidInstallLocation(Globals.AppPath, requiredSpace))
        {
          Environment.Exit(-1);
          return;
        }

        UpdateStatus(statusLabel, "Getting download size...");

        // Get download size for all of the blocks

        long totalPackSize = 0;
        long downloaded = 0;

        // Called before any chunk is queued, because the wait loop reads ChunkDownloader.completed
        // and tasks as if they held only this pack's chunks.
        ChunkDownloader.ResetAll();

        for (int i = 0; i < packToDownload.Chunks.Count; i++)
        {
          NewChunkInfo chunk = packToDownload.Chunks[i];

          // All chunks share one URL and are told apart by index i. Chunk i is saved as
          // Pack_{version}.{i} in the temp folder, with its manifest size and hash as the expected
          // file.
          ChunkDownloader.ChunkInfo chunkInfo = ChunkDownloader.AddDownload(null,
                                                                            new Globals.VersionFileHistory() { FileLength = chunk.ChunkSize, Hash = chunk.Hash },
                                                                            "Pack_" + versionOfPackToDownload,
                                                                            Path.Combine(Globals.TempPath, $"Pack_{versionOfPackToDownload}.{i}"),
                                                                            0,
                                                                            i,
                                                                            chunk.Hash,
                                                                            Globals.GetTargetBlobPrefix() + latestVersion + "/" + versionOfPackToDownload + ".bin"
                                                                            );

          // Chunks for which AddDownload returns null are not counted in totalPackSize, so
          // progress covers only the queued ones.
          if (chunkInfo != null)
          {
            chunkInfo.IgnoreCompression = true;
            totalPackSize += chunk.ChunkSize;
          }
        }

        UpdateStatus(statusLabel, "Downloading packs...");

        EnableSpeedChart(speedChart);

        DateTime dataRateUpdate = DateTime.Now;

        // Polls every 100 ms until all chunks are reported complete and no download task remains.
        while (ChunkDownloader.completed.Count < packToDownload.Chunks.Count || ChunkDownloader.tasks.Count > 0)
        {
          ChunkDownloader.Tick();

          // Refreshes the UI about every two seconds. DownloadedBytes holds that window's bytes,
          // so halving gives bytes per second: 20,971,520 bytes gives 10 MB/s to UpdateSpeed.
          if (DateTime.Now > dataRateUpdate)
          {
            UpdateDataRate(dataRate);

            this.UpdateSpeed(ChunkDownloader.DownloadedBytes / 2 / 1024 / 1024f);

            long downloadLeft = totalPackSize - downloaded;

            UpdateToGo(toGo, downloadLeft);

            UpdateProgressBar(progressBar, downloaded, totalPackSize);

            dataRateUpdate = DateTime.Now.AddSeconds(2.0d);

            // Added after the UI update, so the progress and remaining size shown trail the real
            // total by one window.
            downloaded += ChunkDownloader.DownloadedBytes;

            ChunkDownloader.DownloadedBytes = 0;
          }

          Thread.Sleep(100);
        }

        DisableSpeedChart(speedChart);

        UpdateStatus(statusLabel, "Checking blocks...");
        UpdateToGo(toGo, 0);
        ClearDataRate(dataRate);

        // Wait for file write to unlock
        while (true)
        {
          try
          {
            for (int i = 0; i < packToDownload.Chunks.Count; i++)
            {
              BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(Globals.TempPath, $"Pack_{versionOfPackToDownload}.{i}")));
              reader.Close();
            }
          }
          catch (Exception e)
          {
            Console.WriteLine(e.ToString());
            Thread.Sleep(1000);
            continue;
          }

          break;
        }

        UpdateStatus(statusLabel, "Combining packs...");
        UpdateToGo(toGo, 0);
        ClearDataRate(dataRate);

        FileStream finalPack = null;

        try
        {
          finalPack = File.Create(Path.Combine(Globals.TempPath, "Pack_" + versionOfPackToDownload + ".bin"));
        }
        catch (Exception e)
        {
          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " Error with creating pack file");
          Console.WriteLine(e.ToString());
          Console.WriteLine("-------------");

          onDone();
          return;
        }

        BinaryWriter finalPackWriter = new BinaryWriter(finalPack);

        // Concat the packs together
        for (int i = 0; i < packToDownload.Chunks.Count; i++)
        {
          // Update to go
          UpdateToGo(toGo, packToDownload.Chunks.Count - i);

          // Update progress bar
          UpdateProgressBar(progressBar, i, packToDownload.Chunks.Count);

          BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(Globals.TempPath, $"Pack_{versionOfPackToDownload}.{i}")));

          byte[] buffer = new byte[1024];
          int read = -1;
          // The last Read returns 0, and writing zero bytes is harmless, so the loop needs no
          // extra check.
          while (read != 0)
          {
            read = reader.Read(buffer, 0, buffer.Length);

            finalPackWriter.Write(buffer, 0, read);
          }
          reader.Close();
        }

        finalPackWriter.Close();
        finalPack.Close();

        UpdateStatus(statusLabel, "Uncompressing patch...");
        UpdateToGo(toGo, 0);

        string compressedPack = Path.Combine(Globals.TempPath, "Pack_" + versionOfPackToDownload + ".bin");

        // Uncompress it
        try
        {
          // Progress follows the compressed stream's position. At 150 MB read of 300 MB, the bar
          // shows 50%.
          FileInfo fileToDecompress = new FileInfo(compressedPack);
          using (FileStream originalFileStream = fileToDecompress.OpenRead())
          {
            using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
            {
              using (FileStream decompressedFileStream = File.Create(compressedPack + ".uncompressed"))
              {
                long totalSize = originalFileStream.Length;

                byte[] buffer = new byte[4096];
                int numRead;
                do
                {
                  numRead = decompressionStream.Read(buffer, 0, buffer.Length);

                  decompressedFileStream.Write(buffer, 0, numRead);

                  UpdateProgressBar(progressBar, originalFileStream.Position, totalSize);
                }
                while (numRead > 0);
              }
            }
          }
        }
        catch (Exception e)
        {
          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " Error uncompressing pack file");
          Console.WriteLine(e.ToString());
          Console.WriteLine("-------------");

          onDone();
          return;
        }

        // Only the pack keyed by latestVersion is a full build; any other key was chosen as a
        // delta from currentVersion.
        if (versionOfPackToDownload == latestVersion)
        {
          // This is the latest build, so convert it into a large pack file in the game folder for the next time around

          if (File.Exists(newerVersionBin))
          {
            // File.Move fails when the destination exists, so any stale file is removed first.
            File.Delete(newerVersionBin);
          }

          try
          {
            File.Move(compressedPack + ".uncompressed", newerVersionBin);
          }
          catch (Exception e)
          {
            Console.WriteLine("-------------");
            Console.WriteLine(latestVersion + " Error moving large pack");
            Console.WriteLine(e.ToString());
            Console.WriteLine("-------------");

            onDone();
            return;
          }
        }
        else
        {
          // This is an older build, so run off the delta
          UpdateStatus(statusLabel, "Unpacking delta...");

          // The hash check stays on, so an output that fails verification surfaces as an exception
          // and takes the fallback below.
          DeltaApplier applier = new DeltaApplier(4194304)
          {
            SkipHashCheck = false
          };

          try
          {
            ConsoleProgressReporter progressReporter = new ConsoleProgressReporter();
            progressReporter.FilePath = newerVersionBin;
            // Basis is the installed version's .bin, delta is the decompressed download, and
            // output becomes the latest version's .bin.
            using (var basisStream = new FileStream(Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin"), FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var deltaStream = new FileStream(compressedPack + ".uncompressed", FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var newFileStream = new FileStream(newerVersionBin, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
            {
              applier.Apply(basisStream, new BinaryDeltaReader(deltaStream, progressReporter, 4194304), newFileStream);
            }

            // After success only the new .bin remains beside the executable for the next update.
            File.Delete(Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin"));
          }
          catch (Exception e)
          {
            Console.WriteLine("-------------");
            Console.WriteLine(latestVersion + " Error computing delta pack");
            Console.WriteLine(e.ToString());
            Console.WriteLine("Trying full build instead.");
            Console.WriteLine("-------------");

            // With both .bin files deleted, the restarted Run finds neither and falls back to the
            // full pack for latestVersion.
            if (File.Exists(Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin")))
            {
              File.Delete(Path.Combine(Globals.GetEXEPath(), currentVersion + ".bin"));
            }

            if (File.Exists(Path.Combine(Globals.GetEXEPath(), latestVersion + ".bin")))
            {
              File.Delete(Path.Combine(Globals.GetEXEPath(), latestVersion + ".bin"));
            }

            // Redo running everything, doing a full update
            this.Run(fake, latestVersion, currentVersion, progressBar, statusLabel, dataRate, toGo, speedChart, onDone);
            return;
          }
        }

        // Cleanup temp data
        try
        {
          // Removes the chunk files, the joined pack and its decompressed copy; a failure here is
          // ignored because the .bin already sits beside the executable.
          Directory.Delete(Globals.TempPath, true);
        }
        catch (Exception)
        {
        }

        try
        {
          ExtractFullPackToGameFolder(progressBar, statusLabel, toGo, newerVersionBin);
        }
        catch (Exception e)
        {
          // A file that cannot be written ends the update here as a failure, even when
          // Version.txt is already in place; onDone still runs.
          Globals.FATAL_ERROR = true;

          Console.WriteLine("-------------");
          Console.WriteLine(latestVersion + " Error extracting pack");
          Console.WriteLine(e.ToString());
          Console.WriteLine("-------------");
        }

        UpdateToGo(toGo, 0);

        onDone();
      }).ConfigureAwait(false);
    }

    /// <summary>
    /// Throws on any IO error or a path outside the game folder; the callers catch it. Files are
    /// deleted before extraction, but directories are left in place.
    /// </summary>
    private static void ExtractFullPackToGameFolder(CircularProgressBar.CircularProgressBar progressBar, Label statusLabel, Label toGo, string finalBinPath)
    {
      if (Directory.Exists(Globals.AppPath))
      {
        Console.WriteLine("Cleaning up old files...");
        foreach (string file in Directory.GetFiles(Globals.AppPath, "*.*", SearchOption.AllDirectories))
        {
          // Kept when "settings/" or "screenshots/" appears anywhere in the lowercased path, so a
          // folder such as "mysettings/" is also kept.
          if (!file.ToLower().Replace("\\", "/").Contains("settings/") &&
              !file.ToLower().Replace("\\", "/").Contains("screenshots/"))
          {
            File.Delete(file);
          }
        }
      }

      UpdateStatus(statusLabel, "Extracting patch...");

      using (BinaryReader reader = new BinaryReader(File.OpenRead(finalBinPath)))
      {
        // Pack layout: an Int32 file count, then for each file a length-prefixed string path, an
        // Int64 size, a UInt32 hash and the raw bytes.
        int totalFiles = reader.ReadInt32();
        for (int i = 0; i < totalFiles; i++)
        {
          UpdateToGoStr(toGo, i, totalFiles);

          UpdateProgressBar(progressBar, i, Math.Max(1, totalFiles));

          // Leading slashes are stripped so Path.Combine does not treat the entry as a rooted
          // path.
          string relativePath = reader.ReadString().TrimStart('\\').TrimStart('/');

          long size = reader.ReadInt64();

          uint hash = reader.ReadUInt32();

          string fullPath = GetPathInAppFolder(relativePath);
          string path = Path.GetDirectoryName(fullPath);

          if (!Directory.Exists(path))
          {
            Directory.CreateDirectory(path);
          }

          using (BinaryWriter writer = new BinaryWriter(File.Create(fullPath)))
          {
            // Copies in slices of at most 10 MB, so a 25 MB entry is read as 10, 10 and 5 MB
            // rather than in one buffer.
            while (size > 0)
            {
              // 10MB chunk
              int chunkSize = 10 * 1024 * 1024;

              if (size < chunkSize)
              {
                chunkSize = (int)size;
              }

              byte[] buffer = reader.ReadBytes(chunkSize);

              writer.Write(buffer);

              size -= chunkSize;
            }
          }
        }

        reader.Close();
      }
    }

    /// <summary>
    /// Resolves the entry against the game folder, or the current directory when AppPath is empty.
    /// It throws if the result escapes: with base C:\Game, "..\Other\a.dll" resolves to
    /// C:\Other\a.dll and is rejected. The trailing separator keeps C:\Game2 from matching C:\Game.
    /// </summary>
    private static string GetPathInAppFolder(string relativePath)
    {
      string basePath = Path.GetFullPath(string.IsNullOrEmpty(Globals.AppPath) ? "." : Globals.AppPath);
      string fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
      string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

      if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidDataException("Pack entry path is outside the game folder: " + relativePath);
      }

      return fullPath;
    }

    /// <summary>
    /// Control.Invoke blocks the worker until the UI thread has run the update, like the other
    /// helpers below.
    /// </summary>
    private static void UpdateToGoStr(Label toGo, int a, int totalFiles)
    {
      if (toGo.InvokeRequired)
      {
        toGo.Invoke(new MethodInvoker(() =>
        {
          toGo.Text = $"Copying {a}/{totalFiles}";
        }));
      }
      else
      {
        toGo.Text = $"Copying {a}/{totalFiles}";
      }
    }

    internal static void ClearDataRate(Label dataRate)
    {
      if (dataRate.InvokeRequired)
      {
        dataRate.Invoke(new MethodInvoker(() =>
        {
          dataRate.Text = "";
        }));
      }
      else
      {
        dataRate.Text = "";
      }
    }

    private static void DisableSpeedChart(Chart speedChart)
    {
      if (speedChart.InvokeRequired)
      {
        speedChart.Invoke(new MethodInvoker(() =>
        {
          speedChart.Visible = false;
        }));
      }
      else
      {
        speedChart.Visible = false;
      }
    }

    /// <summary>
    /// Percent is done in integer math: 750 of 1000 gives 75, and the Math.Max guard turns a zero
    /// total into a divide by 1.
    /// </summary>
    internal static void UpdateProgressBar(CircularProgressBar.CircularProgressBar progressBar, long downloadSize, long totalPackSize)
    {
      if (progressBar.InvokeRequired)
      {
        progressBar.Invoke(new MethodInvoker(() =>
        {
          progressBar.Visible = true;
          progressBar.Value = (int)((downloadSize * 100) / Math.Max(1, totalPackSize));
        }));
      }
      else
      {
        progressBar.Visible = true;
        progressBar.Value = (int)((downloadSize * 100) / Math.Max(1, totalPackSize));
      }
    }

    /// <summary>
    /// Zero clears the label instead of showing "0 remaining".
    /// </summary>
    private static void UpdateToGo(Label toGo, long downloadLeft)
    {
      if (toGo.InvokeRequired)
      {
        toGo.Invoke(new MethodInvoker(() =>
        {
          if (downloadLeft == 0)
          {
            toGo.Text = "";
          }
          else
          {
            toGo.Text = Globals.GetSizeStr(downloadLeft) + " remaining";
          }
        }));
      }
      else
      {
        if (downloadLeft == 0)
        {
          toGo.Text = "";
        }
        else
        {
          toGo.Text = Globals.GetSizeStr(downloadLeft) + " remaining";
        }
      }
    }

    /// <summary>
    /// Reads DownloadedBytes at the moment the UI thread runs, halved for the two-second window
    /// used by Run.
    /// </summary>
    internal static void UpdateDataRate(Label dataRate)
    {
      if (dataRate.InvokeRequired)
      {
        dataRate.Invoke(new MethodInvoker(() =>
        {
          dataRate.Text = Globals.GetSizeStr(ChunkDownloader.DownloadedBytes / 2) + "/s";
        }));
      }
      else
      {
        dataRate.Text = Globals.GetSizeStr(ChunkDownloader.DownloadedBytes / 2) + "/s";
      }
    }

    private static void EnableSpeedChart(Chart speedChart)
    {
      if (speedChart.InvokeRequired)
      {
        speedChart.Invoke(new MethodInvoker(() => {
          speedChart.Visible = true; }));
      }
      else
      {
        speedChart.Visible = true;
      }
    }

    private static void UpdateStatus(Label statusLabel, string message)
    {
      Console.WriteLine(message);

      if (statusLabel.InvokeRequired)
      {
        statusLabel.Invoke(new MethodInvoker(() =>
        {
          statusLabel.Text = message;
        }));
      }
      else
      {
        statusLabel.Text = message;
      }
    }

    /// <summary>
    /// Converts MB/s to megabits and then to a percent of the MaxSpeed setting: 10 MB/s with
    /// MaxSpeed 100 gives 80. Only the last 50 points are kept, about 100 seconds at Run's
    /// two-second pace.
    /// </summary>
    public void UpdateSpeed(double speed)
    {
      double megabitsToPercent = speed * 8.0 / PantheonLauncher.Properties.Settings.Default.MaxSpeed * 100.0;

      if (speedChart.InvokeRequired)
      {
        speedChart.Invoke(new MethodInvoker(() =>
        {
            speedChart.Series["Series1"].Points.AddY(megabitsToPercent);

            while (speedChart.Series["Series1"].Points.Count > 50)
            {
              speedChart.Series["Series1"].Points.RemoveAt(0);
            }
        }));
      }
      else
      {
        speedChart.Series["Series1"].Points.AddY(megabitsToPercent);

        while (speedChart.Series["Series1"].Points.Count > 50)
        {
          speedChart.Series["Series1"].Points.RemoveAt(0);
        }
      }
    }

    /// <summary>
    /// JSON manifest shape. Run treats the key equal to the latest version as the full pack, and
    /// any other key as a delta from that version.
    /// </summary>
    public class NewManifest
    {
      public long TotalGameSize;
      public Dictionary<string, NewPackInfo> Packs = new Dictionary<string, NewPackInfo>();
    }

    /// <summary>
    /// Chunks' sizes sum to the download size, and UncompressedPackSize feeds Run's disk-space
    /// estimate.
    /// </summary>
    public class NewPackInfo
    {
      public long UncompressedPackSize;
      public long CompressedPackSize;
      public List<NewChunkInfo> Chunks = new List<NewChunkInfo>();
    }

    public class NewChunkInfo
    {
      public uint Hash;
      public long ChunkSize;
    }
    
    public class BlockInfo
    {
      public string FileName;
      public uint Hash;
      public long Size;
    }

    /// <summary>
    /// Deletes top-level files only and skips any that cannot be deleted; subfolders are kept.
    /// </summary>
    private void RemoveOldTempFiles()
    {
      if (!Directory.Exists(Globals.TempPath))
      {
        return;
      }

      foreach (string file in Directory.GetFiles(Globals.TempPath))
      {
        try
        {
          File.Delete(file);
        }
        catch
        { }
      }
    }

    /// <summary>
    /// Parses the line-based manifest: a file count, then three lines per file (path, size, hash).
    /// Returns the summed sizes, or 0 when the request returns nothing; malformed numbers throw.
    /// </summary>
    private long CalculatePackSize(string version)
    {
      string versionRequest = Globals.GetWebRequest(Globals.GetTargetBlobPrefix() + version + "/newfiles.manifest", 1, true);

      if (string.IsNullOrEmpty(versionRequest))
      {
        return 0;
      }

      long downloadSize = 0;

      string[] lines = versionRequest.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

      int lineIndex = 0;

      int totalFiles = int.Parse(lines[lineIndex++]);

      for (int i = 0; i < totalFiles; i++)
      {
        string relativePath = lines[lineIndex++];

        long size = long.Parse(lines[lineIndex++]);

        uint hash = uint.Parse(lines[lineIndex++]);

        downloadSize += size;
      }

      return downloadSize;
    }

    /// <summary>
    /// Parses the same line format and queues each file as chunk i of newfiles.pack. The running
    /// totals passed in are returned with this version's files added, so several versions can be
    /// chained.
    /// </summary>
    public (long downloadSize, int blockCount) DownloadPack(string version, long downloadSize, int blockCount)
    {
      string versionRequest = Globals.GetWebRequest(Globals.GetTargetBlobPrefix() + version + "/newfiles.manifest", 1, true);

      if (string.IsNullOrEmpty(versionRequest))
      {
        return (downloadSize, blockCount);
      }

      string[] lines = versionRequest.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

      int lineIndex = 0;

      int totalFiles = int.Parse(lines[lineIndex++]);

      for (int i = 0; i < totalFiles; i++)
      {
        string relativePath = lines[lineIndex++];

        long size = long.Parse(lines[lineIndex++]);

        uint hash = uint.Parse(lines[lineIndex++]);

        downloadSize += size;

        blockCount++;

        ChunkDownloader.AddDownload(null,
                                    new Globals.VersionFileHistory() { FileLength = size, Hash = hash, VersionPath = relativePath },
                                    "Pack_" + version,
                                    Path.Combine(Globals.TempPath, $"Pack_{version}.{i}"),
                                    0,
                                    i,
                                    hash,
                                    Globals.GetTargetBlobPrefix() + version + "/newfiles.pack"
                                    );
      }

      return (downloadSize, blockCount);
    }

    /// <summary>
    /// Joins Pack_{version}.{n}.uncompressed for n = 0, 1, … until the first missing index, so a
    /// gap ends the join early. The result is then unpacked, and downloaded is returned incremented
    /// once per joined chunk.
    /// </summary>
    public long ExtractingPack(string version, long totalPackSize, long downloaded, CircularProgressBar.CircularProgressBar progressBar, Label toGo)
    {
      FileStream finalPack = File.Create(Path.Combine(Globals.TempPath, "Pack_" + version + ".full"));
      BinaryWriter finalPackWriter = new BinaryWriter(finalPack);

      int pack = 0;
      while (pack < int.MaxValue)
      {
        string packPath = Path.Combine(Globals.TempPath, $"Pack_{version}.{pack}.uncompressed");

        if (!File.Exists(packPath))
        {
          // Complete
          break;
        }
        else
        {
          BinaryReader packReader = new BinaryReader(File.OpenRead(Path.Combine(Globals.TempPath, $"Pack_{version}.{pack}.uncompressed")));
          downloaded++;

          if (toGo.InvokeRequired)
          {
            // Invoke runs synchronously, so the captured loop variable still holds the current
            // chunk index when the label is set.
            toGo.Invoke(new MethodInvoker(() =>
            {
              toGo.Text = $"Binding {pack}";
            }));
          }
          else
          {
            toGo.Text = $"Binding {pack}";
          }

          byte[] buffer = new byte[1024];
          while (packReader.BaseStream.Position < packReader.BaseStream.Length)
          {
            // Read a decompressed chunk and write the decompressed bytes to the destination file.
            int read = packReader.Read(buffer, 0, buffer.Length);
            finalPackWriter.Write(buffer, 0, read);
          }
          packReader.Close();

          if (progressBar.InvokeRequired)
          {
            progressBar.Invoke(new MethodInvoker(() =>
            {
              progressBar.Visible = true;
              // Capped at 100 because downloaded counts chunks while totalPackSize comes from the
              // caller.
              progressBar.Value = Math.Min(100, (int)((downloaded * 100) / totalPackSize));
            }));
          }
          else
          {
            progressBar.Visible = true;
            progressBar.Value = Math.Min(100, (int)((downloaded * 100) / totalPackSize));
          }
        }

        pack++;
      }

      finalPackWriter.Close();
      finalPack.Close();

      BinaryReader finalPackReader = new BinaryReader(File.OpenRead(Path.Combine(Globals.TempPath, "Pack_" + version + ".full")));

      int totalFiles = finalPackReader.ReadInt32();
      for (int i = 0; i < totalFiles; i++)
      {
        if (toGo.InvokeRequired)
        {
          toGo.Invoke(new MethodInvoker(() =>
          {
            toGo.Text = $"Copying {i}/{totalFiles}";
          }));
        }
        else
        {
          toGo.Text = $"Copying {i}/{totalFiles}";
        }

        // This layout has an extra Int32 before each length-prefixed path, unlike the one read by
        // ExtractFullPackToGameFolder.
        int relativePathLength = finalPackReader.ReadInt32();

        string relativePath = finalPackReader.ReadString();

        long size = finalPackReader.ReadInt64();

        uint hash = finalPackReader.ReadUInt32();

        // The whole entry is read into memory at once, unlike the 10 MB slices used elsewhere.
        byte[] rawBytes = finalPackReader.ReadBytes((int)size);

        // Entries ending in version.txt, compared case-insensitively, are read past but never
        // written.
        if (!relativePath.ToLower().EndsWith("version.txt"))
        {
          string fullPath = GetPathInAppFolder(relativePath);
          string path = Path.GetDirectoryName(fullPath);

          if (!Directory.Exists(path))
          {
            Directory.CreateDirectory(path);
          }

          using (BinaryWriter writer = new BinaryWriter(File.Create(fullPath)))
          {
            writer.Write(rawBytes);
          }
        }
      }

      finalPackReader.Close();

      // The joined pack is deleted, but the per-chunk .uncompressed files are left in the temp
      // folder.
      File.Delete(Path.Combine(Globals.TempPath, "Pack_" + version + ".full"));

      return downloaded;
    }
  }
}
