/*
 * Shows the license state and manages the activation files kept in a Licence folder beside the
 * executable. Generating device info writes a client key from ILicenseService to device.info;
 * importing copies a chosen file over license.lic. LoadLicenseStatusAsync reads both files, asks
 * the service to verify them, and turns the result into a status text, a brush and a detail line
 * for the view. InitializeAsync loads that status and the version text, and both import paths
 * reload the status after copying.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Business;
using Lantavia.Business.Helpers;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.License;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.Registery
{
    public class RegisteryViewModel : NotifyDataErrorBase
    {
        #region سازنده

        #region سازنده بدون پارامتر

        public RegisteryViewModel()
        {

        }

        #endregion

        #region سازنده با پارامتر

        public RegisteryViewModel(ILicenseService licenseService)
        {
            // A null service fails here at construction instead of at the first command.
            _licenseService = licenseService ?? throw new ArgumentNullException(nameof(licenseService));

            // فرمان تولید فایل فعال‌سازی
            GenerateDeviceInfoCommand = new AsyncRelayCommand(OnGenerateDeviceInfo);
            
            // فرمان ایمپورت لایسنس
            ImportLicenseCommand = new AsyncRelayCommand(OnImportLicense);
        }

        #endregion

        #endregion


        private readonly ILicenseService _licenseService;

        #region فیلدها

        /// <summary>
        /// Names of the two files inside the Licence folder: device.info holds the client key, and
        /// license.lic holds the signature text that LoadLicenseStatusAsync reads.
        /// </summary>
        private const string DeviceInfoFile = "device.info";
        private const string LicenseFile = "license.lic";

        /// <summary>
        /// Shown until InitializeAsync replaces it with the real status.
        /// </summary>
        private string _licenseStatus = "در حال بارگذاری...";
        private System.Windows.Media.Brush _licenseStatusColor = System.Windows.Media.Brushes.Gray;
        private string _licenseExpiryInfo = "";
        private string _currentVersion = "";

        #endregion



        #region خصوصیات

        public string LicenseStatus
        {
            get => _licenseStatus;
            set => SetProperty(ref _licenseStatus, value);
        }

        public System.Windows.Media.Brush LicenseStatusColor
        {
            get => _licenseStatusColor;
            set => SetProperty(ref _licenseStatusColor, value);
        }

        public string LicenseExpiryInfo
        {
            get => _licenseExpiryInfo;
            set => SetProperty(ref _licenseExpiryInfo, value);
        }

        public string CurrentVersion
        {
            get => _currentVersion;
            set => SetProperty(ref _currentVersion, value);
        }

        #endregion

        #region فرامین

        public ICommand GenerateDeviceInfoCommand { get; }
        public ICommand ImportLicenseCommand { get; }

        #endregion

        public async Task InitializeAsync()
        {
            await LoadLicenseStatusAsync();
            CurrentVersion = $"نسخه: " + BuyerInfo.GetCurrentVersion();
        }


        #region هندلرهای فرامین

        /// <summary>
        /// Writes the generated client key into device.info, replacing what the folder held; any
        /// failure shows an error box instead of propagating.
        /// </summary>
        private async Task OnGenerateDeviceInfo()
        {
            try
            {
                var clientKey = _licenseService.GenerateClientKey();
                var filePath = GetLicenceDirectory(DeviceInfoFile);
                await FileHelper.WriteAllTextAsync(filePath, clientKey, true);
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در ایجاد فایل: {ex.Message}", "خطا",CMessageBoxButton.OK,"E" );
            }
        }
       
        #endregion



        /// <summary>
        /// Both files have to exist; if either is missing, the gray activation-needed state is
        /// shown and the service is not called. Each file's text is trimmed so trailing whitespace
        /// or newlines do not reach verification.
        /// </summary>
        private async Task LoadLicenseStatusAsync()
        {
            var deviceInfoPath = GetLicenceDirectory(DeviceInfoFile);
            var licensePath = GetLicenceDirectory(LicenseFile);

            if (!File.Exists(deviceInfoPath) || !File.Exists(licensePath))
            {
                SetLicenseState("نیاز به فعال‌سازی", System.Windows.Media.Brushes.Gray, "برای فعال‌سازی، فایل درخواست را ایجاد و برای پشتیبانی ارسال کنید.");
                return;
            }

            try
            {
                var licenseData = (await FileHelper.ReadAllTextAsync(deviceInfoPath)).Trim();
                var signatureBase64 = (await FileHelper.ReadAllTextAsync(licensePath)).Trim();

                // The device.info text goes in as the license data and the license.lic text as the
                // Base64 signature.
                var result = _licenseService.VerifyLicense(licenseData, signatureBase64);

                if (result.IsValid)
                {
                    // A valid result shows green with the expiry formatted as yyyy/MM/dd, or a
                    // no-expiry text when ExpiryDate is null.
                    string expiryInfo = result.ExpiryDate.HasValue
                        ? $"تاریخ انقضا: {result.ExpiryDate.Value:yyyy/MM/dd}"
                        : "بدون تاریخ انقضا";
                    SetLicenseState("فعال", System.Windows.Media.Brushes.Green, expiryInfo);
                }
                else
                {
                    // Invalid results are split by their message: one containing the word tested
                    // here gives the red expired state, and any other gives orange-red with the
                    // service's message as the detail line.
                    if (result.Message.Contains("منقضی"))
                    {
                        SetLicenseState("منقضی شده", System.Windows.Media.Brushes.Red, "لطفاً برای تمدید اقدام کنید.");
                    }
                    else
                    {
                        SetLicenseState("نامعتبر", System.Windows.Media.Brushes.OrangeRed, result.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from reading or verifying end in a red error state with the exception
                // message instead of propagating.
                SetLicenseState("خطا در خواندن لایسنس", System.Windows.Media.Brushes.Red, "خطا: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the status, colour and detail together, so each outcome updates all three bound
        /// values.
        /// </summary>
        private void SetLicenseState(string status, System.Windows.Media.Brush color, string info)
        {
            LicenseStatus = status;
            LicenseStatusColor = color;
            LicenseExpiryInfo = info;
        }

        /// <summary>
        /// Returns a full file path rather than a folder: BaseDirectory, then Licence, then the
        /// given name. The folder is created first, so later writes and copies find it;
        /// CreateDirectory does nothing if it already exists.
        /// </summary>
        private string GetLicenceDirectory(string FileNmae)
        {
            // دریافت مسیر پوشه فایل اجرایی (Bin)
            string appPath = AppDomain.CurrentDomain.BaseDirectory;

            // تعیین مسیر پوشه Licence دقیقاً در همین مسیر Bin
            string licenseDirPath = Path.Combine(appPath, "Licence");

            // اگر وجود نداشت، ایجادش کن (برای جلوگیری از خطا)
            Directory.CreateDirectory(licenseDirPath);

            var path = Path.Combine(licenseDirPath, FileNmae);

            return path;
        }

        /// <summary>
        /// Lets the user pick a file, copies it over any existing license.lic, shows a success
        /// message, and then reloads the status. The filter lists license.lic first but also allows
        /// all files; the reload that follows decides whether the copied file is valid.
        /// </summary>
        private async Task OnImportLicense()
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Filter = "فایل فعال‌سازی|license.lic|همه فایل‌ها|*.*",
                    Title = "لطفاً فایل فعال‌سازی را انتخاب کنید",
                    CheckFileExists = true,
                    CheckPathExists = true
                };

                if (dialog.ShowDialog() == true)
                {
                    // خواندن و بررسی فایل انتخاب شده
                    string selectedFilePath = dialog.FileName;
                    
                    // ذخیره فایل فعال‌سازی در مسیر استاندارد
                    string targetPath = GetLicenceDirectory(LicenseFile);
                    System.IO.File.Copy(selectedFilePath, targetPath, true);

                    MessageBox.Show("فایل فعال‌سازی با موفقیت ذخیره شد.\nنرم‌افزار به‌زودی وضعیت را به‌روزرسانی می‌کند.", "موفقیت", MessageBoxButton.OK, MessageBoxImage.Information);
                    await LoadLicenseStatusAsync();
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show("خطا در وارد کردن فایل: " + ex.Message, "خطا",CMessageBoxButton.OK,"E" );
            }
        }

        /// <summary>
        /// Entry point for a dropped file path; an empty or missing path returns without a message.
        /// The file is copied over license.lic, the status reload and any error box run through the
        /// application's dispatcher, and the success box is shown after the reload is awaited.
        /// </summary>
        public async Task ImportLicenseFromFileAsync(string sourceFilePath)
        {
            if (string.IsNullOrWhiteSpace(sourceFilePath) || !System.IO.File.Exists(sourceFilePath))
                return;

            try
            {
                string targetPath = GetLicenceDirectory(LicenseFile);
                System.IO.File.Copy(sourceFilePath, targetPath, true);
                
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
                {
                    await LoadLicenseStatusAsync();
                });
                
                System.Windows.MessageBox.Show("فایل فعال‌سازی با موفقیت از طریق Drag & Drop ذخیره شد.", "موفقیت", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    CMessageBox.Show("خطا در وارد کردن فایل: " + ex.Message, "خطا", CMessageBoxButton.OK, "E");
                });
            }
        }
    }
}
