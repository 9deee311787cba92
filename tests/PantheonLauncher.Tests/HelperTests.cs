/*
 * Checks the launcher's folder and file helpers against small trees that each test writes under
 * the base class's Work folder. MakeFile creates any missing parent folders and fills each file
 * with zeros, so the assertions depend only on paths and sizes.
 */
using System.IO;
using Xunit;

namespace PantheonLauncher.Tests
{
    /// <summary>
    /// The folder and file helpers that Globals, DirectoryCopier and Win_HashLocal offer a caller.
    /// </summary>
    public class HelperTests : LauncherTest
    {
        private string MakeFile(string relativePath, int size)
        {
            string path = Path.Combine(Work, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Zero bytes are enough, because no assertion here reads file content except the
            // version test, which overwrites it.
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        [Fact]
        public void CopyDirectoryCopiesSubfoldersAndRefusesToOverwrite()
        {
            MakeFile("src/a.txt", 3);
            MakeFile("src/sub/b.txt", 5);
            string dest = Path.Combine(Work, "dest");

            DirectoryCopier.CopyDirectory(Path.Combine(Work, "src"), dest, true);

            Assert.Equal(5, new FileInfo(Path.Combine(dest, "sub", "b.txt")).Length);
            // The second copy meets files that already exist in dest, and the test expects an
            // IOException rather than an overwrite.
            Assert.Throws<IOException>(() => DirectoryCopier.CopyDirectory(Path.Combine(Work, "src"), dest, true));
        }

        [Fact]
        public void MoveFolderContentsMovesTopLevelFilesAndRemovesTheEmptiedSource()
        {
            MakeFile("full/a.txt", 1);
            MakeFile("full/sub/b.txt", 1);
            MakeFile("flat/c.txt", 1);

            Globals.MoveFolderContents(Path.Combine(Work, "full"), Path.Combine(Work, "dest"));
            Globals.MoveFolderContents(Path.Combine(Work, "flat"), Path.Combine(Work, "dest"));

            Assert.True(File.Exists(Path.Combine(Work, "dest", "a.txt")));
            // Only the top-level a.txt moves, so full still holds sub/b.txt and is kept, while
            // flat held a single file and is removed once emptied.
            Assert.True(File.Exists(Path.Combine(Work, "full", "sub", "b.txt")));
            Assert.True(File.Exists(Path.Combine(Work, "dest", "c.txt")));
            Assert.False(Directory.Exists(Path.Combine(Work, "flat")));
        }

        [Fact]
        public void GetFolderSizeSumsEveryFileBelow()
        {
            MakeFile("a.txt", 100);
            MakeFile("sub/deeper/b.txt", 23);

            // 100 + 23 = 123, so the two-level-deep file is counted too.
            Assert.Equal(123, Globals.GetFolderSize(Work));
        }

        [Fact]
        public void GetSizeStrScalesToTheLargestUnitUpToTB()
        {
            // 1536 / 1024 = 1.5 KB; 5000 TB stays in TB because no larger unit follows it.
            Assert.Equal("1.5 KB", Globals.GetSizeStr(1536));
            Assert.Equal("5000 TB", Globals.GetSizeStr(5000L * 1024 * 1024 * 1024 * 1024));
        }

        [Fact]
        public void CheckForLauncherFindsTheLauncherInAnySubfolder()
        {
            MakeFile("game/data/readme.txt", 1);
            Assert.False(Globals.CheckForLauncher(Path.Combine(Work, "game")));

            // The upper-case extension still has to match for this to pass.
            MakeFile("game/bin/PantheonLauncher.EXE", 1);
            Assert.True(Globals.CheckForLauncher(Path.Combine(Work, "game")));
        }

        [Fact]
        public void ScanFolderForSmallFilesLeavesOutFilesOfTenMegabytesOrMore()
        {
            MakeFile("small.bin", 1000);
            MakeFile("sub/small.bin", 24);
            MakeFile("large.bin", 10 * 1024 * 1024);

            // 1000 + 24 = 1024 bytes in 2 files; large.bin is exactly 10 * 1024 * 1024 bytes and
            // is left out, so that size already counts as too large.
            Assert.Equal((1024L, 2), Win_HashLocal.ScanFolderForSmallFiles(Work));
        }

        [Fact]
        public void GetFileVersionReadsTheValueOfVersionTxt()
        {
            string path = MakeFile("Version.txt", 0);
            File.WriteAllText(path, "{\"Value\":\"1.2.3.4\",\"BuildTime\":\"today\"}");

            Assert.Equal("1.2.3.4", Globals.GetFileVersion(path));
            // A missing file gives an empty string instead of an exception.
            Assert.Equal("", Globals.GetFileVersion(Path.Combine(Work, "missing.txt")));
        }
    }
}
