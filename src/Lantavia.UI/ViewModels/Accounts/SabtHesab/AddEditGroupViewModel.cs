/*
 * Backs a dialog for entering an account group. The user types a name and picks a default nature
 * and a financial statement type from lists holding every value of the two enums. ConfirmAsync
 * requires a non-blank name and then reports success through CloseAction(true), while Cancel
 * reports false. ToModel turns the entered values into an AccountGroup for the current company and
 * financial year.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.Views.Accounts.SabtHesab;

namespace Lantavia.UI.ViewModels.Accounts.SabtHesab
{
    public class AddEditGroupViewModel : NotifyDataErrorBase
    {

        private IHesabService _hesabService;
        private IApplicationStateService _appState;
        private IAccountGroupService _accountGroupService;
        private readonly IHesabValidator _validator;

        #region معرفی فیلدها بر اساسی فیلدهای جدول فوق در بانک داده
        private int? _id;
        private string _name;
        private MahiyatHesab _mahiyatHesab;
        private FinancialStatementType _financialStatementType;

        #endregion
        private string _formTitle;
        /// <summary>
        /// Leaves the services, lists and commands unset. ToModel throws on an instance built this
        /// way because it reads _appState.
        /// </summary>
        public AddEditGroupViewModel()

        { }
        public AddEditGroupViewModel(IHesabService hesabService, IApplicationStateService appState, IAccountGroupService accountGroupService, IHesabValidator validator)
        {
            _hesabService = hesabService;
            _appState = appState;
            _accountGroupService = accountGroupService;
            _validator = validator;

            // Enum.GetValues lists every declared member, so a new enum member shows up in the
            // picker with no change here.
            MahiyatHesabList = new ObservableCollection<MahiyatHesab>(Enum.GetValues(typeof(MahiyatHesab)).Cast<MahiyatHesab>());
            FinancialStatementTypeList = new ObservableCollection<FinancialStatementType>(Enum.GetValues(typeof(FinancialStatementType)).Cast<FinancialStatementType>());

            // فرمان ها
            ConfirmCommand = new RelayCommand(async () => await ConfirmAsync());
            CancelCommand = new RelayCommand(Cancel);
        }

        public ObservableCollection<MahiyatHesab> MahiyatHesabList { get; }
        public ObservableCollection<FinancialStatementType> FinancialStatementTypeList { get; }

        /// <summary>
        /// Name, MahiyatHesab and FinancialStatementType raise PropertyChanged on every set, even
        /// when the value is unchanged.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public MahiyatHesab MahiyatHesab
        {
            get => _mahiyatHesab;
            set
            {
                _mahiyatHesab = value;
                OnPropertyChanged(nameof(MahiyatHesab));
            }
        }

        public FinancialStatementType FinancialStatementType
        {
            get => _financialStatementType;
            set
            {
                _financialStatementType = value;
                OnPropertyChanged(nameof(FinancialStatementType));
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

        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }
        public Action<bool?> CloseAction { get; set; }

        public async Task ConfirmAsync()
        {
            try
            {
                // ---------- اعتبارسنجی ----------
                if (string.IsNullOrWhiteSpace(Name))
                {
                    // Null, empty or whitespace-only names stop the confirm with a message, and
                    // CloseAction is not called.
                    MessageBox.Show(" عنوان گروه الزامی است!");
                    return;
                }

                var model = ToModel();  // مدل گروه را بساز
                // CloseAction is optional. When nothing is assigned, confirming closes nothing.
                CloseAction?.Invoke(true);
            }
            catch (Exception ex)
            {
                // Exceptions from ToModel, such as a missing application state service, end up in
                // this error box.
                MessageBox.Show("خطا: " + ex.Message, "خطای غیرمنتظره", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void Cancel()
        {
            CloseAction?.Invoke(false);
        }

        /// <summary>
        /// Id falls back to 0 when _id has no value. SystemType is always null, so a group built
        /// here has no system type. Company and year are read from the application state at the
        /// moment of the call.
        /// </summary>
        public AccountGroup ToModel()
        {
            return new AccountGroup
            {
                Id = _id ?? 0,
                Name = Name,
                SystemType = null,
                CompanyId = _appState.CurrentCompanyId,
                FinancialYearId = _appState.CurrentFinancialYearId,//سال مالی انتخاب شده
                DefaultMahiyat = MahiyatHesab,
                FinancialStatementType = this.FinancialStatementType,
            };
        }
    }
}
