using System;
using System.IO;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File system helpers of the setup.
    /// </summary>
    public static class Filesystem
    {
        /// <summary>
        /// Copies the given files, relative to the source directory, into the destination directory and overwrites existing ones.
        /// </summary>
        /// <param name="files">File names relative to sourceDir.</param>
        /// <param name="sourceDir">Directory to copy from.</param>
        /// <param name="destinationDir">Directory to copy to.</param>
        /// <returns>False if one file could not be copied.</returns>
        public static bool SimpleCopyAdditionalFiles(string[] files, string sourceDir, string destinationDir)
        {
            bool result = true;
            // A null files array throws here, before any try block is entered.
            foreach (string file in files)
            {
                try
                {
                    string target = Path.Combine(destinationDir, file);
                    // This creates the subfolders of relative names such as "sub\a.txt", and it
                    // does nothing if they already exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(Path.Combine(sourceDir, file), target, true);
                }
                catch (Exception ex)
                {
                    // A failing file is logged and the remaining files are still copied. The
                    // method returns false if any copy failed.
                    Logger.Instance.LogErrorMessage("Can't copy file \"{0}\" to \"{1}\": {2}", file, destinationDir, ex.Message);
                    result = false;
                }
            }
            return result;
        }
    }
}
