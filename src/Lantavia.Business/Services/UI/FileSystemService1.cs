/*
 * Offers the same existence check and shell-based opening of folders and files as
 * FileSystemService, but without implementing the interface. Both actions call Process.Start with
 * shell execution and let any exception it raises reach the caller unchanged.
 */
using System.Diagnostics;
using System.IO;

namespace Lantavia.Business.Services.UI
{   public class FileSystemService1
    {
        public bool FileExists(string filePath)
            => !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath);

        /// <summary>
        /// Opens the folder containing the file (Explorer) and does NOT select or open the file.
        /// </summary>
        public void OpenContainingFolder(string filePath)
        {
            // Only blank input is rejected here, not a missing file, so the folder still opens
            // when the file is gone as long as its directory exists.
            if (string.IsNullOrWhiteSpace(filePath))
                return;

            try
            {
                // Path.GetDirectoryName yields no folder for a bare file name or a root path,
                // which ends the call quietly.
                string? folder = Path.GetDirectoryName(filePath);
                if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                    return;

                Process.Start(new ProcessStartInfo
                {
                    FileName = folder,
                    UseShellExecute = true
                });
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Opens the saved file using the default associated program.
        /// </summary>
        public void OpenFile(string filePath)
        {
            if (!FileExists(filePath))
                return;

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            catch
            {
                throw;
            }
        }
    }
}
