/*
 * Backs up and restores the selected company's data as JSON files through BackupService. The
 * constructor stores the services, wires the two commands and starts loading the company whose id
 * the application state holds. Both commands read that CurrentCompany. Backup asks for a save path
 * and exports by company id. Restore needs a non-blank Tins, a Yes confirmation and a chosen file,
 * then restores by that Tins. Each command shows a wait cursor only around the service call.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Enums;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Business.Services;
using Microsoft.Win32;



namespace Lantavia.UI.ViewModels.Backup
{
    public class BackupViewModel : NotifyDataErrorBase
    {
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;
        private readonly BackupService _backupService;

        /// <summary>
        /// Bindable through the base SetProperty, but nothing in this class assigns it.
        /// </summary>
        private FinancialYear _currentFinancialYear;
        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }
        private MyCompany _currentCompany;
        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        public ICommand BackupCommand { get; }
        public ICommand RestoreCommand { get; }
        /// <summary>
        /// Leaves the services and both commands unassigned, so the commands are null on an
        /// instance built this way.
        /// </summary>
        public BackupViewModel() { }

        public BackupViewModel(IApplicationStateService appState, 
            IFinancialYearService financialYearService, 
            IMyCompanyService companyService,
            BackupService backupService
            )
        {
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;
            _backupService = backupService;
            BackupCommand = new RelayCommand(Backup);
            RestoreCommand = new RelayCommand(Restore);
            // Not awaited, so the constructor returns before the company loads and CurrentCompany
            // can still be null when a command runs; both commands check for that.
            InitializeAsync();
        }

        /// <summary>
        /// Assigning through the property rather than the field lets bindings see the loaded
        /// company.
        /// </summary>
        private async Task InitializeAsync()
        {
            CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
        }


        /// <summary>
        /// Declared async void to fit the parameterless RelayCommand action, so export errors are
        /// caught below because no caller could observe them.
        /// </summary>
        private async void Backup()
        {
            if (CurrentCompany == null)
            {
                CustomMessageBox.Show(
                    "هیچ شرکتی انتخاب نشده است." +
                    "\n\n" +
                    "لطفاً از بالای نرم‌افزار، در قسمت «انتخاب شرکت»، شرکت مورد نظر را انتخاب کرده و سپس دوباره عملیات را انجام دهید.",
                    "عدم انتخاب شرکت");
                return;
            }

            // Suggests a file name from the company name and Tins in the user's Documents folder,
            // for example name Alpha and Tins 123 give Alpha_123.json.
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "ذخیره نسخه پشتیبان",
                Filter = "Backup File (*.json)|*.json",
                FileName = $"{CurrentCompany.Name}_{CurrentCompany.Tins}.json",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            // ShowDialog returns bool?, so comparing to true treats both false and null as no file
            // chosen.
            if (dlg.ShowDialog() != true) return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await _backupService.ExportAsync(CurrentCompany.Id, dlg.FileName);
                CustomMessageBox.Show("نسخه پشتیبان با موفقیت ایجاد شد.", "موفق");
            }
            catch (Exception ex)
            {
                CMessageBox.Show(ex.Message, "خطا", CMessageBoxButton.OK,"I");
            }
            finally
            {
                // Resetting in finally clears the wait cursor whether the export succeeds or
                // throws.
                Mouse.OverrideCursor = null;
            }
        }

        private async void Restore()
        {
            if (CurrentCompany == null)
            {
                CustomMessageBox.Show(
                    "هیچ شرکتی انتخاب نشده است." +
                    "\n\n" +
                    "لطفاً از بالای نرم‌افزار، در قسمت «انتخاب شرکت»، شرکت مورد نظر را انتخاب کرده و سپس دوباره عملیات را انجام دهید.",
                    "عدم انتخاب شرکت");
                return;
            }

            // Restore passes Tins rather than Id to the service, so a blank value is rejected
            // before any dialog appears.
            if (string.IsNullOrWhiteSpace(CurrentCompany.Tins))
            {
                CMessageBox.Show("شماره اقتصادی شرکت انتخاب شده معتبر نیست.", "خطا", CMessageBoxButton.OK,"E");
                return;
            }

            var result = CMessageBox.Show(
                $"هشدار!\n\n" +
                $"عملیات بازیابی باعث حذف کامل اطلاعات شرکت زیر خواهد شد:\n\n" +
                $"نام شرکت: {CurrentCompany.Name}\n" +
                $"شماره اقتصادی: {CurrentCompany.Tins}\n\n" +
                $"سپس اطلاعات موجود در فایل پشتیبان جایگزین خواهد شد.\n\n" +
                $"آیا مایل به ادامه هستید؟",
                "تأیید بازیابی اطلاعات",
                CMessageBoxButton.YesNo,
                "W");

            // Any answer other than Yes ends the restore before a file is picked.
            if (result != CMessageBoxResult.Yes)
                return;

            var dlg = new OpenFileDialog
            {
                Title = "انتخاب فایل پشتیبان",
                Filter = "Backup File (*.json)|*.json",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };

            if (dlg.ShowDialog() != true) return;

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // CurrentCompany is not reloaded after this call, which is why the success message
                // asks the user to reselect the company or restart.
                await _backupService.RestoreAsync(dlg.FileName, CurrentCompany.Tins);

                CustomMessageBox.Show(
                    "اطلاعات با موفقیت بازیابی شد."
                    + "\n\n" + "برای مشاهده اطلاعات جدید، یکی از اقدامات زیر را انجام دهید:"
                    + "\n\n" + "• از بالای نرم افزار در قسمت «انتخاب شرکت‌»،"
                             + " شرکت را مجدداً انتخاب کنید."
                    + "\n" + "• یا نرم‌افزار را یک‌بار بسته و دوباره اجرا (Restart) کنید.",
                    "عملیات موفق"
                            );

            }
            catch (Exception ex)
            {
                CMessageBox.Show(ex.Message, "خطا", CMessageBoxButton.OK, "E");
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
