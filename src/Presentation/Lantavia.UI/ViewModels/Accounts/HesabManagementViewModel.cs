/*
 * View model behind an account-management screen, with commands that open tree windows, load a
 * tree from a JSON file and import accounts from an Excel file. Two methods fill in file paths
 * from a file picker, and two others read those paths later: SelectJsonFilePath feeds
 * ReadTreeFile, and SelectExcelFile feeds ReadExcelCoding. Every window-opening method follows the
 * same order: resolve the view model, set the window's DataContext and Owner, await
 * InitializeAsync, center the window and show it modally. The Excel import depends on the current
 * company and financial year ids held by the application state service.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;
using Lantavia.Business.Services;
using Lantavia.Business.Services.UI;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Views.Accounts.SabtHesab;
using Lantavia.UI.ViewModels.Accounts.SabtHesab;
using Microsoft.Win32;

namespace Lantavia.UI.ViewModels.Accounts
{
    /// <summary>
    /// Property setters go through SetProperty from NotifyDataErrorBase, so bound controls are
    /// notified when the file paths or the length values change.
    /// </summary>
    public class HesabManagementViewModel : NotifyDataErrorBase
    {

        private readonly IApplicationStateService _appState;
        private readonly IExcelHesabImportService _excelHesabImportService;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        public ICommand OpenRegisterHesabTreeCommand { get; }
        public ICommand OpenDisplayHesabTreeCommand { get; }
        public ICommand LoadSampleTree1Command { get; }
        public ICommand LoadSampleTree2Command { get; }
        public ICommand LoadSampleTree3Command { get; }
        public ICommand ChoicePathTreeFileCommand { get; }
        public ICommand ReadTreeFileCommand { get; }
        public ICommand SelectExcelFileCommand { get; }
        public ICommand ReadExcelCodingCommand { get; }


        /// <summary>
        /// Holds the full path of the chosen JSON file; ReadTreeFile uses JsonFilePath and
        /// JsonFileName instead.
        /// </summary>
        private string _jsonFullPath;
        public string JsonFullPath
        {
            get => _jsonFullPath;
            set => SetProperty(ref _jsonFullPath, value);
        }
        private string _jsonFilePath;
        public string JsonFilePath
        {
            get => _jsonFilePath;
            set => SetProperty(ref _jsonFilePath, value);
        }
        private string _jsonFileName;
        public string JsonFileName
        {
            get => _jsonFileName;
            set => SetProperty(ref _jsonFileName, value);
        }

        private string _excelFilePath;
        public string ExcelFilePath
        {
            get => _excelFilePath;
            set => SetProperty(ref _excelFilePath, value);
        }
        /// <summary>
        /// KolLength, MoeinLength and TafsiliLength start at 0 and are passed unchanged to the
        /// Excel import, so their values come only from whatever the UI binds to them.
        /// </summary>
        private int _kolLength;
        public int KolLength
        {
            get => _kolLength;
            set => SetProperty(ref _kolLength, value);
        }
        private int _moeinLength;
        public int MoeinLength
        {
            get => _moeinLength;
            set => SetProperty(ref _moeinLength, value);
        }
        private int _tafsiliLength;
        public int TafsiliLength
        {
            get => _tafsiliLength;
            set => SetProperty(ref _tafsiliLength, value);
        }
        private bool _isNormalizeEnabled = true;
        public bool IsNormalizeEnabled
        {
            get => _isNormalizeEnabled;
            set => SetProperty(ref _isNormalizeEnabled, value);
        }

        /// <summary>
        /// The parameterless constructor assigns no services and creates no commands, so every
        /// command property stays null when this overload is used.
        /// </summary>
        public HesabManagementViewModel() { }
        public HesabManagementViewModel(IApplicationStateService appState, IExcelHesabImportService excelHesabImportService,
            IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            _excelHesabImportService = excelHesabImportService;
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;

            // Commands that open windows take the owner Window as their parameter, and each one
            // awaits the matching async method.
            OpenRegisterHesabTreeCommand = new RelayCommand<Window>(
                async parent => await OpenRegisterHesabTreeAsync(parent));
            OpenDisplayHesabTreeCommand = new RelayCommand<Window>(
                async parent => await OpenDisplayHesabTreeAsync(parent));
            LoadSampleTree1Command = new RelayCommand<Window>(
                async parent => await LoadSampleTree(parent));
            ChoicePathTreeFileCommand = new RelayCommand(SelectJsonFilePath);
            ReadTreeFileCommand = new AsyncRelayCommand(ReadTreeFile);
            SelectExcelFileCommand = new RelayCommand(SelectExcelFile);
            // The lambda wraps ReadExcelCoding so that AsyncRelayCommand receives a delegate with
            // no parameters.
            ReadExcelCodingCommand = new AsyncRelayCommand(() => ReadExcelCoding());
            
        }
        /// <summary>
        /// Both view model and window come from the service provider; InitializeAsync is awaited
        /// before ShowDialog, so loading has finished before the modal window appears.
        /// </summary>
        private async Task OpenRegisterHesabTreeAsync(Window parent)
        {
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<AddEditHesabTreeViewModel>();
            var window = AppBootstrapper.ServiceProvider.GetRequiredService<AddEditHesabTreeWindow>();
            window.DataContext = viewModel;
            window.Owner = parent;
            // ShowDialog below blocks until the user closes the window, so this method's task
            // completes only after the dialog is dismissed.
            await viewModel.InitializeAsync();
            WindowSizeHelper.CenterWindowOnOwner(window);
            window.ShowDialog();
        }
        private async Task OpenDisplayHesabTreeAsync(Window parent)
        {
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<HesabTreeDisplayViewModel>();
            var window = AppBootstrapper.ServiceProvider.GetRequiredService<Views.Accounts.HesabTreeDisplayWindow>();
            window.DataContext = viewModel;
            window.Owner = parent;
            await viewModel.InitializeAsync();
            WindowSizeHelper.CenterWindowOnOwner(window);
            window.ShowDialog();
        }
        /// <summary>
        /// Always opens the same template file, HesabTreeTemplate01.json, from
        /// UI/Resources/HesabTreeTemplates under the application base directory; the window itself
        /// is created with new rather than resolved from the container.
        /// </summary>
        private async Task LoadSampleTree(Window parent)
        {
            string jsonDir = AppDomain.CurrentDomain.BaseDirectory;
            string folderPath = Path.Combine(jsonDir, "UI", "Resources","HesabTreeTemplates");

            string fileName = "HesabTreeTemplate01.json";
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<HesabTreeTemplateDisplayViewModel>();
            var window = new Views.Accounts.HesabTreeTemplateDisplayWindow();
            // FileName and FolderPath are set before InitializeAsync, so the view model knows
            // which file to read when it initializes.
            viewModel.FileName = fileName;
            viewModel.FolderPath = folderPath;
            window.DataContext = viewModel;
            window.Owner = parent;

            await viewModel.InitializeAsync();

            WindowSizeHelper.CenterWindowOnOwner(window);
            window.ShowDialog();
        }

        /// <summary>
        /// Only a true dialog result updates the three path properties; on cancel, the previously
        /// chosen file stays selected.
        /// </summary>
        private void SelectJsonFilePath()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "JSON Files (*.json)|*.json",
                Title = "انتخاب فایل درخت حساب",
                InitialDirectory = string.Empty
            };
            var result = openFileDialog.ShowDialog(Application.Current.MainWindow);
          
            if (result == true)
            {
                JsonFullPath = openFileDialog.FileName;
                // For example, a selection of C:\data\tree.json gives JsonFilePath C:\data and
                // JsonFileName tree.json, which ReadTreeFile hands to the display view model.
                JsonFilePath = Path.GetDirectoryName(openFileDialog.FileName);
                JsonFileName = Path.GetFileName(openFileDialog.FileName);
            }
        }
        private async Task ReadTreeFile()
        {
         
            // Returns with a warning when either part of the path is blank, which is the case
            // until SelectJsonFilePath has succeeded at least once.
            if (string.IsNullOrWhiteSpace(JsonFilePath) || string.IsNullOrWhiteSpace(JsonFileName))
            {
                CMessageBox.Show("مسیر فایل JSON انتخاب نشده است.", "هشدار", CMessageBoxButton.OK, "W");
                return;
            }

            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<HesabTreeTemplateDisplayViewModel>();
            var window = new Views.Accounts.HesabTreeTemplateDisplayWindow();
            viewModel.FileName = JsonFileName;
            viewModel.FolderPath = JsonFilePath;
            window.DataContext = viewModel;
            // The command passes no parameter, so the application's main window becomes the owner.
            window.Owner = Application.Current.MainWindow;

            await viewModel.InitializeAsync();

            WindowSizeHelper.CenterWindowOnOwner(window);
            window.ShowDialog();
        }
        private async void SelectExcelFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Excel Files (*.xlsx;*.xls)|*.xlsx;*.xls",
                Title = "انتخاب فایل اکسل کدینگ",
                InitialDirectory = string.Empty
            };

            var result = dlg.ShowDialog(Application.Current.MainWindow);
          
            // ExcelFilePath changes only when the user confirms a file; cancelling keeps the
            // earlier path.
            if (result == true)
            {
                ExcelFilePath = dlg.FileName;
            }
        }

        private async Task ReadExcelCoding()
        {
            // Validations
            if (string.IsNullOrWhiteSpace(ExcelFilePath))
            {
                CMessageBox.Show("مسیر فایل اکسل انتخاب نشده است.", "هشدار", CMessageBoxButton.OK, "W");
                return;
            }
            // Both records are loaded before the id checks, and the checks that follow treat a
            // null result the same as a non-positive id.
            var CurrentCompany= await _companyService.GetByIdAsync(_appState.CurrentCompanyId);
            var CurrentFinancialYear= await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId);
            // The company is checked first, so the financial-year message below can safely include
            // the company name.
            if (_appState.CurrentCompanyId <= 0 || CurrentCompany == null)
            {
                CMessageBox.Show("شما هنوز هیچ شرکتی و سال مالی در نرم‌افزار تعریف نکرده‌اید." +
                    "\nلطفاً ابتدا در بخش «شرکت‌های من» یک شرکت ایجاد کنید و سپس در بخش «مدیریت سال‌های مالی»، سال مالی مربوطه را تعریف نمایید.",
                                "راهنما", CMessageBoxButton.OK, "I");
                return;
            }
            if (_appState.CurrentFinancialYearId <= 0 || CurrentFinancialYear == null)
            {
                CMessageBox.Show($"برای شرکت «{CurrentCompany.Name}» هنوز سال مالی ثبت نشده است." +
                                "\nلطفاً در بخش «مدیریت سال‌های مالی» یک سال مالی ایجاد و آن را به‌عنوان پیش‌فرض تنظیم نمایید.", "راهنما", CMessageBoxButton.OK, "I");
                return;
            }
            // The user must confirm both the company name and the financial year title; any answer
            // other than Yes ends the method before anything is imported.
            string message = $"آیا از انتخاب شرکت و سال مالی زیر اطمینان دارید؟\n\nشرکت: {CurrentCompany.Name}\nسال مالی: {CurrentFinancialYear.Title}\n";
            var confirm = CMessageBox.Show(message, "تأیید عملیات انتقال", CMessageBoxButton.YesNo, "W");
            if (confirm != CMessageBoxResult.Yes) return;

            try
            {
                // The import receives the file path, the three lengths, the current company and
                // financial year ids, and the fixed source tag "ExcelSoftware"; the service then
                // builds the text of the success report from its result.
                var result = await _excelHesabImportService.ImportAsync(ExcelFilePath, KolLength, MoeinLength, TafsiliLength, _appState.CurrentCompanyId, _appState.CurrentFinancialYearId, "ExcelSoftware");

                string resultmessage = _excelHesabImportService.BuildReportMessage(result);
                CustomMessageBox.ShowDialog(resultmessage, $"نتیجه ورود اطلاعات از اکسل", "S");
            }

            catch (Exception ex)
            {
                // Any exception from the import or from building the report is caught here and its
                // message shown in an error dialog, so the command does not fault.
                CustomMessageBox.ShowDialog(ex.Message, $"خطا در خواندن اکسل", "E");
            }

        }

    }
}
