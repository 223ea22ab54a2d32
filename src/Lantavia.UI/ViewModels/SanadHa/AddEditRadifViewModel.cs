/*
 * Drives a dialog for adding or editing one voucher row: it loads the active, postable accounts of
 * the current company and financial year, binds the chosen account, description and debit or
 * credit amount, and on Save builds `NewRadif` and calls `OnClose`. Call `Initialize` or
 * `InitializeFromSanadItem` before showing the form. Field validation stays off until the first
 * Save enables it; after that, each account or amount setter re-runs its checks. Save then checks
 * the account's nature against its current balance, which may ask the user to confirm or may stop
 * the save, and it blocks on any remaining property error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using Lantavia.Business.Validation;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.SanadHa
{
    /// <summary>
    /// Errors are kept per property name through the base class's `ClearErrors` and `AddError`, and
    /// `HasErrors` is what stops Save.
    /// </summary>
    public class AddEditRadifViewModel : NotifyDataErrorBase
    {
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Supplies the current company and financial year ids that scope every account and balance
        /// query here.
        /// </summary>
        private readonly IApplicationStateService _appState;
        private readonly SanadItemValidator _validator;

        // خاصیت‌ها
        private Hesab _selectedHesab;
        private string _sharhRadif;
        private decimal _mablaghBedehkar;
        private decimal _mablaghBestankar;
        /// <summary>
        /// Stays false until Save, so a freshly opened form shows no errors while the user is still
        /// typing.
        /// </summary>
        private bool _isValidationEnabled;
        private string _formTitle;
        private ObservableCollection<Hesab> _allAccounts;

        public AddEditRadifViewModel() { }

        public AddEditRadifViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, SanadItemValidator validator)
        {
            // Only the unit of work is null-checked; the app state and validator are stored as
            // given.
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _validator = validator;
            _appState = appState;

            SaveCommand = new AsyncRelayCommand(Save);
            CancelCommand = new RelayCommand(Cancel);
        }

        public Hesab SelectedHesab
        {
            get => _selectedHesab;
            set
            {
                // The value is stored first so the validator sees the new account.
                SetProperty(ref _selectedHesab, value);
                ValidateSelectedHesab();
            }
        }

        public string SharhRadif
        {
            get => _sharhRadif;
            set => SetProperty(ref _sharhRadif, value);
        }

        public decimal MablaghBedehkar
        {
            get => _mablaghBedehkar;
            set
            {
                // The debit and credit rules depend on each other, so setting either amount clears
                // and rechecks the errors of both.
                SetProperty(ref _mablaghBedehkar, value);
                ValidateMablaghBedehkar();
            }
        }

        public decimal MablaghBestankar
        {
            get => _mablaghBestankar;
            set
            {
                SetProperty(ref _mablaghBestankar, value);
                ValidateMablaghBestankar();
            }
        }

        public bool IsValidationEnabled
        {
            get => _isValidationEnabled;
            set
            {
                SetProperty(ref _isValidationEnabled, value);
            }
        }

        public string FormTitle
        {
            get => _formTitle;
            set
            {
                SetProperty(ref _formTitle, value);
            }
        }

        public ObservableCollection<Hesab> AllAccounts
        {
            get => _allAccounts;
            set => SetProperty(ref _allAccounts, value);
        }

        /// <summary>
        /// Set only by a Save that passes every check; Cancel leaves it as it was.
        /// </summary>
        public SanadItemDisplay NewRadif { get; private set; }

        /// <summary>
        /// Both Save and Cancel invoke this, so the caller tells them apart by whether `NewRadif`
        /// was set.
        /// </summary>
        public Action OnClose { get; set; }

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public async Task Initialize()
        {
            var allHesabs = await LoadAccountsAsync();
            AllAccounts = new ObservableCollection<Hesab>(allHesabs);
        }

        public async Task<List<Hesab>> LoadAccountsAsync()
        {
            var companyId = _appState.CurrentCompanyId;
            var financialYearId = _appState.CurrentFinancialYearId;

            // The filter keeps only accounts that are active and postable in the current company
            // and year, ordered by `FullPath`.
            var accounts = await _unitOfWork.Hesabs.Query().Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId && h.IsActive == true && h.CanPost == true).OrderBy(h => h.FullPath).ToListAsync();

            // With no accounts, the user is warned and an empty list is returned, so the account
            // list binds empty instead of failing.
            if (accounts.Count == 0)
            {
                CustomMessageBox.Show("برای شرکت و سال مالی انتخاب‌شده هنوز هیچ حسابی تعریف نشده است.\nلطفاً از طریق «مدیریت حساب‌ها» اقدام به تعریف حساب نمایید.", "عدم وجود حساب", "W");
                return new List<Hesab>();
            }
            return accounts;
        }

        public async Task InitializeFromSanadItem(SanadItemDisplay radif)
        {
            var allHesabs = await LoadAccountsAsync();
            AllAccounts = new ObservableCollection<Hesab>(allHesabs);

            // A null row leaves the form blank, the same as add mode, after the accounts are
            // loaded.
            if (radif == null) return;

            SharhRadif = radif.SharhRadif;
            MablaghBedehkar = radif.MablaghBedehkar;
            MablaghBestankar = radif.MablaghBestankar;
            // The row's account is looked up by id among the loaded accounts; if it is no longer
            // active or postable, the selection stays null and Save flags it.
            SelectedHesab = allHesabs.FirstOrDefault(a => a.Id == radif.HesabId);
        }

        private async Task Save()
        {
            // Enabling validation first is required, because every validator returns early while
            // it is false.
            IsValidationEnabled = true;
            ValidateSelectedHesab();
            ValidateMablaghBedehkar();
            ValidateMablaghBestankar();

            // اعتبارسنجی ماهیت حساب (همان منطق قبلی ولی با MessageBox)
            var canContinue = await ValidateMahiyatHesabShowMessageAsync();
            if (!canContinue) return;

            if (HasErrors) return;

            // The account's id, code, title and path are copied into the display row along with
            // the amounts.
            NewRadif = new SanadItemDisplay(
                hesabId: SelectedHesab.Id,
                hesabCode: SelectedHesab.Code,
                hesabTitle: SelectedHesab.Title,
                hesabFullPath: SelectedHesab.FullPath,
                sharhRadif: SharhRadif,
                bedehkar: MablaghBedehkar,
                bestankar: MablaghBestankar);

            OnClose?.Invoke();
        }

        private void Cancel()
        {
            OnClose?.Invoke();
        }

        /// <summary>
        /// Returns false for anything that is not a `Hesab` and true for blank text; otherwise it
        /// does a case-insensitive substring match on title, code or full path, where a null field
        /// yields null and does not match.
        /// </summary>
        private bool AccountFilter(object obj, string text)
        {
            if (!(obj is Hesab a)) return false;
            if (string.IsNullOrWhiteSpace(text)) return true;

            return (a.Title?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || a.Code?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || a.FullPath?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void ValidateSelectedHesab()
        {
            if (!IsValidationEnabled) return;

            ClearErrors(nameof(SelectedHesab));
            if (SelectedHesab == null)
                AddError(nameof(SelectedHesab), "لطفا یک حساب را انتخاب کنید.");
        }

        /// <summary>
        /// Negative amounts are flagged on their own property before the pair rule is applied.
        /// </summary>
        private void ValidateMablaghBedehkar()
        {
            if (!IsValidationEnabled) return;

            ClearErrors(nameof(MablaghBedehkar));
            ClearErrors(nameof(MablaghBestankar));

            if (MablaghBedehkar < 0)
                AddError(nameof(MablaghBedehkar), "مقدار بدهکار نمی‌تواند منفی باشد.");

            if (MablaghBestankar < 0)
                AddError(nameof(MablaghBestankar), "مقدار بستانکار نمی‌تواند منفی باشد.");

            ValidateDebitCreditConsistency();
        }

        /// <summary>
        /// The body matches the debit validator, so changing either amount leaves the two
        /// properties with the same error set.
        /// </summary>
        private void ValidateMablaghBestankar()
        {
            if (!IsValidationEnabled) return;

            ClearErrors(nameof(MablaghBedehkar));
            ClearErrors(nameof(MablaghBestankar));

            if (MablaghBedehkar < 0)
                AddError(nameof(MablaghBedehkar), "مقدار بدهکار نمی‌تواند منفی باشد.");

            if (MablaghBestankar < 0)
                AddError(nameof(MablaghBestankar), "مقدار بستانکار نمی‌تواند منفی باشد.");

            ValidateDebitCreditConsistency();
        }

        /// <summary>
        /// Exactly one amount must be positive. Both 0 flags both fields, and 500 with 200 flags
        /// both, while 500 with 0 passes. A pair of -5 and 0 passes this rule and is left only with
        /// the negative-value error.
        /// </summary>
        private void ValidateDebitCreditConsistency()
        {
            if (MablaghBedehkar == 0 && MablaghBestankar == 0)
            {
                AddError(nameof(MablaghBedehkar), "حداقل یکی از مبالغ باید مقدار داشته باشد.");
                AddError(nameof(MablaghBestankar), "حداقل یکی از مبالغ باید مقدار داشته باشد.");
            }
            else if (MablaghBedehkar > 0 && MablaghBestankar > 0)
            {
                AddError(nameof(MablaghBedehkar), "در هر ردیف فقط یکی از بدهکار یا بستانکار باید مقدار داشته باشد.");
                AddError(nameof(MablaghBestankar), "در هر ردیف فقط یکی از بدهکار یا بستانکار باید مقدار داشته باشد.");
            }
        }

        /// <summary>
        /// Reports nature problems as property errors instead of dialogs. It first clears both
        /// amounts' errors, which also removes any sign or pair errors set earlier.
        /// </summary>
        private async Task ValidateMahiyatHesabAsync()
        {
            if (!IsValidationEnabled || SelectedHesab == null) return;

            ClearErrors(nameof(MablaghBedehkar));
            ClearErrors(nameof(MablaghBestankar));

            // If the loaded account carries no effective nature, it is read from the database by
            // id, company and year.
            MahiyatHesab? mahiyat = SelectedHesab.MahiyatEffective;
            if (mahiyat == null)
                mahiyat = await _unitOfWork.Hesabs.Query()
                              .Where(h => h.Id == SelectedHesab.Id && h.CompanyId == _appState.CurrentCompanyId && h.FinancialYearId == _appState.CurrentFinancialYearId).Select(h => (MahiyatHesab?)h.MahiyatEffective).FirstOrDefaultAsync();

            if (mahiyat == null)
            {
                AddError(nameof(SelectedHesab), "ماهیت حساب مشخص نیست.");
                return;
            }

            if (mahiyat == MahiyatHesab.None)
            {
                AddError(nameof(SelectedHesab), $"ماهیت حساب '{SelectedHesab.Title}' مشخص نیست. لطفاً در کدینگ حساب‌ها نوع ماهیت را تعیین کنید.");
                return;
            }

            // A dual-nature account can take either side, so no balance is needed.
            if (mahiyat == MahiyatHesab.Dual) return;

            var mandehGhabli = await GetMandehGhabliAsync(SelectedHesab.Id, _appState.CurrentCompanyId, _appState.CurrentFinancialYearId);

            if (mahiyat == MahiyatHesab.Bedehkar)
            {
                if (MablaghBestankar > 0)
                {
                    // For a debit-nature account, a credit must be covered by a debit balance. A
                    // balance of 300 with a credit of 500 is flagged, and so is any balance of 0
                    // or below.
                    if (mandehGhabli <= 0 || mandehGhabli < MablaghBestankar)
                    {
                        AddError(nameof(MablaghBestankar), $"حساب '{SelectedHesab.Title}' از نوع بدهکار است و امکان ثبت بستانکار بدون مانده کافی وجود ندارد.");
                    }
                }
            }
            else if (mahiyat == MahiyatHesab.Bestankar)
            {
                if (MablaghBedehkar > 0)
                {
                    // A credit balance shows as negative. A balance of -400 with a debit of 500 is
                    // flagged because 400 < 500, and any balance of 0 or above is flagged as well.
                    if (mandehGhabli >= 0 || Math.Abs(mandehGhabli) < MablaghBedehkar)
                    {
                        AddError(nameof(MablaghBedehkar), $"حساب '{SelectedHesab.Title}' از نوع بستانکار است و امکان ثبت بدهکار بدون مانده کافی وجود ندارد.");
                    }
                }
            }
        }

        /// <summary>
        /// Sums debit minus credit over every saved row of the account in the given company and
        /// year, so a positive result is a net debit balance and no rows gives 0.
        /// </summary>
        private async Task<decimal> GetMandehGhabliAsync(int hesabId, int companyId, int financialYearId)
        {
            return await _unitOfWork.SanadItems.Query().Where(x => x.HesabId == hesabId && x.Sanad.CompanyId == companyId && x.Sanad.FinancialYearId == financialYearId).Select(x => x.MablaghBedehkar - x.MablaghBestankar).SumAsync();
        }

        /// <summary>
        /// Returns false to abort Save; a true result lets Save go on to the `HasErrors` check.
        /// </summary>
        private async Task<bool> ValidateMahiyatHesabShowMessageAsync()
        {
            // Without an account it returns true, and the missing-account error then stops Save.
            if (!IsValidationEnabled || SelectedHesab == null) return true;

            MahiyatHesab? mahiyat = SelectedHesab.MahiyatEffective;
            if (mahiyat == null)
                mahiyat = await _unitOfWork.Hesabs.Query()
                              .Where(h => h.Id == SelectedHesab.Id && h.CompanyId == _appState.CurrentCompanyId && h.FinancialYearId == _appState.CurrentFinancialYearId).Select(h => (MahiyatHesab?)h.MahiyatEffective).FirstOrDefaultAsync();

            if (mahiyat == null)
            {
                CMessageBox.Show("ماهیت حساب مشخص نیست.", "هشدار", CMessageBoxButton.OK, "I");
                return false;
            }

            if (mahiyat == MahiyatHesab.None)
            {
                CMessageBox.Show($"ماهیت حساب '{SelectedHesab.Title}' مشخص نیست. لطفاً در کدینگ حساب‌ها نوع ماهیت را تعیین کنید.", "هشدار", CMessageBoxButton.OK, "I");
                return false;
            }

            if (mahiyat == MahiyatHesab.Dual) return true;

            var mandehGhabli = await GetMandehGhabliAsync(SelectedHesab.Id, _appState.CurrentCompanyId, _appState.CurrentFinancialYearId);

            if (mahiyat == MahiyatHesab.Bedehkar && MablaghBestankar > 0)
            {
                // A balance of 0 with a credit of 500 asks the user, since 0 < 500, while a
                // balance of 600 with the same credit continues silently.
                if (mandehGhabli < MablaghBestankar)
                {
                    var result = CMessageBox.Show($"حساب «{SelectedHesab.Title}» دارای ماهیت بدهکار است.\nثبت مبلغ بستانکار بیش از مانده فعلی، منجر به مانده غیرعادی خواهد شد.\n\nآیا با آگاهی از این موضوع، مایل به ادامه ثبت سند هستید؟", "هشدار ماهیت حساب", CMessageBoxButton.YesNo, "W");
                    return result == CMessageBoxResult.Yes;
                }
            }
            else if (mahiyat == MahiyatHesab.Bestankar && MablaghBedehkar > 0)
            {
                // The balance's sign is dropped here. A balance of -800 against a debit of 500
                // continues, while -200 asks the user.
                if (Math.Abs(mandehGhabli) < MablaghBedehkar)
                {
                    var result = CMessageBox.Show($"حساب «{SelectedHesab.Title}» دارای ماهیت بستانکار است.\nثبت مبلغ بدهکار بیش از مانده فعلی، منجر به مانده غیرعادی خواهد شد.\n\nآیا با آگاهی از این موضوع، مایل به ادامه ثبت سند هستید؟", "هشدار ماهیت حساب", CMessageBoxButton.YesNo, "W");
                    return result == CMessageBoxResult.Yes;
                }
            }

            // Reached for dual accounts, for amounts on the account's own side, and when the
            // balance covers the opposite amount.
            return true;
        }
    }
}
