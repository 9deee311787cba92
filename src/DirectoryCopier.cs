/*
 * Copies a directory's files into a destination folder, creating the folder if needed, and, when
 * asked, repeats this for each subfolder.
 */
using System.IO;

namespace PantheonLauncher
{ 
    public class DirectoryCopier
    {
        public static void CopyDirectory(string sourceDir, string destDir, bool copySubDirs)
        {
            var dir = new DirectoryInfo(sourceDir);

            if (!dir.Exists)
            {
                // A missing source fails at once, before anything is created at the destination.
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDir);
            }

            // Subfolders are listed before the destination is created, so a destination placed
            // directly inside the source is not copied into itself at this level.
            var dirs = dir.GetDirectories();

            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var tempPath = Path.Combine(destDir, file.Name);
                // Overwrite is false, so an existing file at the destination throws IOException
                // and leaves the copy partly done.
                file.CopyTo(tempPath, false);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (var subdir in dirs)
                {
                    var tempPath = Path.Combine(destDir, subdir.Name);
                    CopyDirectory(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }
    }
}
