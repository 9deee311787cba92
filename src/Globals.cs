/*
 * Holds the launcher's shared static state and helpers. A retrying HTTP GET feeds the version
 * checks, which take a version from a small JSON-like reply and compare it with the local
 * Version.txt or with the launcher's own build number. Other helpers measure folders and free
 * drive space, probe game files for locks by renaming them, grant the user full rights through an
 * elevated icacls, and start processes or move files. AppPath must be set before GetLocalVersion
 * runs, and LoginGUID before GetRemoteVersion. The nested classes describe JSON version data and
 * the native shell-execute record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using PantheonLauncher.Properties;

namespace PantheonLauncher
{
    public class Globals
    {
        private const int SW_NORMAL = 1;
        /// <summary>
        /// Cached by GetEXEPath, but recomputed on every call.
        /// </summary>
        private static string EXEPath;
        /// <summary>
        /// Game install folder under which GetLocalVersion looks for Version.txt; if it is null,
        /// Path.Combine throws.
        /// </summary>
        public static string AppPath;
        public static string TempPath;
        /// <summary>
        /// Sent as the loginGuid query parameter by GetRemoteVersion.
        /// </summary>
        public static string LoginGUID;
        public static bool ABORT;
        /// <summary>
        /// Set by AreWeRunningLatest when the launcher's build number differs from the remote one.
        /// </summary>
        public static bool ABORT_READY;
        public static bool FATAL_ERROR;
        public static bool HASHING;
        public static bool QuietMode;

        /// <summary>
        /// Environment tag for the getversion query; AreWeRunningLatest appends Patcher to it,
        /// giving PTRPatcher.
        /// </summary>
        public static string GetTargetEnv()
        {
            return "PTR";
        }

        public static string GetTargetBlobPrefix()
        {
            return Settings.Default.BuildsAddress;
        }

        /// <summary>
        /// Makes up to maxTries GET attempts and waits one second after each failure. It returns
        /// the body with lines joined by \n and with newlines trimmed from both ends. If every
        /// attempt fails, it returns an empty string, so callers cannot tell failure from an empty
        /// body. With maxTries 0 no request is made.
        /// </summary>
        public static string GetWebRequest(string url, int maxTries=4, bool bSilent=false)
        {
            var errStart = "";
            var errString = "";
            for (var i = 0; i < maxTries; i++)
            {
                try
                {
                    var sw = new Stopwatch();
                    sw.Restart();
                    var req = WebRequest.Create(url);
                    req.Timeout = 5000; // 5 second timeout
                    var stream = req.GetResponse().GetResponseStream();
                    // A null stream returns at once with no retry.
                    if (stream == null)
                    {
                        return string.Empty;
                    }

                    var sr = new StreamReader(stream);
                    var ret = "";
                    var line = sr.ReadLine();
                    while (line != null)
                    {
                        // ReadLine drops both \r\n and \n, so endings come out as \n; for example,
                        // "a\r\nb\r\n" becomes "a\nb".
                        ret += line + '\n';
                        line = sr.ReadLine();
                    }

                    // Closing the reader closes the response, which frees its connection for the
                    // next request (Mono keeps it until then).
                    sr.Close();

                    return ret.Trim('\n');
                }
                catch (Exception e)
                {
                    // Each failure overwrites the last, so only the final exception is printed,
                    // and only when bSilent is false.
                    errStart = "GWR: " + url;
                    errString = e + "";
                }
                Thread.Sleep(1000);
            }

            if (!bSilent)
            {
                Console.WriteLine(errStart);
                Console.WriteLine(errString);
            }

            return string.Empty;
        }

        public static string GetRemoteVersion()
        {
            // The reply is split on braces and colons, so {"Value":"1.2.3"} gives ["",
            // "\"Value\"", "\"1.2.3\"", ""]; item 2, stripped of spaces and quotes, is 1.2.3.
            var remoteList = GetWebRequest(
                    Settings.Default.LoginAddress + "/getversion?targetEnv=" + GetTargetEnv() + "&loginGuid=" +
                    LoginGUID)
                .Split('{', '}', ':');
            // A failed request yields an empty string, which splits into a single part, so the
            // version comes back empty.
            if (remoteList.Length < 3)
            {
                return "";
            }

            return remoteList[2].Trim().Trim('"');
        }

        public static string GetFileVersion(string filePath)
        {
            if (!File.Exists(filePath)) return string.Empty;
            // Version.txt holds JSON in the shape of StreamingVersion, and only Value is returned.
            // JSON that is just null gives an empty string, while malformed JSON throws out of
            // this method.
            var data = JsonConvert.DeserializeObject<StreamingVersion>(File.ReadAllText(filePath));
            if (data == null) return "";
            return data.Value;
        }

        /// <summary>
        /// Returns false only on an access-denied error. A missing folder counts as unlocked, and
        /// any other error is printed and the scan moves on.
        /// </summary>
        public static bool CheckAppFilesForLocking(string appPath)
        {
            if (!Directory.Exists(appPath))
            {
                return true; // doesn't exist so no locking
            }

            var allFiles = Directory.GetFiles(appPath, "*.*", SearchOption.AllDirectories);
            var bLocked = true;
            // we are attempting to rename and restore the .exe, check for lock

            bool bVersion;
            foreach (var filePath in allFiles)
            {
                try
                {
                    // An UnauthorizedAccessException here or from either move ends the scan at
                    // once with false.
                    var security = File.GetAccessControl(filePath);
                    var rules = security.GetAccessRules(true, true, typeof(NTAccount));
                    foreach (AuthorizationRule rule in rules)
                    {
                    }

                    bVersion = filePath.ToLower().EndsWith("version.txt");
                    // bLocked is true, so this holds for every file. Each file is renamed to its
                    // name plus "_" and back; for example, Pantheon.exe becomes Pantheon.exe_ and
                    // then Pantheon.exe again. A file held open elsewhere makes a move throw.
                    if ((bVersion || filePath.ToLower().EndsWith("pantheon.exe")) | bLocked)
                    {
                        var temp = filePath + "_";
                        File.Move(filePath, temp);
                        File.Move(temp, filePath);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    // Handle unauthorized access exception
                    Console.WriteLine("Access denied to " + filePath);
                    return false;
                }
                catch (Exception ex)
                {
                    // Handle other potential exceptions
                    Console.WriteLine("An error occurred: " + ex.Message);
                }
            }

            return true;
        }

        /// <summary>
        /// Searches the whole tree, ignoring case, for a path ending in pantheonlauncher.exe; a
        /// missing folder gives false.
        /// </summary>
        public static bool CheckForLauncher(string appPath)
        {
            if (!Directory.Exists(appPath))
            {
                return false; // doesn't exist
            }

            var allFiles = Directory.GetFiles(appPath, "*.*", SearchOption.AllDirectories);
            foreach (var filePath in allFiles)
            {
                if (filePath.ToLower().EndsWith("pantheonlauncher.exe"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or the unit is TB, then prints up to two
        /// decimals. For example, 1536 gives 1.5 KB and 5368709120 gives 5 GB. Negative sizes skip
        /// the loop and print in B.
        /// </summary>
        public static string GetSizeStr(long size)
        {
            string[] sizes = {"B", "KB", "MB", "GB", "TB"};
            var order = 0;
            double len = size;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }

            return string.Format("{0:0.##} {1}", len, sizes[order]);
        }

        public static bool TryGrantingAccess(string appPath)
        {
            string userName = Environment.UserName;
            // icacls grants the current user full control (F) on appPath, and /T applies it to
            // every file and subfolder below it.
            var arguments = "\"" + appPath + "\" /grant \"" + userName + ":(F)\" /T";

            // Prepare the process to run the command as an administrator
            var startInfo = new ProcessStartInfo
            {
                FileName = "icacls",
                Arguments = arguments,
                Verb = "runas", // This specifies the process to be started with elevated privileges
                UseShellExecute = true,
                CreateNoWindow = true
            };

            try
            {
                var process = new Process {StartInfo = startInfo};
                process.Start();
                // Blocks until icacls exits; its exit code is not read, so true means only that
                // the process started and ended.
                process.WaitForExit();

                Console.WriteLine("Permissions modified successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred: " + ex.Message);
                return false;
            }

            return true;
        }

        // local version
        public static string GetLocalVersion()
        {
            // 0.0.0 is returned when Version.txt is missing; a file whose JSON is null gives an
            // empty string instead.
            var localVersion = "0.0.0";
            if (File.Exists(Path.Combine(AppPath, "Pantheon_Data/StreamingAssets/Version.txt")))
            {
                localVersion = GetFileVersion(Path.Combine(AppPath, "Pantheon_Data/StreamingAssets/Version.txt"));
            }

            return localVersion;
        }

        public static string GetEXEPath()
        {
            // BaseDirectory ends with a separator, so GetDirectoryName strips only that; for
            // example, C:\Games\Launcher\ becomes C:\Games\Launcher, not its parent.
            EXEPath = AppContext.BaseDirectory;
            EXEPath = Path.GetDirectoryName(EXEPath);
            return EXEPath;
        }

        public static bool AreWeRunningLatest()
        {
            // 187 is the launcher's own build number; it is printed here and compared with the
            // remote patcher version below.
            Console.WriteLine("Pantheon Launcher v" + "187");
            Console.WriteLine("Game: [" + Settings.Default.AppPath + "]");
            // Asks for the PTRPatcher version with no login GUID; a failed request splits into
            // fewer than three parts and returns false with no prompt.
            var sVersion = GetWebRequest(Settings.Default.LoginAddress + "/getversion?targetEnv=" + GetTargetEnv() + "Patcher");
            var remoteList = sVersion.Split('{', '}', ':');
            if (remoteList.Length < 3)
            {
                return false;
            }
            sVersion = remoteList[2].Trim().Trim('"');
            // needs update - trigger download to web browser
            var freshest = "187" == sVersion;
            if (!freshest)
            {
                // The mismatch is recorded in ABORT_READY before the dialog blocks.
                ABORT_READY = true;
                var message =
                    "New version of the Pantheon launcher is available to download\n\nPress the ok button to automatically download it via your web browser.\n\nOnce it has downloaded, run the new installer.";
                const string caption = "New Pantheon Launcher Available!";
                var buttons = MessageBoxButtons.OK;
                var result = MessageBox.Show(message, caption, buttons);
                if (result == DialogResult.OK)
                {
                    // Hands the installer link for the remote version to the shell, which opens it
                    // in the default browser.
                    Process.Start("https://www.launcher.example/wp-content/uploads/clients/PantheonPTRSetup_"+ sVersion+ ".exe");
                }
            }

            return freshest;
        }

        /// <summary>
        /// Sums the byte lengths of every file in the tree. A missing path throws
        /// DirectoryNotFoundException, and an empty folder gives 0.
        /// </summary>
        public static long GetFolderSize(string path)
        {
            long size = 0;

            // Get all files in the directory and subdirectories
            var files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                size += fileInfo.Length; // Add file size in bytes
            }

            return size;
        }

        public static bool CheckForValidInstallLocation(string location, long spaceNeeded)
        {
            // Only the drive at the root of location is checked. A relative location has an empty
            // root, which DriveInfo rejects with an exception.
            var d = new DriveInfo(Path.GetPathRoot(location));
            var freeBytes = d.AvailableFreeSpace;
            // AvailableFreeSpace takes the user's disk quota into account; for example, 10 GB free
            // against 12 GB needed shows the dialog and returns false.
            if (freeBytes < spaceNeeded)
            {
                MessageBox.Show("Not enough space on the " + Path.GetPathRoot(location) + " drive.\n\nYou have " +
                                GetSizeStr(freeBytes) + " free.\n\nYou need at least " +
                                GetSizeStr(spaceNeeded) +
                                " free to install the game.\n\nPlease free up some space and run the launcher again.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts appPath through the shell with the given window style and working folder, and
        /// returns the Process without waiting, leaving any waiting to the caller.
        /// </summary>
        public static Process RunAppBackground(string appPath, string workingFolder, string args,
            ProcessWindowStyle winStyle)
        {
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WindowStyle = winStyle,
                FileName = appPath,
                WorkingDirectory = workingFolder,
                Arguments = args
            };

            var process = new Process {StartInfo = info};
            process.Start();

            return process;
        }

        /// <summary>
        /// Moves only the files directly inside sourceDir, not its subfolders. Every error is
        /// printed instead of thrown.
        /// </summary>
        public static void MoveFolderContents(string sourceDir, string destDir)
        {
            try
            {
                // Check if source directory exists
                if (!Directory.Exists(sourceDir))
                {
                    Console.WriteLine("Source directory does not exist or could not be found: " + sourceDir);
                    return;
                }

                // Check if destination directory exists; if not, create it
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }

                // Get the files in the source folder and move them
                var files = Directory.GetFiles(sourceDir);
                foreach (var file in files)
                {
                    var name = Path.GetFileName(file);
                    var dest = Path.Combine(destDir, name);
                    // File.Move throws if a file with the same name already exists at the
                    // destination, which ends the loop with only some files moved.
                    File.Move(file, dest);
                }

                // Delete the source directory if it's empty
                if (Directory.GetFiles(sourceDir).Length == 0 && Directory.GetDirectories(sourceDir).Length == 0)
                {
                    Directory.Delete(sourceDir);
                }

                Console.WriteLine("Files moved successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("The process failed: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Native shell launch that takes a SHELLEXECUTEINFO by reference.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteEx")]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        /// <summary>
        /// Shape of the Version.txt JSON read by GetFileVersion; only Value is returned there.
        /// </summary>
        [Serializable]
        public class StreamingVersion
        {
            public string Value;
            public string BuildTime;
        }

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

        public class PantheonBuildVersion
        {
            public string Value;
            public string BuildTime;
        }

        /// <summary>
        /// Build manifest: one VersionFileData per file, each carrying a list of VersionFileHistory
        /// entries.
        /// </summary>
        public class VersionManifest2
        {
            public string BuildNumber;
            public List<VersionFileData> Files = new List<VersionFileData>();
        }

        /// <summary>
        /// Sequential layout with CharSet.Auto lays out the fields in the order the native record
        /// expects, and the string fields marshal as platform text pointers. Win32 requires cbSize
        /// to hold the record's marshalled size before a call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;

            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;

            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }
    }
}
