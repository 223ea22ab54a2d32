namespace Lantavia.UI.Helper
{
    /// <summary>
    /// نسخه پشتیبان از فایل دیتابیس، پیش از آنکه مهاجرت (Migrate) آن را تغییر دهد
    /// </summary>
    public static class DatabaseBackupHelper
    {
        public static string BackupDatabase(string dbFileName)
        {
            if (!File.Exists(dbFileName))
                return null;

            string backupPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dbFileName)),
                $"{Path.GetFileNameWithoutExtension(dbFileName)}_backup_{DateTime.Now:yyyyMMdd_HHmmss}{Path.GetExtension(dbFileName)}");
            File.Copy(dbFileName, backupPath, overwrite: true);
            return backupPath;
        }
    }
}
