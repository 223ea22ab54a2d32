using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Reflection;
using System.Windows;
using Lantavia.Business;

namespace Lantavia.UI.Helper
{
    public class UpdateService
    {
        private readonly string DateUrl = "http://updates.example/update/Lantavia/DateTime.txt";
        private readonly string versionUrl = "http://updates.example/update/Lantavia/version.txt"; // یا هر جای دیگری که فایل نسخه را میزبانی می‌کنید
        private readonly string installerUrl = "https://updates.example/update/Lantavia/Setup_Lantavia.exe";
        private readonly string tempInstallerPath = Path.Combine(Path.GetTempPath(), "Lantavia_Update.exe");

        /// <summary>
        /// گرفتن نسخه فعلی برنامه
        /// </summary>
        public string GetCurrentVersion()
        {
            return BuyerInfo.GetCurrentVersion();
        }

        /// <summary>
        /// بررسی آپدیت: چک کردن اینترنت، نسخه آخر سرور، پرسیدن کاربر و اجرای از متد اینم برای دانلود و اجرا
        /// </summary>
        public async Task CheckForUpdateAsync()
        {
            try
            {
                var currentVersion = GetCurrentVersion();
                string latestVersion = await GetLatestVersionAsync();

                if (IsError(latestVersion))
                {
                    MessageBox.Show("ارتباط با سرور بروزرسانی ممکن نیست. لطفاً دوباره تلاش کنید.", "بروزرسانی", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return; // خطا رخ داده، بازگشت
                }

                if (IsNewVersionAvailable(currentVersion, latestVersion))
                {
                    var result = MessageBox.Show($"نسخه جدید ({latestVersion}) در دسترس است. آیا مایل به بروزرسانی هستید؟",
                        "بروزرسانی", MessageBoxButton.YesNo, MessageBoxImage.Information);

                    if (result == MessageBoxResult.Yes)
                    {
                        await DownloadInstallerAsync();
                        RunInstaller();
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    MessageBox.Show("شما از آخرین نسخه استفاده می\u200Cکنید.", "بروزرسانی", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در فرآیند بروزرسانی:\nبرای دریافت نسخه جدید با پشتیبانی تماس بگیرید.\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// گرفتن آخرین نسخه از سرور
        /// </summary>
        public async Task<string> GetLatestVersionAsync()
        {
            try
            {
                var response = await _httpClient.GetAsync(versionUrl);
                response.EnsureSuccessStatusCode();
                var version = await response.Content.ReadAsStringAsync();
                return version.Trim();
            }
            catch (HttpRequestException httpEx)
            {
                // نمی‌توان به سرور دسترسی داشت
                return "ERROR: Network - " + httpEx.Message;
            }
            catch (TaskCanceledException)
            {
                // درخواست به دلیل تایم‌اوت لغو شده است
                return "ERROR: Timeout.";
            }
            catch (Exception ex)
            {
                // خطاهای عمومی
                return "ERROR: General - " + ex.Message;
            }
        }

        private bool IsError(string versionText)
        {
            return versionText.StartsWith("ERROR", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// بررسی نسخه جدید نسبت به نسخه جاری
        /// </summary>
        public bool IsNewVersionAvailable(string current, string latest)
        {
            if (Version.TryParse(current, out var currentVersion) &&
                Version.TryParse(latest, out var latestVersion))
            {
                return latestVersion > currentVersion;
            }
            return false;
        }

        /// <summary>
        /// دانلود فایل نصب جدید به مسیر موقت
        /// </summary>
        public async Task DownloadInstallerAsync()
        {
            using (WebClient client = new WebClient())
            {
                await client.DownloadFileTaskAsync(new Uri(installerUrl), tempInstallerPath);
            }
        }

        /// <summary>
        /// ران کردن نصب‌کننده جدید
        /// </summary>
        public void RunInstaller()
        {
            string currentExePath = Assembly.GetExecutingAssembly().Location;

            var psi = new ProcessStartInfo
            {
                FileName = tempInstallerPath,
                Arguments = $"\"{currentExePath}\"",
                UseShellExecute = true
            };
            Process.Start(psi);
        }

        /// <summary>
        /// گرفتن مسیر نصب‌کننده در صورت نیاز
        /// </summary>
        public string GetDownloadPath() => tempInstallerPath;

        /// <summary>
        /// دانلود نصب‌کننده نسخه جدید به مسیر موقت
        /// </summary>
        public async Task DownloadInstallerAsync(IProgress<double>? progress = null)
        {
            using var response = await _httpClient.GetAsync(installerUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            var totalBytes = response.Content.Headers.ContentLength ?? -1L;
            var canReport = totalBytes != -1L;

            using var contentStream = await response.Content.ReadAsStreamAsync();
            using var fileStream = new FileStream(tempInstallerPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

            var buffer = new byte[8192];
            long totalRead = 0L;
            int read;

            while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await fileStream.WriteAsync(buffer, 0, read);
                totalRead += read;
                if (canReport && progress != null)
                {
                    double percent = (double)totalRead / totalBytes * 100;
                    progress.Report(percent);
                }
            }
        }
        /// <summary>
        /// گرفتن زمان سرور دریافت شده از آدرس سرور.
        /// </summary>
        /// <returns>زمان سرور به UTC</returns>
        public async Task<DateTime> GetLocalServerTimeAsync()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // دریافت محتوای فایل از سرور
                    HttpResponseMessage response = await httpClient.GetAsync(DateUrl);
                    response.EnsureSuccessStatusCode();

                    // خواندن زمان از فایل
                    string timeString = await response.Content.ReadAsStringAsync();
                    timeString = timeString.Trim(); // حذف فضای خالی

                    // تبدیل به DateTime
                    DateTime localTime = DateTime.Parse(timeString);

                    // تبدیل به UTC (اگر فایل زمان محلی را بگذارد)
                    return localTime.ToUniversalTime();
                }
                catch (Exception ex)
                {
                    throw new Exception("خطا در دریافت زمان از فایل: " + ex.Message);
                }
            }
        }
        public DateTime GetLocalServerTime()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // دریافت محتوای فایل از سرور (به صورت همگام)
                    HttpResponseMessage response = httpClient.GetAsync(DateUrl).Result;
                    response.EnsureSuccessStatusCode();

                    // خواندن زمان از فایل (همگام)
                    string timeString = response.Content.ReadAsStringAsync().Result;
                    timeString = timeString.Trim(); // حذف فضای خالی

                    // تبدیل به DateTime
                    DateTime localTime = DateTime.Parse(timeString);

                    // تبدیل به UTC (اگر فایل زمان محلی را بگذارد)
                    return localTime.ToUniversalTime();
                }
                catch (Exception ex)
                {
                    throw new Exception("خطا در دریافت زمان از فایل: " + ex.Message);
                }
            }
        }


        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(7)
        };

    }
}
