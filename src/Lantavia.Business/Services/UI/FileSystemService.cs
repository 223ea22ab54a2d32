/*
 * Wraps shell actions on a file path for the UI. Each public action first calls FileExists, so a
 * blank or missing path makes it return silently. Otherwise it hands a path to Process.Start with
 * shell execution, and the operating system picks the program to run.
 */
using System.Diagnostics;
using System.IO;

namespace Lantavia.Business.Services.UI
{
    public class FileSystemService : IFileSystemService
    {
        public bool FileExists(string filePath)
            => !string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath);

        public void OpenContainingFolder(string filePath)
        {
            if (!FileExists(filePath))
                return;

            string? folder = Path.GetDirectoryName(filePath);
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                return;

            Process.Start(new ProcessStartInfo
            {
                FileName = folder,
                UseShellExecute = true
            });
        }

        public void OpenContainingFolderAndSelectFile(string filePath)
        {
            if (!FileExists(filePath))
                return;

            // Explorer receives the /select switch with the path in quotes, so a path with spaces
            // stays one argument and the file is highlighted inside its folder.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filePath}\"",
                UseShellExecute = true
            });
        }

        public void OpenFile(string filePath)
        {
            if (!FileExists(filePath))
                return;

            Process.Start(new ProcessStartInfo
            {
                FileName = filePath,
                UseShellExecute = true
            });
        }
    }
}
