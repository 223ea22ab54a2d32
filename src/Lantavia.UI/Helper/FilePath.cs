using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace Lantavia.UI.Helper
{
    public class FilePath
    {
        public static string GetExcelSaveFilePath(string filter)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = filter,
                DefaultExt = ".csv",
                AddExtension = true
            };

            if (Application.Current.MainWindow is Window ownerWindow)
            {
                double ownerCenterX = ownerWindow.Left + ownerWindow.Width / 2;
                double ownerCenterY = ownerWindow.Top + ownerWindow.Height / 2;

                saveFileDialog.InitialDirectory = "C:\\";
                saveFileDialog.RestoreDirectory = true;

                if (saveFileDialog.ShowDialog() == true)
                {
                    return  saveFileDialog.FileName;
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    return saveFileDialog.FileName;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        public static bool IsFileLocked(string filePath)
        {
            return IsFileLocked(filePath, true);
        }

        /// <summary>
        /// بررسی می‌کند آیا فایل در حال استفاده است یا قفل شده.
        /// </summary>
        /// <param name="filePath">مسیر فایل</param>
        /// <param name="requireWriteAccess">اگر true باشد، دسترسی نوشتن هم چک می‌شود</param>
        public static bool IsFileLocked(string filePath, bool requireWriteAccess)
        {
            try
            {
                if (!File.Exists(filePath))
                    return false; // فایل وجود نداره، پس قفل نداره

                var access = requireWriteAccess ? FileAccess.ReadWrite : FileAccess.Read;

                // سعی می‌کنیم فایل رو باز کنیم (بدون اشتراک) برای بررسی قفل بودن
                using (File.Open(filePath, FileMode.Open, access, FileShare.None))
                {
                    // اگر به اینجا رسید یعنی فایل باز شد و قفل نبود
                }

                return false; // قفل نداره
            }
            catch (IOException)
            {
                // خطای باز کردن فایل => فایل قفل است
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // دسترسی به فایل رو نداره (می‌تونه یعنی قفل هم هست)
                return true;
            }
        }
    }
}
