/*
 * Lists the user's companies and manages adding, editing, deleting and choosing the default one,
 * keeping the shared application state's current company id in step. The constructor subscribes to
 * the state's PropertyChanged event and starts loading the list and the current company. Any later
 * change of CurrentCompanyId, made here or elsewhere, reloads CurrentCompany through that handler.
 * Add and edit resolve an AddEditMyCompanyViewModel, show it through IsDialogOpen and get the
 * saved company back through its OnClose callback, which reloads the list. Delete and set-default
 * call the company service first, then update the in-memory rows and the application state.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.MyCompanies
{
    public class MyCompanyManagementViewModel : ViewModelBase
    {
        private readonly IMyCompanyService _companyService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// The dialog view model currently shown; it is reassigned on every add or edit.
        /// </summary>
        private AddEditMyCompanyViewModel _addEditMyCompanyViewModel;
        private MyCompany _currentCompany;
        private bool _isDialogOpen;

        /// <summary>
        /// Display rows sorted by name, each with a row number starting at 1; the list is rebuilt
        /// on every load.
        /// </summary>
        public ObservableCollection<Core.Models.UI.MyCompanyDisplay> Companies { get; set; } = new ObservableCollection<Core.Models.UI.MyCompanyDisplay>();

        public MyCompanyManagementViewModel() { }

        public MyCompanyManagementViewModel(IMyCompanyService companyService, IServiceProvider serviceProvider, IApplicationStateService appState)
        {
            _companyService = companyService;
            _serviceProvider = serviceProvider;
            _appState = appState;

            AddCompanyCommand = new RelayCommand(OpenAddDialog);
            OpenEditDialogCommand = new RelayCommand<Core.Models.UI.MyCompanyDisplay>(OpenEditDialog);
            DeleteCommand = new AsyncRelayCommand<Core.Models.UI.MyCompanyDisplay>(DeleteCompanyAsync);
            SetAsDefaultCommand = new AsyncRelayCommand<Core.Models.UI.MyCompanyDisplay>(SetAsDefaultAsync);

            AttachAppStateHandler();
            // Started without being awaited, so the constructor returns before the list and the
            // current company are loaded.
            InitializeAsync();
        }

        public AddEditMyCompanyViewModel AddEditMyCompanyViewModel_
        {
            get => _addEditMyCompanyViewModel;
            set => SetProperty(ref _addEditMyCompanyViewModel, value);
        }

        public MyCompany CurrentCompany
        {
            get => _currentCompany;
            set => SetProperty(ref _currentCompany, value);
        }

        public bool IsDialogOpen
        {
            get => _isDialogOpen;
            set => SetProperty(ref _isDialogOpen, value);
        }

        public ICommand AddCompanyCommand { get; }
        public ICommand OpenEditDialogCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SetAsDefaultCommand { get; }

        /// <summary>
        /// The list loads first, then the current company from the application state's id.
        /// </summary>
        private async Task InitializeAsync()
        {
            await LoadCompaniesAsync();
            await SetAppState();
        }

        private async Task SetAppState()
        {
            this.CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, true);
        }
        private async Task LoadCompaniesAsync()
        {
            try
            {
                var all = await _companyService.GetAllAsync(true);
                // Cleared only after the fetch succeeds, so a failed load leaves the previous rows
                // in place.
                Companies.Clear();
                int row = 1;
                // Row numbers follow the name order: with companies B and A, A gets row 1 and B
                // gets row 2.
                foreach (var company in all.OrderBy(c => c.Name))
                {
                    var vm = new Core.Models.UI.MyCompanyDisplay(company) { RowNumber = row++ };
                    Companies.Add(vm);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در بارگذاری شرکت‌ها: {ex.Message}", "خطا", "E");
            }
        }

        private void OpenAddDialog()
        {
            // Resolved on every open, then each form field is reset, so the form starts blank with
            // the new company marked active.
            AddEditMyCompanyViewModel_ = _serviceProvider.GetRequiredService<AddEditMyCompanyViewModel>();

            AddEditMyCompanyViewModel_.Id = 0;
            AddEditMyCompanyViewModel_.Name = string.Empty;
            AddEditMyCompanyViewModel_.Tins = string.Empty;
            AddEditMyCompanyViewModel_.Address = string.Empty;
            AddEditMyCompanyViewModel_.Description = string.Empty;
            AddEditMyCompanyViewModel_.IsActive = true;
            AddEditMyCompanyViewModel_.IsValidationEnabled = false;
            AddEditMyCompanyViewModel_.FormTitle = "افزودن شرکت جدید";
            // Runs when the dialog closes. It hides the dialog and reloads the list. If the saved
            // company is marked default, it becomes the current company, which fires the state
            // handler below; a null argument only closes and reloads.
            AddEditMyCompanyViewModel_.OnClose = async (savedCompany) =>
            {
                this.IsDialogOpen = false;
                await LoadCompaniesAsync();
                if (savedCompany != null && savedCompany.IsDefault)
                {
                    _appState.CurrentCompanyId = savedCompany.Id;
                }
            };

            IsDialogOpen = true;
        }

        private void OpenEditDialog(Core.Models.UI.MyCompanyDisplay selected)
        {
            if (selected == null) return;

            // Every field of the selected row is copied, including Id and IsDefault, which the add
            // path does not set.
            AddEditMyCompanyViewModel_ = _serviceProvider.GetRequiredService<AddEditMyCompanyViewModel>();

            AddEditMyCompanyViewModel_.Id = selected.Id;
            AddEditMyCompanyViewModel_.Name = selected.Name;
            AddEditMyCompanyViewModel_.Tins = selected.Tins;
            AddEditMyCompanyViewModel_.Address = selected.Address;
            AddEditMyCompanyViewModel_.Description = selected.Description;
            AddEditMyCompanyViewModel_.IsActive = selected.IsActive;
            AddEditMyCompanyViewModel_.IsDefault = selected.IsDefault;
            AddEditMyCompanyViewModel_.FormTitle = "ویرایش شرکت";
            // Unlike add, the current id is not changed here; for a saved default company only the
            // info-changed notification is raised.
            AddEditMyCompanyViewModel_.OnClose = async (savedCompany) =>
            {
                this.IsDialogOpen = false;
                await LoadCompaniesAsync();
                if (savedCompany != null && savedCompany.IsDefault)
                {
                    // نوتیفای تغییر برای بروز کردن برند/لوگو در صورت اقدام روی شرکت فعلی
                    _appState.NotifyCurrentCompanyInfoChanged();
                }
            };

            IsDialogOpen = true;
        }

        private async Task DeleteCompanyAsync(Core.Models.UI.MyCompanyDisplay selected)
        {
            if (selected == null) return;

            var result = CMessageBox.Show(
                $"آیا مطمئن هستید که می‌خواهید شرکت '{selected.Name}' حذف شود؟",
                "تأیید حذف",
                CMessageBoxButton.YesNo,
                "I");

            if (result != CMessageBoxResult.Yes) return;

            try
            {
                // The service call comes first, so the row is removed from the list only if the
                // delete does not throw.
                await _companyService.DeleteAsync(selected.Id);
                Companies.Remove(selected);

                // Deleting the default passes the default to the first remaining row, which is
                // first by name because the list is sorted. For example, deleting default B from
                // A, B, C makes A the default.
                if (selected.IsDefault)
                {
                    var next = Companies.FirstOrDefault();
                    if (next != null)
                    {
                        await _companyService.SetDefaultAsync(next.Id);
                        next.IsDefault = true;
                        _appState.CurrentCompanyId = next.Id;
                        _appState.CurrentFinancialYearId = 0; // بازنشانی به پیش‌فرض شرکت بعدی
                    }
                    else
                    {
                        // With no companies left, the current company is cleared and the state id
                        // set to 0; the financial year id is not touched on this path.
                        CurrentCompany = null;
                        _appState.CurrentCompanyId = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در حذف شرکت: {ex.Message}", "خطا", "E");
            }
        }

        private async Task SetAsDefaultAsync(Core.Models.UI.MyCompanyDisplay selected)
        {
            if (selected == null) return;
            try
            {
                await _companyService.SetDefaultAsync(selected.Id);
                // Every row is updated: the chosen one is marked default and all others are
                // unmarked.
                foreach (var c in Companies) c.IsDefault = (c.Id == selected.Id);
                // Setting the id lets the state handler reload CurrentCompany; the info-changed
                // notification below is raised in addition.
                _appState.CurrentCompanyId = selected.Id;
                _appState.CurrentFinancialYearId = 0; // بازنشانی به پیش‌فرض شرکت جدید
                _appState.NotifyCurrentCompanyInfoChanged();

                CustomMessageBox.ShowDialog($"شرکت '{selected.Name}' به عنوان شرکت پیش‌فرض انتخاب شد.", "تغییر شرکت پیش‌فرض", "S", owner: Application.Current.MainWindow);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog($"خطا در تعیین شرکت پیش‌فرض: {ex.Message}", "خطا", "E", owner: Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Called once, from the constructor.
        /// </summary>
        private void AttachAppStateHandler()
        {
            _appState.PropertyChanged += AppState_PropertyChanged;
        }
        /// <summary>
        /// Reloads CurrentCompany when the shared current company id changes, including changes
        /// made by this view model's own commands.
        /// </summary>
        private async void AppState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
                {
                    this.CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, true);
                }
                else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
                {
                }
            }
            catch (Exception ex)
            {
                CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
            }
        }
    }
}
