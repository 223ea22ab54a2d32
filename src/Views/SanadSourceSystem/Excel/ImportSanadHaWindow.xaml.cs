/*
 * Shows a list of Sanad records in pages, lets the user view a record's items in an embedded
 * dialog, delete records, and then save the records that remain through the unit of work. The
 * window is its own data context. The constructor copies the incoming sequence into _allSanads,
 * builds the commands, computes the page count and totals, and loads the first page. Paging,
 * deletion and the summary all read _allSanads, and LoadPage rebuilds SanadDisplayList from it for
 * the current page. Saving adds every remaining record, commits once, and closes the window with a
 * dialog result of true or false.
 */
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lantavia.UI.Helper;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Interfaces.Data;
using System.Windows.Controls;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Enums;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Lantavia.Core.Models.UI;
using Lantavia.UI.ViewModels.SanadHa;

namespace Lantavia.UI.Views.SanadSourceSystem.Excel
{
    public partial class ImportSanadHaWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplied by the caller and used only in SaveAsync to queue and commit the records.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private int _totalPages;
        private int _totalSanadCount;
        private decimal _totalJamBedehkar;
        private decimal _totalJamBestankar;
        private double _dialogWidth;
        private double _dialogHeight;

        /// <summary>
        /// TotalPages is recomputed only in the constructor and in DeleteSanad, so changing this
        /// value later does not update the page count.
        /// </summary>
        public int PageSize { get; set; } = 20;
        private int _currentPage = 1;
        /// <summary>
        /// The working set of records. Deletions remove records from this list, and SaveAsync
        /// persists whatever is left in it.
        /// </summary>
        private List<Sanad> _allSanads = new List<Sanad>();
        public ObservableCollection<SanadDisplay> SanadDisplayList { get; set; } = new ObservableCollection<SanadDisplay>();

        /// <summary>
        /// Holds the items of the record chosen in OpenEditDialog and is shown inside RootDialog.
        /// It is cleared and refilled each time the dialog opens.
        /// </summary>
        public ObservableCollection<SanadItemDisplay> SelectedSanadRows { get; set; } = new ObservableCollection<SanadItemDisplay>();

        // ✅ سازنده صحیح - فقط پارامترها را دریافت کن
        public ImportSanadHaWindow(IUnitOfWork unitOfWork, IEnumerable<Sanad> sanadlist)
        {
            InitializeComponent();
            _unitOfWork = unitOfWork;
            // ToList makes a new list, so deletions change only this list and not the caller's
            // collection.
            _allSanads = sanadlist.ToList();
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PrevPageCommand = new RelayCommand(PrevPage, CanGoPrev);
            SaveCommand = new AsyncRelayCommand(SaveAsync);
            CancelCommand = new RelayCommand(CloseWindow);
            OpenEditDialogCommand = new RelayCommand<SanadDisplay>(OpenEditDialog);
            DeleteCommand = new RelayCommand<SanadDisplay>(DeleteSanad);
            // Binding expressions in the XAML resolve against this window's own properties and
            // commands.
            this.DataContext = this;
            // Ceiling rounds partial pages up. For example, 45 records with PageSize 20 gives
            // 2.25, which becomes 3 pages, while 0 records gives 0 pages.
            TotalPages = (int)Math.Ceiling((double)_allSanads.Count / PageSize);
            UpdateSummary();
            LoadPage(CurrentPage);
        }

        public ImportSanadHaWindow()
        {
            InitializeComponent();
        }

        private async Task SaveAsync()
        {
            try
            {
                // ✅ ذخیره تک تک اسناد
                foreach (var sanad in _allSanads)
                {
                    // Each record is only added to the unit of work here, and nothing is committed
                    // until CompleteAsync runs.
                    await _unitOfWork.Sanads.AddAsync(sanad);
                }

                // One commit covers all records. If it throws, the catch block reports the error
                // and closes the window with a result of false.
                await _unitOfWork.CompleteAsync();

                CMessageBox.Show("اسناد با موفقیت ذخیره شدند.", "موفقیت", CMessageBoxButton.OK, "I");
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                // When an inner exception exists, its message is appended below the outer message.
                if (ex.InnerException != null)
                    errorMsg += "\n\nجزئیات بیشتر:\n" + ex.InnerException.Message;
                CustomMessageBox.Show("خطا در ذخیره سند:\n " + errorMsg + " \n ", "خطا", "E");
                DialogResult = false;
                Close();
            }
        }

        private void CloseWindow()
        {
            DialogResult = false;
            Close();
        }

        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand OpenEditDialogCommand { get; }
        public ICommand DeleteCommand { get; }

        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                OnPropertyChanged(nameof(CurrentPage));
            }
        }
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        public int TotalSanadCount
        {
            get => _totalSanadCount;
            set { _totalSanadCount = value; OnPropertyChanged(nameof(TotalSanadCount)); }
        }

        public decimal TotalJamBedehkar
        {
            get => _totalJamBedehkar;
            set { _totalJamBedehkar = value; OnPropertyChanged(nameof(TotalJamBedehkar)); }
        }

        public decimal TotalJamBestankar
        {
            get => _totalJamBestankar;
            set { _totalJamBestankar = value; OnPropertyChanged(nameof(TotalJamBestankar)); }
        }

        private void NextPage()
        {
            if (CanGoNext())
            {
                // CurrentPage changes before LoadPage runs, so the skip offset and the
                // CanGoNext/CanGoPrev checks both see the new page.
                CurrentPage++;
                LoadPage(CurrentPage);
            }
        }

        private void PrevPage()
        {
            if (CanGoPrev())
            {
                CurrentPage--;
                LoadPage(CurrentPage);
            }
        }

        private void LoadPage(int pageNumber)
        {
            SanadDisplayList.Clear();
            // Page n skips (n-1)*PageSize records. For example, page 3 with size 20 skips 40
            // records and takes up to 20, so a short last page yields fewer rows.
            var pageItems = _allSanads.Skip((pageNumber - 1) * PageSize).Take(PageSize);
            foreach (var item in pageItems)
            {
                SanadDisplayList.Add(new SanadDisplay(item));
            }
            // Asks both paging commands to re-query CanGoNext and CanGoPrev now that the page has
            // changed.
            UpdatePaginationCommands();
        }

        private bool CanGoNext() => CurrentPage < TotalPages;
        private bool CanGoPrev() => CurrentPage > 1;

        private void UpdatePaginationCommands()
        {
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        }

        public double DialogWidth
        {
            get => _dialogWidth;
            set { _dialogWidth = value; OnPropertyChanged(nameof(DialogWidth)); }
        }

        public double DialogHeight
        {
            get => _dialogHeight;
            set { _dialogHeight = value; OnPropertyChanged(nameof(DialogHeight)); }
        }

        private void OpenEditDialog(SanadDisplay selectedsanad)
        {
            if (selectedsanad == null) return;

            var sanad = selectedsanad.SanadModel;
            if (sanad == null) return;

            SelectedSanadRows.Clear();

            foreach (var row in sanad.SanadItems)
            {
                SelectedSanadRows.Add(new SanadItemDisplay(row));
            }

            // The dialog takes 80% of the window's width and 60% of its height, with a minimum of
            // 400 by 300. For example, a window 600 wide gives max(400, 480) = 480.
            DialogWidth = Math.Max(400, ActualWidth * 0.8);
            DialogHeight = Math.Max(300, ActualHeight * 0.6);

            // The dialog opens only after its rows and size are set, so it shows the chosen
            // record's items at that size.
            RootDialog.IsOpen = true;
        }



        private void DeleteSanad(SanadDisplay selectedsanad)
        {
            if (selectedsanad == null) return;
            var result = MessageBox.Show("آیا مطمئن هستید که می‌خواهید این سند را حذف کنید؟",
                "تأیید حذف", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                var sanadToRemove = selectedsanad.SanadModel;
                if (sanadToRemove != null)
                    _allSanads.Remove(sanadToRemove);
                // The totals are recomputed from the shortened list.
                UpdateSummary();
                SanadDisplayList.Remove(selectedsanad);
                // For example, going from 41 records to 40 with size 20 drops the page count from
                // 3 to 2, so CurrentPage is pulled back to 2. If the list becomes empty,
                // TotalPages is 0 and the page stays at 1.
                TotalPages = (int)Math.Ceiling((double)_allSanads.Count / PageSize);
                if (CurrentPage > TotalPages)
                    CurrentPage = TotalPages > 0 ? TotalPages : 1;
                // Reloading refills the page from _allSanads, so a record from the next page moves
                // up to fill the slot of the deleted one.
                LoadPage(CurrentPage);
            }
        }

        private void UpdateSummary()
        {
            TotalSanadCount = _allSanads.Count;
            // Both totals are summed over every remaining record, not only the current page.
            TotalJamBedehkar = _allSanads.Sum(x => x.JamBedehkar);
            TotalJamBestankar = _allSanads.Sum(x => x.JamBestankar);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so that bindings to the paging, summary and dialog-size
        /// properties refresh.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
