/*
 * Backs a screen that lists the current company's financial years and lets the user add, edit,
 * delete them or mark one as the default. InitializeAsync resolves the current company and
 * financial year from the application state service and then fills the list. After construction,
 * any property change on the application state also reloads the list. Add and edit fill a dialog
 * view model taken from the service provider; its OnClose callback closes the dialog, reloads the
 * list and updates the current year in the application state. Delete and set-as-default call the
 * financial year service, then update the rows in memory and the application state instead of
 * reloading.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.FinancialYears;

public class FinancialYearManagementViewModel : ViewModelBase
{
    /// <summary>
    /// Dialog view model for add and edit. It is reassigned from the service provider each time
    /// either dialog opens.
    /// </summary>
    private AddEditFinancialYearViewModel _addEditFinancialYearViewModel;
    private readonly IFinancialYearService _financialYearService;
    private readonly IServiceProvider _serviceProvider;
    private readonly IApplicationStateService _appState;
    private readonly IMyCompanyService _companyService;
    private FinancialYear _currentFinancialYear;
    private MyCompany _currentCompany;
    /// <summary>
    /// Set true when a dialog opens and false again at the start of each OnClose callback.
    /// </summary>
    private bool _isDialogOpen;
    /// <summary>
    /// Rows bound to the list. LoadFinancialYearsAsync rebuilds them ordered by start date, with
    /// 1-based row numbers.
    /// </summary>
    public ObservableCollection<FinancialYearDisplay> FinancialYears { get; set; } = new();

    /// <summary>
    /// Assigns none of the services or commands, so they stay null on an instance built this way.
    /// </summary>
    public FinancialYearManagementViewModel() { }

    public FinancialYearManagementViewModel(
        IServiceProvider serviceProvider,
        IApplicationStateService appState,
        IFinancialYearService financialYearService,
        IMyCompanyService companyService)
    {
        _financialYearService = financialYearService;
        _serviceProvider = serviceProvider;
        _appState = appState;
        _companyService = companyService;

        FinancialYears = new ObservableCollection<FinancialYearDisplay>();

        AddFinancialYearCommand = new RelayCommand(OpenAddDialog);
        OpenEditDialogCommand = new RelayCommand<FinancialYearDisplay>(OpenEditDialog);
        DeleteCommand = new AsyncRelayCommand<FinancialYearDisplay>(DeleteFinancialYearAsync);
        SetAsDefaultCommand = new AsyncRelayCommand<FinancialYearDisplay>(SetAsDefaultAsync);

        // From here on, every application state property change reloads the list (see
        // AppState_PropertyChanged).
        AttachAppStateHandler();
    }
    public AddEditFinancialYearViewModel AddEditFinancialYearViewModel_
    {
        get => _addEditFinancialYearViewModel;
        set => SetProperty(ref _addEditFinancialYearViewModel, value);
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
    public bool IsDialogOpen
    {
        get => _isDialogOpen;
        set => SetProperty(ref _isDialogOpen, value);
    }

    public ICommand AddFinancialYearCommand { get; }
    public ICommand OpenEditDialogCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand SetAsDefaultCommand { get; }

    // ---------------- Methods ----------------

    public async Task InitializeAsync()
    {
        // Order matters: LoadFinancialYearsAsync returns without doing anything while
        // CurrentCompany is null, so the company must be resolved first.
        await SetAppStateAsync();
        await LoadFinancialYearsAsync();
    }

    private async Task SetAppStateAsync()
    {
        CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, true);
        CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, true);
    }

    private async Task LoadFinancialYearsAsync()
    {
        if (CurrentCompany == null)
            return;

        try
        {
            var all = await _financialYearService.GetAllAsync(CurrentCompany.Id, true);
            // The rows are cleared only after the fetch succeeds, so a failed fetch leaves the
            // previous rows on screen.
            FinancialYears.Clear();
            // Row numbers follow the start-date order, not Id. Example: years with start times
            // 300, 100 and 200 get row numbers 3, 1 and 2.
            int row = 1;
            foreach (var fy in all.OrderBy(f => f.StartDateUnix))
            {
                var vm = new FinancialYearDisplay(fy)
                {
                    RowNumber = row++
                };

                FinancialYears.Add(vm);
            }
        }
        catch (Exception ex)
        {
            CMessageBox.Show(
                $"خطا در بارگذاری سال‌های مالی: {ex.Message}",
                "خطا",
                CMessageBoxButton.OK,
                "I");
        }
    }
    /// <summary>
    /// Makes the given year the current one only when the application state has no usable current
    /// year id. Example: the current id is 7 and the company's years have ids 3 and 5, so the id
    /// becomes financialYear.Id. A current id of 3 is left unchanged.
    /// </summary>
    private async Task CheckFinancialYearsAsync(FinancialYear financialYear)
    {
        if (CurrentCompany == null)
            return;

        if (financialYear == null)
            return;

        try
        {
            var all = await _financialYearService.GetAllAsync(CurrentCompany.Id, true);

            // Ids of 0 or below count as unset. Deleting the last year stores 0 for this reason.
            bool isCurrentIdValid = _appState.CurrentFinancialYearId > 0;
            bool existsInList = all.Any(fy => fy.Id == _appState.CurrentFinancialYearId);

            // ❗اگر آیدی معتبر نباشه یا توی لیست نباشه
            if (!isCurrentIdValid || !existsInList)
            {
                _appState.CurrentFinancialYearId = financialYear.Id;
            }
        }
        catch (Exception ex)
        {
            CMessageBox.Show(
                $"خطا در بارگذاری سال‌های مالی: {ex.Message}",
                "خطا",
                CMessageBoxButton.OK,
                "I");
        }
    }

    private void OpenAddDialog()
    {
        if (CurrentCompany == null)
        {
            CMessageBox.Show("لطفاً در بخش «شرکت‌های من» یک شرکت ایجاد کرده و آن را به‌عنوان پیش‌فرض تنظیم نمایید.", "خطا", CMessageBoxButton.OK, "I");
            return;
        }

        // Taken from the service provider, then preset below for a new record (Id 0).
        AddEditFinancialYearViewModel_ = _serviceProvider.GetRequiredService<AddEditFinancialYearViewModel>();

        AddEditFinancialYearViewModel_.Id = 0;
        AddEditFinancialYearViewModel_.Title = string.Empty;
        // The default range covers the whole current Persian year, from month 1, day 1 at 00:00:00
        // to the last day of month 12 at 23:59:59. GetLastDayOfMonth supplies that last day
        // because month 12 is a day longer in leap years.
        var year = DateConverter.GetTodayPersianYear();
        AddEditFinancialYearViewModel_.StartDateUnixMs = DateConverter.ConvertPersianDateToUnixMilliseconds(year, 1, 1, 0, 0, 0);
        var day = DateConverter.GetLastDayOfMonth(year, 12);
        AddEditFinancialYearViewModel_.EndDateUnixMs = DateConverter.ConvertPersianDateToUnixMilliseconds(year, 12, day, 23, 59, 59);
        AddEditFinancialYearViewModel_.IsActive = true;
        AddEditFinancialYearViewModel_.IsValidationEnabled = false;
        AddEditFinancialYearViewModel_.CurrentCompany = CurrentCompany;
        AddEditFinancialYearViewModel_.FormTitle = "افزودن سال مالی جدید";
        // fy is checked for null before use. A saved year flagged as default becomes the current
        // one. CheckFinancialYearsAsync then covers the case where the application state still has
        // no valid current year; it returns early when fy is null.
        AddEditFinancialYearViewModel_.OnClose = async fy =>
        {
            IsDialogOpen = false;
            await LoadFinancialYearsAsync();
            if (fy != null && fy.IsDefault)
            {
                _appState.CurrentFinancialYearId = fy.Id;
            }
            await CheckFinancialYearsAsync(fy);
        };

        IsDialogOpen = true;
    }

    private void OpenEditDialog(FinancialYearDisplay selected)
    {
        if (CurrentCompany == null)
        {
            CMessageBox.Show("لطفاً در بخش «شرکت‌های من» یک شرکت ایجاد کرده و آن را به‌عنوان پیش‌فرض تنظیم نمایید.", "خطا", CMessageBoxButton.OK, "I");
            return;
        }
        if (selected == null) return;
        AddEditFinancialYearViewModel_ = _serviceProvider.GetRequiredService<AddEditFinancialYearViewModel>();

        // The form is filled from the selected row so the user edits its current values.
        AddEditFinancialYearViewModel_.Id = selected.Id;
        AddEditFinancialYearViewModel_.Title = selected.Title;
        AddEditFinancialYearViewModel_.StartDateUnixMs = selected.StartDateUnixMs;
        AddEditFinancialYearViewModel_.EndDateUnixMs = selected.EndDateUnixMs;
        AddEditFinancialYearViewModel_.IsActive = selected.IsActive;
        AddEditFinancialYearViewModel_.CurrentCompany = CurrentCompany;
        AddEditFinancialYearViewModel_.FormTitle = "ویرایش سال مالی";
        AddEditFinancialYearViewModel_.IsDefault = selected.IsDefault;
        // Unlike the add callback, this one never changes the current year id. It only signals a
        // company info change when the edited year is the default.
        AddEditFinancialYearViewModel_.OnClose = async fy =>
        {
            IsDialogOpen = false;
            await LoadFinancialYearsAsync();
            // اگر سال مالی ویرایش شده پیش‌فرض شرکت باشد، وضعیت شرکت جاری را مجدداً تنظیم کن
            if (fy != null && fy.IsDefault)
            {
                _appState.NotifyCurrentCompanyInfoChanged();
            }
        };

        IsDialogOpen = true;
    }

    private async Task DeleteFinancialYearAsync(FinancialYearDisplay selected)
    {
        if (selected == null) return;

        // Nothing is deleted unless the user answers Yes.
        var result = CMessageBox.Show($"آیا مطمئن هستید که می‌خواهید سال مالی '{selected.Title}' حذف شود؟", "تأیید حذف", CMessageBoxButton.YesNo, "W");
        if (result != CMessageBoxResult.Yes) return;

        try
        {
            // The row is removed only after the service delete succeeds. An
            // InvalidOperationException from the service is shown as a warning and leaves the list
            // unchanged.
            await _financialYearService.DeleteAsync(selected.Id);
            FinancialYears.Remove(selected);

            // اگر سال مالی پیش‌فرض حذف شده باشد
            if (selected.IsDefault)
            {
                // The rows are ordered by start date, so the replacement default is the earliest
                // remaining year, not the neighbour of the deleted one.
                var next = FinancialYears.FirstOrDefault();
                if (next != null)
                {
                    // The service records the new default first; the row flag and the application
                    // state are updated only if that call succeeds.
                    await _financialYearService.SetDefaultAsync(next.Id, next.CompanyId);
                    next.IsDefault = true;
                    _appState.CurrentFinancialYearId = next.Id;
                }
                else
                {
                    // No years remain, so the current year is cleared and the id set to 0, which
                    // CheckFinancialYearsAsync treats as unset.
                    CurrentFinancialYear = null;
                    _appState.CurrentFinancialYearId = 0;
                }
            }
        }
        catch (InvalidOperationException ex)
        {
            // این خطای منطقی است → فقط به کاربر نشان بده
            CMessageBox.Show(
                $"عملیات حذف انجام نشد:\n{ex.Message}",
                "هشدار",
                CMessageBoxButton.OK,
                "I");
        }

        catch (Exception ex)
        {
            CMessageBox.Show($"خطا در حذف سال مالی:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "I");
        }
    }


    private async Task SetAsDefaultAsync(FinancialYearDisplay selected)
    {
        if (selected == null) return;

        try
        {
            // The service call comes first, so if it throws, no flag or state changes.
            await _financialYearService.SetDefaultAsync(selected.Id, selected.CompanyId);

            // Every row is reset so that only the selected row shows as default, without reloading
            // from the service.
            foreach (var fy in FinancialYears)
                fy.IsDefault = fy.Id == selected.Id;

            _appState.CurrentFinancialYearId = selected.Id;
            // Both the current year id and the company info change are signalled so that listeners
            // of the application state refresh.
            _appState.NotifyCurrentCompanyInfoChanged();

            CustomMessageBox.ShowDialog($"سال '{selected.Title}' به عنوان سال مالی پیش‌فرض برای شرکت '{CurrentCompany.Name}'انتخاب شد.",
                                        "تغییر سال مالی پیش‌فرض",
                                        "S",
                                        Application.Current.MainWindow);
        }
        catch (Exception ex)
        {
            CustomMessageBox.Show($"خطا در تعیین سال مالی پیش‌فرض: {ex.Message}", "خطا", "E");
        }
    }

    #region AppState Handling

    private void AttachAppStateHandler()
    {
        _appState.PropertyChanged += AppState_PropertyChanged;
    }
    /// <summary>
    /// Because this is an async void event handler, its exceptions cannot reach the caller that
    /// raised the event, so they are caught and shown here. A company id change re-resolves the
    /// company and a year id change re-resolves the year. Any other property name skips both, yet
    /// still reloads the list.
    /// </summary>
    private async void AppState_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        try
        {
            if (e.PropertyName == nameof(IApplicationStateService.CurrentCompanyId))
            {
                CurrentCompany = await _companyService.GetByIdAsync(_appState.CurrentCompanyId, true);
            }
            else if (e.PropertyName == nameof(IApplicationStateService.CurrentFinancialYearId))
            {
                CurrentFinancialYear = await _financialYearService.GetByIdAsync(_appState.CurrentFinancialYearId, true);
            }

            await LoadFinancialYearsAsync();
        }
        catch (Exception ex)
        {
            CMessageBox.Show($"خطا در بارگذاری اطلاعات شرکت و سال مالی جاری:\n{ex.Message}", "خطا", CMessageBoxButton.OK, "E");
        }
    }

    #endregion
}
