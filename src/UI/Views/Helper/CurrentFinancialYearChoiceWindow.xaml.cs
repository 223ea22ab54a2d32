/*
 * Modal picker for a financial year: it loads the years of one company, narrows them by searching
 * Title, and closes with DialogResult true only once a year is chosen. One InitializeAsync
 * overload takes the company from the application state's CurrentCompanyId, and the other takes an
 * explicit id. One of them must be awaited before the list or the search is used, since both
 * create FinancialYears and the filtered view. SelectedFinancialYear keeps each display item's
 * IsSelected flag in step with the current choice and holds the chosen year when the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.Views.Helper

{
    /// <summary>
    /// Interaction logic for CurrentFinancialYearChoiceWindow.xaml
    /// </summary>
    public partial class CurrentFinancialYearChoiceWindow : Window, INotifyPropertyChanged
    {
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        public CurrentFinancialYearChoiceWindow()
        {
            InitializeComponent();
        }

        public CurrentFinancialYearChoiceWindow(IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            InitializeComponent();
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;
            CancelCommand = new RelayCommand(OnCancel);
            OkCommand = new RelayCommand(OnOk);

            DataContext = this;


        }

        public ObservableCollection<FinancialYearDisplay> FinancialYears { get; set; }

        /// <summary>
        /// The default view over FinancialYears, with FilterFinancialYears attached; it is null
        /// until an InitializeAsync overload runs.
        /// </summary>
        public ICollectionView FilteredFinancialYears { get; set; }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Needs one of the InitializeAsync overloads to have run first, because the view
                // is created there.
                FilteredFinancialYears.Refresh();
            }
        }

        private FinancialYearDisplay _selectedFinancialYear;
        public FinancialYearDisplay SelectedFinancialYear
        {
            get => _selectedFinancialYear;
            set
            {

                // Clearing the old flag before setting the new one means that, through this
                // setter, at most one year is marked; reassigning the same year leaves it marked.
                if (_selectedFinancialYear != null)
                    _selectedFinancialYear.IsSelected = false;

                if (value != null)
                    value.IsSelected = true;

                _selectedFinancialYear = value;
                OnPropertyChanged(nameof(SelectedFinancialYear));
            }
        }


        private string _subTitleText;
        public string SubTitleText
        {
            get => _subTitleText;
            set
            {
                _subTitleText = value;
                OnPropertyChanged(nameof(SubTitleText));
            }
        }

        private string _titleText;
        public string TitleText
        {
            get => _titleText;
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }


        public ICommand CancelCommand { get; }
        public ICommand OkCommand { get; }

        private void OnOk()
        {
            // With no year chosen it shows a warning and returns, so the window stays open.
            if (SelectedFinancialYear == null)
            {
                CMessageBox.Show("لطفاً یک سال مالی را انتخاب کنید.", "هشدار", Core.Enums.CMessageBoxButton.OK, "W");
                return;
            }

            DialogResult = true;
            Close();
        }

        private void OnCancel()
        {
            DialogResult = false;
            Close();
        }


        public async Task InitializeAsync()
        {
            // Reads the company id from the application state at the time of the call, so that
            // state must already hold the intended company.
            var financialYears = await _financialYearService.GetAllAsync(_appState.CurrentCompanyId, false);
            FinancialYears = new ObservableCollection<FinancialYearDisplay>(financialYears.Select(c => new FinancialYearDisplay(c)).ToList());
            FilteredFinancialYears = CollectionViewSource.GetDefaultView(FinancialYears);
            FilteredFinancialYears.Filter = FilterFinancialYears;
            // The view property has no notifying setter, so the change is raised explicitly once
            // the filter is attached.
            OnPropertyChanged(nameof(FilteredFinancialYears));

        }

        /// <summary>
        /// Does the same as the other overload, but for the given company id rather than the one in
        /// the application state.
        /// </summary>
        public async Task InitializeAsync(int companyId)
        {
            var financialYears = await _financialYearService.GetAllAsync(companyId, false);
            FinancialYears = new ObservableCollection<FinancialYearDisplay>(financialYears.Select(c => new FinancialYearDisplay(c)).ToList());
            // Each call gets a fresh collection, so its default view is new and the filter must be
            // attached again.
            FilteredFinancialYears = CollectionViewSource.GetDefaultView(FinancialYears);
            FilteredFinancialYears.Filter = FilterFinancialYears;
            OnPropertyChanged(nameof(FilteredFinancialYears));


        }
        private bool FilterFinancialYears(object obj)
        {

            if (obj is FinancialYearDisplay financialyear)
            {
                // An empty or null search shows every year. Otherwise the search is a
                // case-insensitive substring match on Title only; for example, "14" matches any
                // title containing "14". A null Title counts as no match.
                return string.IsNullOrEmpty(SearchText) ||
                       financialyear.Title?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;

            }

            // Items that are not FinancialYearDisplay are hidden.
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the default comparer finds the values equal;
            // otherwise it assigns the value and raises the change under the caller's member name.
            if (EqualityComparer<T>.Default.Equals(member, value)) return false;
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
