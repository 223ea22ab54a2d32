using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Lantavia.Business.Services.ExcelCsv;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.Excel;
using CustomerMessageBox = Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base
{
    /// <summary>
    /// کلاس پایه برای ViewModel هایی که از فایل (Excel یا CSV) سند ایجاد می‌کنند.
    /// </summary>
    public abstract class ExcelOrCsvImportViewModelBase : NotifyDataErrorBase
    {
        protected ExcelOrCsvImportViewModelBase()
        {
            SelectExcelFileCommand = new RelayCommand(SelectExcelFile);
            ChoicePathCommand = new RelayCommand(SelectExcelFile);
        }

        #region ─── Commands ───────────────────────────────────────────────────────────────
        /// <summary>
        /// دستوری که فایل اکسل یا CSV را انتخاب می‌کند و هدرها را نمایش می‌دهد.
        /// </summary>
        public ICommand SelectExcelFileCommand { get; }

        /// <summary>
        /// مسیر فایل را تغییر می دهد.
        /// </summary>
        public ICommand ChoicePathCommand { get; }
        #endregion

        #region ─── Excel / CSV Data Properties ────────────────────────────────────────────
        private ObservableCollection<string> _excelHeaderList = new ObservableCollection<string>();
        public ObservableCollection<string> ExcelHeaderList
        {
            get => _excelHeaderList;
            set => SetProperty(ref _excelHeaderList, value);
        }

        private bool _isLoadingHeaders;
        public bool IsLoadingHeaders
        {
            get => _isLoadingHeaders;
            set => SetProperty(ref _isLoadingHeaders, value);
        }

        private string _excelFilePath;
        public string ExcelFilePath
        {
            get => _excelFilePath;
            set => SetProperty(ref _excelFilePath, value);
        }

        private bool _hasExcelReadError;
        public bool HasExcelReadError
        {
            get => _hasExcelReadError;
            set => SetProperty(ref _hasExcelReadError, value);
        }

        private bool _isExcelFile;
        public bool IsExcelFile
        {
            get => _isExcelFile;
            private set => SetProperty(ref _isExcelFile, value);
        }

        private bool _isCsvFile;
        public bool IsCsvFile
        {
            get => _isCsvFile;
            private set => SetProperty(ref _isCsvFile, value);
        }

        private string _fileTypeDescription;
        /// <summary>
        /// نوع فایل انتخاب شده (Excel یا CSV) برای نمایش در UI
        /// </summary>
        public string FileTypeDescription
        {
            get => _fileTypeDescription;
            private set => SetProperty(ref _fileTypeDescription, value);
        }

        /// <summary>
        /// نوع فایل فعلی (Excel یا CSV)
        /// </summary>
        protected ImportFileType FileType { get; set; }
        #endregion

        /// <summary>
        /// عنوان پنجره انتخاب فایل که توسط کلاس‌های مشتق‌شده تعیین می‌شود.
        /// </summary>
        protected virtual string DialogTitle => "انتخاب فایل (Excel یا CSV)";

        /// <summary>
        /// این متد توسط هر کلاس مشتق‌شده باید پیاده‌سازی شود تا بر اساس هدرها، ستون‌های پیش‌فرض
        /// را تنظیم کند.
        /// </summary>
        protected abstract void OnHeadersLoaded(IEnumerable<string> headers);

        /// <summary>
        /// انتخاب فایل اکسل و خواندن هدرها
        /// </summary>
        private async void SelectExcelFile()
        {
            var dlg = new OpenFileDialog
            {
                Filter = "Excel یا CSV (*.xlsx;*.csv)|*.xlsx;*.csv|Excel (*.xlsx)|*.xlsx|CSV (*.csv)|*.csv",
                Title = DialogTitle,
                InitialDirectory = string.Empty
            };

            bool? result = dlg.ShowDialog(Application.Current.MainWindow);
            if (result != true)
                return;

            ExcelFilePath = dlg.FileName;

            OnPropertyChanged(nameof(ExcelFilePath));

            // تشخیص نوع فایل
            DetectFileType(ExcelFilePath);

            // بارگیری هدرها بر اساس نوع فایل
            switch (FileType)
            {
                case ImportFileType.Csv:
                    await LoadCsvHeadersAsync(ExcelFilePath);
                    break;
                default: // ImportFileType.Excel
                    await LoadExcelHeadersAsync(ExcelFilePath);
                    break;
            }
        }

        /// <summary>
        /// تشخیص نوع فایل بر اساس پسوند
        /// </summary>
        private void DetectFileType(string filePath)
        {
            FileType = System.IO.Path.GetExtension(filePath).Equals(".csv", StringComparison.OrdinalIgnoreCase)
                ? ImportFileType.Csv
                : ImportFileType.Excel;

            IsExcelFile = FileType == ImportFileType.Excel;
            IsCsvFile = FileType == ImportFileType.Csv;
            FileTypeDescription = IsCsvFile ? "نوع فایل: CSV" : "نوع فایل: Excel";
        }

        /// <summary>
        /// بارگیری هدرهای فایل Excel
        /// </summary>
        private async Task LoadExcelHeadersAsync(string filePath)
        {
            try
            {
                HasExcelReadError = false;
                IsLoadingHeaders = true;
                ExcelHeaderList.Clear();

                var headers = await ReadExcelService.GetExcelHeadersAsync(filePath);

                ExcelHeaderList = new ObservableCollection<string>(headers);

                OnHeadersLoaded(headers);
            }
            catch (Exception ex)
            {
                HasExcelReadError = true;
                CustomerMessageBox.CustomMessageBox.ShowDialog(ex.Message, "خطا در خواندن اکسل", "E");
            }
            finally
            {
                IsLoadingHeaders = false;
            }
        }
        /// <summary>
        /// بارگیری هدرهای فایل CSV
        /// </summary>
        private async Task LoadCsvHeadersAsync(string filePath)
        {
            try
            {
                HasExcelReadError = false;
                IsLoadingHeaders = true;
                ExcelHeaderList.Clear();

                var headers = await CsvService.GetCsvHeadersAsync(filePath);

                ExcelHeaderList = new ObservableCollection<string>(headers);

                OnHeadersLoaded(headers);
            }
            catch (Exception ex)
            {
                HasExcelReadError = true;
                CustomerMessageBox.CustomMessageBox.ShowDialog(ex.Message, "خطا در خواندن CSV", "E");
            }
            finally
            {
                IsLoadingHeaders = false;
            }
        }
    }
}
