/*
 * Modal picker that lists the companies from the company service, narrows them by search text, and
 * closes with DialogResult true only once a company is chosen. InitializeAsync must be awaited
 * before the list or the search is used, because it creates Companies and the filtered view. The
 * search setter refreshes that view, which reruns FilterCompanies on every item. SelectedCompany
 * keeps each display item's IsSelected flag in step with the current choice, and it holds the
 * chosen company when the dialog closes.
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
    /// Interaction logic for CurrentCompanyChoiceWindow.xaml
    /// </summary>
    public partial class CurrentCompanyChoiceWindow : Window, INotifyPropertyChanged
    {
        private readonly IApplicationStateService _appState;
        private readonly IFinancialYearService _financialYearService;
        private readonly IMyCompanyService _companyService;

        public CurrentCompanyChoiceWindow()
        {
            InitializeComponent();
        }

        public CurrentCompanyChoiceWindow(IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService)
        {
            InitializeComponent();
            _appState = appState;
            _financialYearService = financialYearService;
            _companyService = companyService;
            CancelCommand = new RelayCommand(OnCancel);
            OkCommand = new RelayCommand(OnOk);

            DataContext = this;


        }

        public ObservableCollection<MyCompanyDisplay> Companies { get; set; }

        /// <summary>
        /// The default view over Companies, with FilterCompanies attached; it is null until
        /// InitializeAsync runs.
        /// </summary>
        public ICollectionView FilteredCompanies { get; set; }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Needs InitializeAsync to have run first, because FilteredCompanies is created
                // there.
                FilteredCompanies.Refresh();
            }
        }

        private MyCompanyDisplay _selectedCompany;
        public MyCompanyDisplay SelectedCompany
        {
            get => _selectedCompany;
            set
            {

                // Clearing the old flag before setting the new one means that, through this
                // setter, at most one company is marked selected; reassigning the same company
                // leaves it marked.
                if (_selectedCompany != null)
                    _selectedCompany.IsSelected = false;

                if (value != null)
                    value.IsSelected = true;

                _selectedCompany = value;
                OnPropertyChanged(nameof(SelectedCompany));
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
            // With nothing chosen it shows a warning and returns, so the window stays open.
            if (SelectedCompany == null)
            {
                CMessageBox.Show("لطفاً یک شرکت را انتخاب کنید.", "هشدار", Core.Enums.CMessageBoxButton.OK, "W");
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


        /// <summary>
        /// FilteredCompanies has no notifying setter, so the change is raised explicitly once the
        /// view and its filter are in place.
        /// </summary>
        public async Task InitializeAsync()
        {
            var companyList = await _companyService.GetAllAsync(false);
            Companies = new ObservableCollection<MyCompanyDisplay>(companyList.Select(c => new MyCompanyDisplay(c)).ToList());
            // GetDefaultView returns the view WPF shares for this collection, so the filter also
            // applies to any binding made directly to Companies.
            FilteredCompanies = CollectionViewSource.GetDefaultView(Companies);
            FilteredCompanies.Filter = FilterCompanies;
            OnPropertyChanged(nameof(FilteredCompanies));

        }

        private bool FilterCompanies(object obj)
        {

            if (obj is MyCompanyDisplay company)
            {
                // An empty or null search shows every company. Otherwise the search is a
                // case-insensitive substring match on Name or Tins; for example, "ab" matches the
                // name "Abc". A null Name or Tins counts as no match, through the `?.` followed by
                // `== true`.
                return string.IsNullOrEmpty(SearchText) ||
                       company.Name?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true ||
                       company.Tins?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) == true;
            }

            // Items that are not MyCompanyDisplay are hidden.
            return false;
        }
        /// <summary>
        /// Resets the flags only on the items that pass the filter: the one equal to
        /// SelectedCompany is set true and every other is set false.
        /// </summary>
        private void UpdateSelection()
        {
            foreach (MyCompanyDisplay company in FilteredCompanies)
            {
                if (company == SelectedCompany)
                {
                    company.IsSelected = true;
                    continue;
                }
                company.IsSelected = false;
            }

        }

        protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises nothing when the default comparer finds the values equal;
            // otherwise it assigns the value and raises the change under the caller's member name.
            if (EqualityComparer<T>.Default.Equals(member, value)) return false;
            member = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
