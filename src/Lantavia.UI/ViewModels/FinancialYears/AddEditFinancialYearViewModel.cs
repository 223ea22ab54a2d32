/*
 * Backs the add and edit form for a company's financial year: it holds the title, start and end
 * timestamps in Unix milliseconds, the active and default flags, and the owning company, and
 * validates the title and the date order. The hosting view model fills these properties and sets
 * OnClose before showing the form. The save command builds a FinancialYear, adds it when Id is 0
 * and updates it otherwise, then passes it to OnClose. Cancel passes null instead. Validation
 * errors stay hidden until the first save attempt turns IsValidationEnabled on.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.FinancialYears;

public class AddEditFinancialYearViewModel : NotifyDataErrorBase
{
    private int _id;
    private string _title;
    private long _startDateUnixMs;
    private long _endDateUnixMs;
    /// <summary>
    /// Gates both validators; while false, property changes add or clear no errors.
    /// </summary>
    private bool _isValidationEnabled;
    private MyCompany _currentCompany;
    private readonly IFinancialYearService _financialYearService;
    private string _formTitle;
    /// <summary>
    /// Plain auto-property with no change notification; its value is copied unchanged into the
    /// saved entity.
    /// </summary>
    public bool IsDefault { get; set; }
    private bool _isActive = true;

    // Constructor خالی برای XAML
    public AddEditFinancialYearViewModel()
    {
        // This constructor leaves _financialYearService null.
        SetCommand();
    }

    // Constructor با سرویس برای DI
    public AddEditFinancialYearViewModel(IFinancialYearService financialYearService)
    {
        _financialYearService = financialYearService;
        SetCommand();
    }

    public ICommand SaveCommand { get; set; }
    public ICommand CancelCommand { get; set; }
    public ICommand CloseDialogCommand { get; set; }
    /// <summary>
    /// Called with the saved entity after a successful save, or with null on cancel.
    /// </summary>
    public Action<FinancialYear> OnClose { get; set; }

    public int Id
    {
        get => _id;
        set => SetProperty(ref _id, value);
    }

    public string Title
    {
        get => _title;
        // Validation runs only when SetProperty reports a real change, and ValidateTitle itself
        // does nothing until validation is enabled.
        set { if (SetProperty(ref _title, value)) ValidateTitle(); }
    }

    public long StartDateUnixMs
    {
        get => _startDateUnixMs;
        // Changing the start date triggers no validation. An end-date error is recomputed only
        // when EndDateUnixMs changes or on save.
        set => SetProperty(ref _startDateUnixMs, value);
    }

    public long EndDateUnixMs
    {
        get => _endDateUnixMs;
        set { if (SetProperty(ref _endDateUnixMs, value)) ValidateEndDate(); }
    }

    public bool IsActive
    {
        get => _isActive;
        set => SetProperty(ref _isActive, value);
    }

    public bool IsValidationEnabled
    {
        get => _isValidationEnabled;
        set => SetProperty(ref _isValidationEnabled, value);
    }

    public MyCompany CurrentCompany
    {
        get => _currentCompany;
        set => SetProperty(ref _currentCompany, value);
    }

    public string FormTitle
    {
        get => _formTitle;
        set => SetProperty(ref _formTitle, value);
    }

    private void SetCommand()
    {
        SaveCommand = new AsyncRelayCommand(SaveAsync, CanSave);
        CancelCommand = new RelayCommand(Cancel);
        CloseDialogCommand = new RelayCommand<FinancialYear>(CloseDialog);
    }

    private bool CanSave()
    {
        return true;
    }

    private void CloseDialog(FinancialYear financialYear)
    {
        OnClose?.Invoke(financialYear);
    }

    private async Task SaveAsync()
    {
        try
        {
            // Turning validation on here makes both checks run even when the user never edited the
            // fields.
            IsValidationEnabled = true;
            ValidateTitle();
            ValidateEndDate();

            // On any error the form stays open so the messages can be shown next to the fields.
            if (HasErrors) return;

            // CurrentCompany must already be set; its Id becomes the owning company.
            var fy = new FinancialYear
            {
                Id = Id,
                Title = Title,
                StartDateUnix = StartDateUnixMs,
                EndDateUnix = EndDateUnixMs,
                IsActive = IsActive,
                CompanyId = CurrentCompany.Id,
                IsDefault = IsDefault
            };
            // An Id of 0 marks a new record; any other value is treated as an existing row to
            // update.
            if (Id == 0)
                await _financialYearService.AddAsync(fy);
            else
                await _financialYearService.UpdateAsync(fy);

            // Reached only when the add or update did not throw, so a failed save keeps the form
            // open.
            CloseDialog(fy);
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException from the service is shown as a warning with its own
            // message.
            CustomMessageBox.ShowDialog(ex.Message, "اعتبارسنجی", "W");
        }
        catch (Exception ex)
        {
            // The inner exception's message is appended below the outer one.
            var errorMsg = ex.Message;
            if (ex.InnerException != null)
                errorMsg += "\n\nجزئیات بیشتر:\n" + ex.InnerException.Message;

            CustomMessageBox.ShowDialog(errorMsg, "خطا", "E");
        }
    }

    private void Cancel()
    {
        CloseDialog(null);
    }

    private void ValidateTitle()
    {
        if (!IsValidationEnabled) return;

        ClearErrors(nameof(Title));
        // A whitespace-only title counts as missing. Otherwise titles longer than 50 characters
        // are rejected, so a 51-character title fails.
        if (string.IsNullOrWhiteSpace(Title))
            AddError(nameof(Title), "عنوان سال مالی الزامی است.");
        else if (Title.Length > 50)
            AddError(nameof(Title), "طول عنوان نباید بیشتر از 50 کاراکتر باشد.");
    }

    private void ValidateEndDate()
    {
        if (!IsValidationEnabled) return;

        ClearErrors(nameof(EndDateUnixMs));
        // Equal timestamps are rejected too, so the end must be strictly later than the start.
        if (StartDateUnixMs >= EndDateUnixMs)
            AddError(nameof(EndDateUnixMs), "تاریخ پایان باید بعد از تاریخ شروع باشد.");
    }
}
