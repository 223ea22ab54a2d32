/*
 * Loads voucher line items for the current company and financial year whose voucher date falls
 * between FromDateUnixMs and ToDateUnixMs, sums their debit and credit amounts, and shows one page
 * of them in Items. LoadDataAsync fetches every matching row on each call, computes the totals and
 * TotalPages from that full list, then slices the page in memory. NextPage and PrevPage change
 * CurrentPage first and then reload. The parameterless constructor leaves the unit of work null,
 * so LoadDataAsync returns at once in that case.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.Reports;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.Reports
{
    public class ShowElectonicDafaterViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IApplicationStateService _appState;


        /// <summary>
        /// Inclusive bounds compared directly with TarikhSanadUnix, so both must be in the same
        /// unit as that stored value.
        /// </summary>
        public long FromDateUnixMs { get; set; }
        public long ToDateUnixMs { get; set; }
        public ObservableCollection<DafaterElectronic> Items { get; set; } = new ObservableCollection<DafaterElectronic>();

        private int _currentPage = 1;
        private int _totalPages;
        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }

        public decimal TotalAllBedehkar { get; set; }
        public decimal TotalAllBestankar { get; set; }

        /// <summary>
        /// Used both to compute TotalPages and to cut the page out of the loaded list.
        /// </summary>
        public int PageSize { get; set; } = 20;

        // Constructor با DI
        public ShowElectonicDafaterViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState)
        {
            _unitOfWork = unitOfWork;
            _appState = appState;
            // The commands are created only here; with the parameterless constructor they stay
            // null, which the null-conditional calls in UpdatePaginationCommands allow.
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);
        }

        // برای استفاده در XAML و Design-time
        public ShowElectonicDafaterViewModel()
        {
        }

        #region صفحه بندی

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage != value)
                {
                    _currentPage = value;
                    OnPropertyChanged(nameof(CurrentPage));
                    // Re-evaluates CanGoNext and CanGoPrev so the paging buttons follow the new
                    // page number.
                    UpdatePaginationCommands();
                }
            }
        }

        /// <summary>
        /// The setter does not refresh the commands itself; LoadDataAsync calls
        /// UpdatePaginationCommands after setting it.
        /// </summary>
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                if (_totalPages != value)
                {
                    _totalPages = value;
                    OnPropertyChanged(nameof(TotalPages));
                }
            }
        }

        private void NextPage()
        {
            if (CurrentPage < TotalPages)
            {
                CurrentPage++;
                // Not awaited, so the page number changes before the new rows arrive.
                LoadDataAsync();
            }
        }

        private void PrevPage()
        {
            if (CurrentPage > 1)
            {
                CurrentPage--;
                LoadDataAsync();
            }
        }

        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;

        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        #endregion

        /// <summary>
        /// async void, so callers cannot await it; failures inside the try block surface only as a
        /// message box.
        /// </summary>
        public async void LoadDataAsync()
        {
            if (_unitOfWork == null) return;

            try
            {
                int companyId = _appState.CurrentCompanyId;
                int financialYearId = _appState.CurrentFinancialYearId;

                // The three ThenInclude levels load the account's parent chain that
                // FindAncestorByLevel walks in memory, since with AsNoTracking nothing is loaded
                // lazily later.
                var all = await _unitOfWork.SanadItems
                    .Query(false)
                    .AsNoTracking()
                    .Include(r => r.Sanad)
                    .Include(r => r.Hesab)
                        .ThenInclude(h => h.ParentAccount)
                            .ThenInclude(p => p.ParentAccount)
                                .ThenInclude(pp => pp.ParentAccount)
                    .Where(r => r.Sanad.CompanyId == companyId
                             && r.Sanad.FinancialYearId == financialYearId
                             && r.Sanad.TarikhSanadUnix >= FromDateUnixMs
                             && r.Sanad.TarikhSanadUnix <= ToDateUnixMs && r.Hesab.IsActive)
                    .OrderBy(r => r.Sanad.ShomareSanad)
                    .ToListAsync();

                // Totals cover every matching row, not only the visible page.
                TotalAllBedehkar = all.Sum(i => i.MablaghBedehkar);
                TotalAllBestankar = all.Sum(i => i.MablaghBestankar);

                // For example, 45 rows with PageSize 20 give Ceiling(2.25) = 3 pages; zero rows
                // still give 1.
                TotalPages = Math.Max(1,
                    (int)Math.Ceiling((double)all.Count / PageSize));

                // CurrentPage is not reset here, so a page beyond a smaller new TotalPages yields
                // an empty list; page 3 of 45 rows skips 40 and takes rows 41 to 45.
                var pageData = all
                    .Skip((CurrentPage - 1) * PageSize)
                    .Take(PageSize)
                    .Select(r =>
                    {
                        var hesab = r.Hesab;
                        // The item's own account counts if it already has the requested level.
                        var kol = FindAncestorByLevel(hesab, Core.Enums.HesabLevel.Kol);
                        var moein = FindAncestorByLevel(hesab, Core.Enums.HesabLevel.Moein);

                        return new DafaterElectronic
                        {
                            ShomareSanad = r.Sanad?.ShomareSanad ?? "",
                            CodeKol = kol?.Code ?? "",
                            TitleKol = kol?.Title ?? "",
                            CodeMoein = moein?.Code ?? "",
                            TitleMoein = moein?.Title ?? "",
                            MablaghBedehkar = r.MablaghBedehkar,
                            MablaghBestankar = r.MablaghBestankar,
                            TarikhSanadShamsi = r.Sanad?.TarikhSanadShamsi ?? "",
                            SharhSanad = r.Sanad?.SharhSanad ?? ""
                        };
                    })
                    .ToList();

                // The same collection instance is refilled so the view's binding to Items keeps
                // working.
                Items.Clear();
                foreach (var item in pageData)
                    Items.Add(item);

                // TotalAllBedehkar and TotalAllBestankar have plain setters, so their change
                // notification is raised here after the load.
                OnPropertyChanged(nameof(CurrentPage));
                OnPropertyChanged(nameof(TotalPages));
                OnPropertyChanged(nameof(TotalAllBedehkar));
                OnPropertyChanged(nameof(TotalAllBestankar));
                UpdatePaginationCommands();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در بارگذاری داده‌ها:\n" + ex.Message, "خطا",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }

            

        }
        /// <summary>
        /// Starts at the given account and follows ParentAccount upward, returning the first one at
        /// targetLevel, or null when the chain ends first.
        /// </summary>
        private Core.Models.DataBase.Hesab FindAncestorByLevel(Core.Models.DataBase.Hesab hesab, Core.Enums.HesabLevel targetLevel)
        {
            var current = hesab;
            while (current != null)
            {
                if (current.Level == targetLevel)
                    return current;
                current = current.ParentAccount;
            }
            return null;
        }

    }
}
