/*
 * Shows one account's ledger between two Unix dates, one page at a time, and lets the user export
 * it or edit or delete the voucher behind a row. InitializeAsync copies the filter's account and
 * dates into the view model and then calls LoadDataAsync. LoadDataAsync fetches every ledger row
 * from ILedgerReportService, copies the current page into LedgerItems, and recomputes the totals
 * and closing balance from the full list. The paging commands change CurrentPage and reload, and
 * the export commands fetch the full list again on their own. Every load and export reads
 * SelectedHesab.Id, so InitializeAsync has to run before any command is used.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.pdf;
using Lantavia.Core.Models.Reports;
using Lantavia.Core.Models.Reports.Filter;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Helper.PdfNew;
using Lantavia.UI.ViewModels.SanadHa;
using Lantavia.UI.Views.SanadHa;

namespace Lantavia.UI.ViewModels.Reports.Accounts
{
    public class ShowAccountReportViewModel : NotifyDataErrorBase
    {

        /// <summary>
        /// The report range as Unix timestamps; InitializeAsync sets them from the filter, and
        /// every ledger query and export header gets them unchanged.
        /// </summary>
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        /// <summary>
        /// Rows per page; LoadDataAsync divides the full row count by this and skips whole pages by
        /// it, so it has to stay positive.
        /// </summary>
        public int PageSize { get; set; } = 20;


        // 3. فیلدهای خصوصی (Backing Fields)

        #region Fields

        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// Page numbers start at 1, which is why CanGoPrev compares against 1 and LoadDataAsync
        /// subtracts 1 before skipping.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// Stays 0 until the first load, so CanGoNext is false before any data arrives.
        /// </summary>
        private int _totalPages;
        private string _startDateShamsi;
        private string _endDateShamsi;
        private Hesab _selectedHesab;

        private decimal _openingBalance;
        private decimal _closingBalance;
        private decimal _totalAllBedehkar;
        private decimal _totalAllBestankar;
        private FinancialYear _currentFinancialYear;
        private MyCompany _currentCompany;

        #endregion

        // 4. سازنده کلاس

        #region Constructor

        public ShowAccountReportViewModel()
        {
        }

        /// <summary>
        /// Holds only the rows of the current page; LoadDataAsync clears and refills it on every
        /// load.
        /// </summary>
        public ObservableCollection<GardashHasabDisplay> LedgerItems { get; set; }

        #endregion



        // 5. بخش ViewModel

        #region ViewModel

        public ShowAccountReportViewModel(IUnitOfWork unitOfWork,
            IApplicationStateService appState,
            ILedgerReportService ledgerReportService,
            IFinancialYearService financialYearService,
            IMyCompanyService companyService,
            ISanadService sanadService,
            IServiceProvider serviceProvider)
        {
            // The ledger service and app state are read on every load and export; the service
            // provider is used only to build the edit dialog's view model.
            _unitOfWork = unitOfWork;
            _appState = appState;
            _ledgerReportService = ledgerReportService;
            _companyService = companyService;
            _financialYearService = financialYearService;
            _sanadService = sanadService;
            _serviceProvider = serviceProvider;

            LedgerItems = new ObservableCollection<GardashHasabDisplay>();

            // Next and Prev are synchronous RelayCommands whose CanExecute reads CurrentPage and
            // TotalPages; UpdatePaginationCommands raises CanExecuteChanged after each load so the
            // buttons follow the new page count.
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);
            ExportPdfCommand = new AsyncRelayCommand(ExportPdfAsync);
            ExportExcelCommand = new AsyncRelayCommand(ExportExcelAsync);

            // Edit and Delete receive the clicked ledger row as the command parameter.
            OpenEditDialogCommand = new AsyncRelayCommand<GardashHasabDisplay>(OpenEditDialog);
            DeleteCommand = new AsyncRelayCommand<GardashHasabDisplay>(DeleteSelectedAsync);
        }
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand OpenEditDialogCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        /// <summary>
        /// async void so it fits RelayCommand's synchronous action; the page number changes before
        /// the reload so LoadDataAsync slices the new page.
        /// </summary>
        private async void NextPage()
        {
            if (CanGoNext())
            {
                CurrentPage++;
                await LoadDataAsync();
            }
        }
        private async void PrevPage()
        {
            if (CanGoPrev()) { CurrentPage--; await LoadDataAsync(); }
        }

        public int CurrentPage
        {
            get => _currentPage;
            set { if (_currentPage != value) { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        }

        public int TotalPages
        {
            get => _totalPages;
            set { if (_totalPages != value) { _totalPages = value; OnPropertyChanged(nameof(TotalPages)); } }
        }

        /// <summary>
        /// With 45 rows and PageSize 20, TotalPages is 3, so Next is allowed on pages 1 and 2 and
        /// Prev on pages 2 and 3.
        /// </summary>
        bool CanGoNext() => CurrentPage < TotalPages;
        bool CanGoPrev() => CurrentPage > 1;

        /// <summary>
        /// The casts give null for any command that is not a RelayCommand, and in that case nothing
        /// is raised.
        /// </summary>
        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        public string StartDateShamsi
        {
            get => _startDateShamsi;
            set => SetProperty(ref _startDateShamsi, value);
        }

        public string EndDateShamsi
        {
            get => _endDateShamsi;
            set => SetProperty(ref _endDateShamsi, value);
        }

        public Hesab SelectedHesab
        {
            get => _selectedHesab;
            set => SetProperty(ref _selectedHesab, value);
        }

        public decimal OpeningBalance
        {
            get => _openingBalance;
            set => SetProperty(ref _openingBalance, value);
        }

        public decimal ClosingBalance
        {
            get => _closingBalance;
            set => SetProperty(ref _closingBalance, value);
        }

        public decimal TotalAllBedehkar
        {
            get => _totalAllBedehkar;
            set => SetProperty(ref _totalAllBedehkar, value);
        }

        public decimal TotalAllBestankar
        {
            get => _totalAllBestankar;
            set => SetProperty(ref _totalAllBestankar, value);
        }

        public FinancialYear CurrentFinancialYear
        {
            get => _currentFinancialYear;
            set => SetProperty(ref _currentFinancialYear, value);
        }

        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

       



        /// <summary>
        /// Copies the account and dates from the filter, turns both dates into Persian date strings
        /// for display, keeps the filter, and then loads the current page.
        /// </summary>
        public async Task InitializeAsync(LedgerReportFilter filter)
        {
            SelectedHesab = filter.MainAccount;
            FromDateUnix = filter.FromDateUnix;
            ToDateUnix = filter.ToDateUnix;


            StartDateShamsi = DateConverter.ConvertUnixToPersianDate(FromDateUnix);
            EndDateShamsi = DateConverter.ConvertUnixToPersianDate(ToDateUnix);
            ReportFilter = filter;

            await LoadDataAsync();
        }


        public LedgerReportFilter ReportFilter { get; set; }

        /// <summary>
        /// Asks the service for the whole ledger of the account, company and financial year, then
        /// pages in memory. Example: 45 rows at PageSize 20 give TotalPages = ceil(2.25) = 3, and
        /// page 3 takes Skip(40).Take(20), which is the last 5 rows. An empty result gives
        /// TotalPages 0, no rows, zero totals and a closing balance of 0.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // Cleared before the query is awaited, so the grid is empty while the rows load.
            LedgerItems.Clear();

            var allItems = await _ledgerReportService.GetLedgerItemsAsync(
                 SelectedHesab.Id,
                 _appState.CurrentCompanyId,
                 _appState.CurrentFinancialYearId,
                 FromDateUnix,
                 ToDateUnix
             );

            TotalPages = (int)Math.Ceiling((double)allItems.Count / PageSize);
            var pagedItems = allItems.Skip((CurrentPage - 1) * PageSize).Take(PageSize).ToList();

            foreach (var item in pagedItems)
                LedgerItems.Add(item);

            UpdatePaginationCommands();

            // The totals cover every transaction row in the range, not just the visible page; rows
            // whose IsTransactionRow is false add to neither sum.
            var transactionRows = allItems.Where(x => x.IsTransactionRow);
            TotalAllBedehkar = transactionRows.Sum(x => x.MablaghBedehkar);
            TotalAllBestankar = transactionRows.Sum(x => x.MablaghBestankar);

            // The closing balance is the Balance of the last row in the order the service returns
            // them; an empty list gives 0.
            var lastItem = allItems.LastOrDefault();
            ClosingBalance = lastItem?.Balance ?? 0;
        }

        /// <summary>
        /// Checks the date through DateValidationManager, fetches the full unpaged ledger, asks
        /// whether to include the opposite account's code and title columns, and passes the rows
        /// and a header to PdfServices. Any answer other than Yes leaves those columns out.
        /// </summary>
        private async Task ExportPdfAsync()
        {
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Pdf");
                return;
            }

            // گرفتن همه داده‌های مورد نظر در هر دو حالت
            var allItems = await _ledgerReportService.GetLedgerItemsAsync(
                SelectedHesab.Id,
                _appState.CurrentCompanyId,
                _appState.CurrentFinancialYearId,
                FromDateUnix,
                ToDateUnix
            );

            // A null or empty result ends the export with a warning before the column question is
            // asked.
            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // نمایش پیغام انتخاب برای نمایش ستون‌های کد و عنوان مقابل
            var result = CMessageBox.Show(
                "آیا می‌خواهید ستون‌های «کد مقابل» و «عنوان مقابل» در خروجی PDF نمایش داده شوند؟",
                "تنظیمات خروجی PDF",
                CMessageBoxButton.YesNo,
                "Q"
            );

            bool includeOppositeAccount = result == Core.Enums.CMessageBoxResult.Yes;

            try
            {
                // The title joins the account's title and code; company and financial year come
                // from this view model's own properties.
                var headerInfo = new PdfReportHeaderInfo
                {
                    Title = "گردش حساب " + SelectedHesab.Title + " (" + SelectedHesab.Code + ")",
                    Company = CurrentCompany,
                    FinancialYear = CurrentFinancialYear,
                    FromDate = FromDateUnix,
                    ToDate = ToDateUnix
                };
                // ارسال داده‌ها و تنظیمات کاربر به سرویس تولید PDF
                PdfServices.CreateGardashHasabPdf(allItems, headerInfo, includeOppositeAccount);
            }
            catch (Exception ex)
            {
                // The whole exception text, stack trace included, goes into the message.
                MessageBox.Show($"خطا در تولید PDF گردش حساب\n{ex}", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Runs the same date check and full fetch as the PDF export but asks no column question;
        /// the rows are copied into a list for ExcelService.
        /// </summary>
        private async Task ExportExcelAsync()
        {


            // Validate date first
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }


            // گرفتن همه داده‌های مورد نظر در هر دو حالت
            var allItems = await _ledgerReportService.GetLedgerItemsAsync(
                SelectedHesab.Id,
                _appState.CurrentCompanyId,
                _appState.CurrentFinancialYearId,
                FromDateUnix,
                ToDateUnix
            );

            if (allItems == null || !allItems.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }


            try
            {

                await ExcelService.ExportGardashHasabExcelAsync(allItems.ToList());



            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(
                    $"خطا در تولید PDF تراز آزمایشی\n{ex}",
                    "خطا",
                    "E");
            }
        }



        #endregion




        /// <summary>
        /// Looks the voucher up by the row's Id to confirm it exists, then gets an
        /// AddEditSanadViewModel from the container, initializes it with the same Id and shows its
        /// window modally over the main window. Only a true dialog result reloads the ledger, so
        /// cancelling leaves the grid as it was.
        /// </summary>
        private async Task OpenEditDialog(GardashHasabDisplay sanadDisplay)
        {
            if (sanadDisplay == null) return;

            try
            {
                // خوانش سند کامل از دیتابیس
                var sanad = await _sanadService.GetByIdAsync(sanadDisplay.Id, true);

                // A missing voucher stops here with an error message, and no window opens.
                if (sanad == null)
                {
                    CMessageBox.Show("سند مورد نظر یافت نشد.", "خطا", Core.Enums.CMessageBoxButton.OK, "E");
                    return;
                }

                // ایجاد ViewModel از طریق Dependency Injection
                var viewModel = _serviceProvider.GetRequiredService<AddEditSanadViewModel>();

                // مقداردهی سند در ViewModel
                await viewModel.InitializeAsync(sanadDisplay.Id,false);

                // بازکردن پنجره
                var window = new AddEditSanadWindow(viewModel)
                {
                    Owner = Application.Current.MainWindow,
                    Title = "ویرایش سند حسابداری"
                };

                WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
                var result = window.ShowDialog();

                // در صورت ثبت تغییرات، جدول را تازه‌سازی کن
                if (result == true)
                    await LoadDataAsync();
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در ویرایش سند: {ex.Message}",
                                         "خطا",
                                         "E");
            }
        }

        /// <summary>
        /// Asks for confirmation with the row's voucher number; only a No answer returns. It then
        /// deletes by the row's Id, reloads the current page and totals, and reports success.
        /// </summary>
        private async Task DeleteSelectedAsync(GardashHasabDisplay sanadDisplay)
        {
            if (sanadDisplay == null) return;

            try
            {
                var confirm = CMessageBox.Show(
                    $"آیا از حذف سند شماره {sanadDisplay.ShomareSanad} مطمئن هستید؟\n\n" +
                    "توجه: این عمل باعث حذف دائمی سند از پایگاه داده شده و غیرقابل بازگشت است.",
                    "تأیید حذف",
                    Core.Enums.CMessageBoxButton.YesNo,
                    "W");

                if (confirm == Core.Enums.CMessageBoxResult.No)
                    return;

                // If the delete throws, the reload and the success message are skipped and the
                // catch shows the error text.
                await _sanadService.DeleteAsync(sanadDisplay.Id);
                await LoadDataAsync();

                CMessageBox.Show("سند با موفقیت حذف شد.", "حذف سند", Core.Enums.CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در حذف سند: {ex.Message}",
                                         "خطا",
                                         "E");
            }
        }



        // 6. وابستگی‌ها

        #region Services


        private readonly ILedgerReportService _ledgerReportService;
        private readonly ISanadService _sanadService;
        #endregion


        // 8. عملیات داده‌ای

        #region Operations

        private readonly IMyCompanyService _companyService;
        private readonly IFinancialYearService _financialYearService;
        private readonly IServiceProvider _serviceProvider;
        #endregion


    }
}
