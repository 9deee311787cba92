using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

namespace PantheonLauncher.Tests
{
    /// <summary>
    /// Win_HashLocal's manifest handed to Win_Patcher, as Form1 joins them when the installed build
    /// is the latest.
    /// </summary>
    public class RepairTests : LauncherTest
    {
        private void Verify(string latest)
        {
            // onDone goes only to the patcher, so RunToEnd waits for hashing and patching to
            // finish.
            RunToEnd(onDone => new Win_HashLocal().Run(ProgressBar, Status, DataRate, ToGo,
                manifest => new Win_Patcher().Run(manifest, latest, ProgressBar, Status, DataRate, ToGo, onDone)));
        }

        private Globals.VersionManifest2 LocalManifest()
        {
            Globals.VersionManifest2 result = null;
            // The callback keeps the manifest and signals done itself, so only hashing runs.
            RunToEnd(onDone => new Win_HashLocal().Run(ProgressBar, Status, DataRate, ToGo, manifest => { result = manifest; onDone(); }));
            return result;
        }

        [Fact]
        public void RunHealsChangedDamagedAndMissingFiles()
        {
            DirectoryCopier.CopyDirectory(Path.Combine(Builds, "1.0.0.2"), Globals.AppPath, true);
            string data = Path.Combine(Globals.AppPath, "Pantheon_Data");
            File.Copy(Path.Combine(Builds, "1.0.0.1", "Pantheon_Data", "world.txt"), Path.Combine(data, "world.txt"), true);
            File.WriteAllText(Path.Combine(data, "readme.txt"), "damaged");
            File.Delete(Path.Combine(data, "new.txt"));
            File.Delete(Path.Combine(Globals.AppPath, "Pantheon.exe"));

            Verify("1.0.0.2");

            Assert.False(Globals.FATAL_ERROR);
            var remote = JsonConvert.DeserializeObject<Globals.VersionManifest2>(Globals.GetWebRequest(Globals.GetTargetBlobPrefix() + "1.0.0.2/manifest2.txt"));
            // Both sides become sorted "path hash" strings, so order does not matter, and local
            // backslashes are turned into '/' to match remote paths.
            Assert.Equal(
                remote.Files.Select(f => f.FilePath + " " + f.Hash).OrderBy(f => f),
                LocalManifest().Files.Select(f => f.FilePath.Replace('\\', '/') + " " + f.Hash).OrderBy(f => f));
            Assert.Equal(Files(Path.Combine(Builds, "1.0.0.2")), Files(Globals.AppPath));
        }

        [Fact]
        public void RunEndsWhenTheGameFolderCannotBeReadOrWritten()
        {
            DirectoryCopier.CopyDirectory(Path.Combine(Builds, "1.0.0.2"), Globals.AppPath, true);
            string data = Path.Combine(Globals.AppPath, "Pantheon_Data");

            // A file that another program holds open is left out of the manifest.
            using (new FileStream(Path.Combine(data, "world.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                // FileShare.None keeps every other opener out of world.txt until the using block
                // ends.
                Assert.DoesNotContain(LocalManifest().Files, f => f.FilePath.EndsWith("world.txt"));
            }

            // A folder that stands where a missing file goes fails the repair.
            File.Delete(Path.Combine(data, "new.txt"));
            // A folder named new.txt blocks the repair from writing the missing file.
            Directory.CreateDirectory(Path.Combine(data, "new.txt"));
            Verify("1.0.0.2");
            Assert.True(Globals.FATAL_ERROR);

            // A Version.txt that is not JSON gives an empty manifest.
            File.WriteAllText(Path.Combine(data, "StreamingAssets", "Version.txt"), "{");
            // The hashing callback still fires, with a manifest that has no files.
            Assert.Empty(LocalManifest().Files);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFileThatCannotBePatchedIsAFatalErrorCountedOnceAndKept(bool locked)
        {
            // x has one delta after the local content, and the delta as served is damaged.
            var file = new Globals.VersionFileData { FilePath = "x", Hash = 2 };
            file.History.Add(new Globals.VersionFileHistory { VersionPath = "1.0.0.1/files/x", Hash = 1, Segments = { 1 } });
            file.History.Add(new Globals.VersionFileHistory { VersionPath = "1.0.0.2/deltas/x", Hash = 2, Segments = { 1 } });
            var local = new Globals.VersionManifest2();
            local.Files.Add(new Globals.VersionFileData { FilePath = "x", Hash = 1 });
            string x = Path.Combine(Globals.AppPath, "x");
            Directory.CreateDirectory(Globals.AppPath);
            File.WriteAllText(x, "base");
            var delta = new MemoryStream();
            // The bytes are valid gzip, so decompression succeeds, but what comes out is not a
            // delta.
            using (var gzip = new GZipStream(delta, CompressionMode.Compress))
            {
                // 11 is the UTF-8 byte length of "not a delta".
                gzip.Write(Encoding.UTF8.GetBytes("not a delta"), 0, 11);
            }

            using (var server = new ScriptedServer())
            using (locked ? new FileStream(x, FileMode.Open, FileAccess.Read, FileShare.None) : null)
            {
                server.Answer("/1.0.0.2/manifest2.txt", JsonConvert.SerializeObject(new Globals.VersionManifest2 { BuildNumber = "1.0.0.2", Files = { file } }));
                // Chunk requests carry a ".0" suffix after the history's VersionPath, as in
                // ChunkDownloaderFetchesABlobThatFailsItsHashAgain.
                server.Answer("/1.0.0.2/deltas/x.0", delta.ToArray());
                // The base constructor points BuildsAddress back at the sample server before the
                // next test.
                Properties.Settings.Default["BuildsAddress"] = server.Address;

                RunToEnd(onDone => new Win_Patcher().Run(local, "1.0.0.2", ProgressBar, Status, DataRate, ToGo, onDone));
            }

            // A second notice of the same file would come within the patcher's next poll.
            Thread.Sleep(1000);
            Assert.True(Globals.FATAL_ERROR);
            // "1/1 files" shows that the one failing file was counted once.
            Assert.Equal("1/1 files", ToGo.Text);
            // The failed patch leaves the local content as it was, whether or not the file was
            // locked.
            Assert.Equal("base", File.ReadAllText(x));
        }

        [Fact]
        public void AManifestPathOutsideTheGameFolderIsAFatalErrorAndWritesNothing()
        {
            // With AppPath at Work/App, "../x" resolves to Work/x, outside the game folder.
            var file = new Globals.VersionFileData { FilePath = "../x", Hash = 2 };
            file.History.Add(new Globals.VersionFileHistory { VersionPath = "1.0.0.2/files/x", Hash = 2, Segments = { 1 } });
            var local = new Globals.VersionManifest2();
            local.Files.Add(new Globals.VersionFileData { FilePath = "../x", Hash = 1 });

            // Work must exist for the GetFiles check below, even if the patcher creates nothing.
            Directory.CreateDirectory(Work);
            using (var server = new ScriptedServer())
            {
                server.Answer("/1.0.0.2/manifest2.txt", JsonConvert.SerializeObject(new Globals.VersionManifest2 { BuildNumber = "1.0.0.2", Files = { file } }));
                Properties.Settings.Default["BuildsAddress"] = server.Address;

                RunToEnd(onDone => new Win_Patcher().Run(local, "1.0.0.2", ProgressBar, Status, DataRate, ToGo, onDone));

                Assert.True(Globals.FATAL_ERROR);
                // The fatal error comes before any download of the file.
                Assert.False(server.Requests.ContainsKey("/1.0.0.2/files/x.0"));
                // The search covers all of Work, so a stray x written to Work or under App would
                // both be found.
                Assert.Empty(Directory.GetFiles(Work, "x*", SearchOption.AllDirectories));
            }
        }
    }
}
