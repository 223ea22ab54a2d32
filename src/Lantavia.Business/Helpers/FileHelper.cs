/*
 * Static file helpers. ReadAllTextAsync and WriteAllTextAsync run the blocking UTF-8 File calls on
 * the thread pool through Task.Run, so the caller's thread is not held. A write first creates any
 * missing parent folders and can then open Explorer with the written file selected. ClearDirectory
 * and EnsureDirectory run synchronously.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Lantavia.Business.Helpers
{
    public static class FileHelper
    {
        public static Task<string> ReadAllTextAsync(string path)
        {
            return Task.Run(() => File.ReadAllText(path, Encoding.UTF8));
        }
        public static Task WriteAllTextAsync(string path, string text, bool openFolderAfterWrite = false)
        {
            return Task.Run(() =>
            {
                // GetDirectoryName returns an empty string for a bare file name such as "a.txt",
                // so nothing is created and the file lands in the current directory.
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);

                File.WriteAllText(path, text, Encoding.UTF8);

                if (openFolderAfterWrite)
                {

                    try
                    {
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
                    }
                    catch
                    {
                        throw new Exception("");
                    }
                }
            });
        }

        /// <summary>
        /// Deletes only the files directly inside the folder, leaving subfolders and their contents
        /// in place, and does nothing when the folder does not exist.
        /// </summary>
        public static void ClearDirectory(string directoryPath)
        {
            if (!Directory.Exists(directoryPath)) return;
            foreach (var file in Directory.GetFiles(directoryPath))
            {
                File.Delete(file);
            }
        }
        public static void EnsureDirectory(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
