/*
 * Imports data from an old database file chosen by the user into the current company and financial
 * year, and reports progress live. ChoicePath fills SelectedPath through a file dialog.
 * SaveInfoOfDatabaseWithProgressBarAsync then checks that path and the current company and year,
 * asks for confirmation, and runs the migration service on a worker thread. While it runs, a
 * Progress callback updates ProgressValue, ProgressText and ProgressMessages. CurrentCompany and
 * CurrentFinancialYear are loaded from the ids in the shared application state at construction and
 * reloaded whenever those ids change, so the confirmation shows the records the migration will
 * target.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.General;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.UI.ViewModels.InputOutput.Content
{
    public class DatabaseImportViewModel : NotifyDataErrorBase
    {
        #region Injection Fields
        /// <summary>
        /// Shared application state: its CurrentCompanyId and CurrentFinancialYearId are passed to
        /// the migration, and its PropertyChanged event keeps the two loaded records in step with
        /// them.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        // نمایش لیست پیام‌های پیشرفت به صورت زنده
        public ObservableCollection<ProgressMessage> ProgressMessages { get; } = new();
        #endregion
        /// <summary>
        /// Creates an instance with no services, commands or loaded records; only the other
        /// constructor wires these up.
        /// </summary>
        public DatabaseImportViewModel()
        {

        }
        public DatabaseImportViewModel(IApplicationStateService appState,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService)
        {
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;

            ChoicePathCommand = new RelayCommand(ChoicePath);
            SaveInfoOfDatabaseCommand = new AsyncRelayCommand(SaveInfoOfDatabaseWithProgressBarAsync);
            // Loading starts here without being awaited, so CurrentCompany and
            // CurrentFinancialYear can still be null just after construction; the null checks in
            // the import method cover that window.
            SetAppState();
        }
        #region Commands
        public ICommand ChoicePathCommand { get; }
        public ICommand SaveInfoOfDatabaseCommand { get; }
        #endregion
        #region Bindings
        private string? _selectedPath;
        public string? SelectedPath
        {
            get => _selectedPath;
            set => SetProperty(ref _selectedPath, value);
        }
        private FinancialYear _currentFinancialYear;
        public FinancialYear? CurrentFinancialYear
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
        /// <summary>
        /// Percentage taken directly from each progress report of the migration service.
        /// </summary>
        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set => SetProperty(ref _progressValue, value);
        }
        private string? _progressText;
        public string? ProgressText
        {
            get => _progressText;
            set => SetProperty(ref _progressText, value);
        }
        #endregion
        #region method
        private void ChoicePath()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Database Files (*.db)|*.db|All Files (*.*)|*.*",
                Title = "انتخاب فایل دیتابیس",
                InitialDirectory = string.Empty
            };
            // Passing the main window as owner keeps the file dialog modal to the application
            // window.
            var currentWindow = Application.Current.MainWindow;
            // A cancelled dialog returns false, so SelectedPath keeps its previous value.
            if (dialog.ShowDialog(currentWindow) == true)
            {
                SelectedPath = dialog.FileName;
            }
        }
        private async Task SaveInfoOfDatabaseWithProgressBarAsync()
        {
            // The path is checked only for being blank, not for whether the file exists.
            if (string.IsNullOrWhiteSpace(SelectedPath))
            {
                CMessageBox.Show("ابتدا مسیر دیتابیس قدیم را انتخاب کنید.");
                return;
            }

            // --- چک‌های وضعیت — هر نوع وضعیت راهنمای مناسب خودش را نشان می‌دهد ---

            if (_appState.CurrentCompanyId <= 0 || CurrentCompany is null)
            {
                // Both the positive id and the loaded record are required, so a positive id whose
                // record failed to load also stops here.
                CMessageBox.Show(
                    "شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید.\n" +
                    "لطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوطه را تعریف نمایید.",
                    "راهنما");
                return;
            }

            // The year is checked after the company so that this message can name the company,
            // which is known to be non-null at this point.
            if (_appState.CurrentFinancialYearId <= 0 || CurrentFinancialYear is null)
            {
                CMessageBox.Show(
                    $"برای شرکت «{CurrentCompany.Name}» هنوز سال مالی ثبت نشده است.\n" +
                    "لطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.",
                    "راهنما");
                return;
            }

            // --- کاربر هم شرکت و هم سال مالی را می‌بیند و با دیدن‌شان تأیید می‌کند ---
            var message = $"آیا از انتخاب شرکت و سال مالی زیر اطمینان دارید؟\n\n" +
                          $"شرکت: {CurrentCompany.Name}\n" +
                          $"سال مالی: {CurrentFinancialYear.Title}\n\n" +
                          $"⚠️ با انجام این عملیات، کلیه داده‌های فعلی حذف و داده‌های جدید جایگزین خواهند شد.";
            // Any answer other than Yes cancels before anything is changed.
            var confirm = CMessageBox.Show(message, "تأیید عملیات انتقال", CMessageBoxButton.YesNo, "W");
            if (confirm != CMessageBoxResult.Yes)
                return;

            try
            {
                // Clears the log of a previous run so each import shows only its own messages.
                ProgressMessages.Clear();

                bool hasError = false;
                bool hasWarning = false;

                // Progress<T> captures the UI thread's synchronization context when it is created
                // and posts each report back there, so this lambda can update bound properties and
                // the ObservableCollection although reports come from the worker thread. One
                // report can carry several parts; each non-blank part adds its own timestamped
                // entry. For example, (40, "x", null, "y") sets the bar to 40 and adds one Info
                // line and one Error line.
                var progress = new Progress<(int percent, string? statusMessage, string? warningMessage, string? errorMessage)>(t =>
                {
                    ProgressValue = t.percent;

                    if (!string.IsNullOrWhiteSpace(t.statusMessage))
                    {
                        // Only status text replaces ProgressText; warnings and errors go to the
                        // log alone.
                        ProgressText = t.statusMessage;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - {t.statusMessage}",
                            Type = ProgressMessageType.Info
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(t.warningMessage))
                    {
                        hasWarning = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ⚠️ {t.warningMessage}",
                            Type = ProgressMessageType.Warning
                        });
                    }

                    if (!string.IsNullOrWhiteSpace(t.errorMessage))
                    {
                        hasError = true;
                        ProgressMessages.Add(new ProgressMessage
                        {
                            Text = $"{DateTime.Now:HH:mm:ss} - ❌ {t.errorMessage}",
                            Type = ProgressMessageType.Error
                        });
                    }
                });

                var migrationService = global::Lantavia.UI.Helper.AppBootstrapper.ServiceProvider.GetRequiredService<ITransferOldDatabaseDataToNewService>();

                // Task.Run moves the migration off the UI thread, so the window stays responsive
                // and posted progress reports can run while the migration is in progress.
                await Task.Run(async () =>
                {
                    await migrationService.MigrateFromOldDatabaseWithProgressBarAsync(
                        SelectedPath, _appState.CurrentCompanyId, _appState.CurrentFinancialYearId, progress);
                });

                string finalMessage = "🎉 انتقال داده‌ها با موفقیت انجام شد.";
                // The flags set by the progress callback choose the summary: an error takes
                // precedence over a warning, and with neither the success text is shown.
                if (hasError)
                    finalMessage = "⚠️ انتقال انجام شد، اما خطاها یا هشدارهایی وجود داشت.";
                else if (hasWarning)
                    finalMessage = "⚠️ انتقال انجام شد، اما هشدارهایی وجود داشت.";

                CMessageBox.Show(finalMessage);
            }
            catch (DbUpdateException dbEx)
            {
                // The inner exception's message is shown when there is one; otherwise the outer
                // message is used.
                var innerMsg = dbEx.InnerException?.Message ?? dbEx.Message;
                CustomMessageBox.ShowDialog($"خطا در انتقال داده‌ها:\n{innerMsg}", "خطا", "E");
            }
            catch (Exception ex)
            {
                // Other failures show the full exception text from ToString, including its type
                // and stack trace.
                CustomMessageBox.ShowDialog($"خطا در انتقال داده‌ها:\n{ex}", "خطا", "E");
            }
        }
        /// <summary>
        /// Declared async void so the constructor can start it; load errors are caught and shown
        /// here because nothing awaits this method.
        /// </summary>
        private async void SetAppState()
        {
            try
            {
                CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
                CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
            // Removing before adding leaves a single subscription even if this runs more than
            // once. The subscription is made even when the loads above failed, so a later id
            // change can still load the records.
            _appState.PropertyChanged -= AppState_PropertyChanged;
            _appState.PropertyChanged += AppState_PropertyChanged;
        }
        /// <summary>
        /// Reloads only the record whose id changed; other property names are ignored.
        /// </summary>
        private async void AppState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
                {
                    CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, false);
                }
                else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                    CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, false);
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
        #endregion
    }
}
