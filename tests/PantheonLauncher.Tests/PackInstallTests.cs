/*
 * Checks that Win_PatchNew installs builds from packs served by the sample builds server. Each
 * test runs InstallWithPacks from LauncherTest, then compares the game folder with the matching
 * build folder file by file and checks which `.bin` packs remain beside the exe. The last test
 * drives ChunkDownloader directly against a ScriptedServer that serves a damaged body first and
 * the good body after it.
 */
using System.Data.HashFunction.xxHash;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace PantheonLauncher.Tests
{
    /// <summary>
    /// Win_PatchNew.Run, whose packs come in through ChunkDownloader.
    /// </summary>
    public class PackInstallTests : LauncherTest
    {
        private static string StoredPack(string version)
        {
            return Path.Combine(Globals.GetEXEPath(), version + ".bin");
        }

        private void AssertInstalled(string version)
        {
            // Files maps each relative path to its base64 content, so equality means no extra,
            // missing or differing file.
            Assert.Equal(Files(Path.Combine(Builds, version)), Files(Globals.AppPath));
            Assert.Equal(version, Globals.GetLocalVersion());
        }

        [Fact]
        public void RunInstallsTheLatestBuildIntoAnEmptyGameFolder()
        {
            // Current "0.0.0" has no stored pack, so the full pack is the only choice.
            InstallWithPacks("1.0.0.2", "0.0.0");

            AssertInstalled("1.0.0.2");
            Assert.True(File.Exists(StoredPack("1.0.0.2")));
        }

        [Fact]
        public void RunTakesTheDeltaPackWhenTheInstalledBuildsPackIsBesideTheExe()
        {
            // Installed while 1.0.0.1 was the latest build, which leaves 1.0.0.1.bin beside the exe.
            string onlyFirst = Path.Combine(Work, "builds");
            DirectoryCopier.CopyDirectory(Path.Combine(Builds, "1.0.0.1"), Path.Combine(onlyFirst, "1.0.0.1"), true);
            using (var first = StartServer(onlyFirst))
            {
                PointAt(first);
                InstallWithPacks("1.0.0.1", "0.0.0");
            }

            Assert.True(File.Exists(StoredPack("1.0.0.1")));

            PointAt(SampleServer);
            InstallWithPacks("1.0.0.2", "1.0.0.1");

            AssertInstalled("1.0.0.2");
            // Only the delta path uses up the installed build's pack.
            Assert.False(File.Exists(StoredPack("1.0.0.1")));
            Assert.True(File.Exists(StoredPack("1.0.0.2")));
        }

        [Fact]
        public void RunDeletesADamagedStoredPackAndFetchesTheFullPack()
        {
            File.WriteAllBytes(StoredPack("1.0.0.2"), new byte[] { 5, 0, 0, 0 });

            InstallWithPacks("1.0.0.2", "1.0.0.1");

            AssertInstalled("1.0.0.2");
            // A length above the four bytes written above shows that the pack was fetched anew.
            Assert.True(new FileInfo(StoredPack("1.0.0.2")).Length > 4);
        }

        [Fact]
        public void RunEndsAsAFailureWhenAFileOfThePackCannotBeWritten()
        {
            // A folder stands where the pack puts a file.
            Directory.CreateDirectory(Path.Combine(Globals.AppPath, "Pantheon_Data", "readme.txt"));

            InstallWithPacks("1.0.0.2", "0.0.0");

            // The base constructor clears FATAL_ERROR, so true here comes from this run.
            Assert.True(Globals.FATAL_ERROR);
        }

        [Fact]
        public void ChunkDownloaderFetchesABlobThatFailsItsHashAgain()
        {
            byte[] good = Encoding.UTF8.GetBytes("the chunk as stored");
            byte[] damaged = (byte[])good.Clone();
            // XOR with 0xFF flips every bit of the middle byte, so the hash no longer matches.
            damaged[damaged.Length / 2] ^= 0xFF;
            // The expected hash is the first four bytes of the xxHash digest of the good body,
            // read as a uint.
            uint hash = System.BitConverter.ToUInt32(xxHashFactory.Instance.Create().ComputeHash(good).Hash, 0);

            using (var server = new ScriptedServer())
            {
                // The first request gets the damaged body, and every later one gets the good body.
                server.Answer("/blob.0", damaged, good);
                string savePath = Path.Combine(Globals.TempPath, "sub", "blob.0");
                // ChunkDownloader's state is static, so a reset clears downloads left by earlier
                // tests.
                ChunkDownloader.ResetAll();

                // Kept as downloaded, as Win_PatchNew keeps pack chunks, so only the hash can refuse it.
                ChunkDownloader.AddDownload(null, new Globals.VersionFileHistory(), "blob", savePath, 0, 0, hash, server.Address + "blob").IgnoreCompression = true;
                // Polls at most 100 times with 100 ms sleeps, about ten seconds in all.
                for (int i = 0; i < 100 && ChunkDownloader.completed.Count == 0; i++)
                {
                    ChunkDownloader.Tick();
                    Thread.Sleep(100);
                }

                Assert.Single(ChunkDownloader.completed);
                // Two requests are expected: the damaged body is refused, then the good one is
                // kept.
                Assert.Equal(2, server.Requests["/blob.0"]);
                Assert.Equal(good, File.ReadAllBytes(savePath));
            }
        }
    }
}
