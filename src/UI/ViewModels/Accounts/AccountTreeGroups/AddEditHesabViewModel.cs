/*
 * Backs a form that creates or edits a Hesab, with bindable fields, choice lists for level,
 * parent, group and Mahiyat, and confirm and cancel commands. A tree caller uses
 * InitializeFromTree, which pins the parent and group to a single choice, derives the level and
 * Mahiyat from that parent, and then copies an existing Hesab over those defaults when one is
 * passed. Choosing a group instead reloads the possible parents from the service for the current
 * company and financial year. ConfirmAsync checks the fields and asks for confirmation in one
 * case, but it saves nothing. It reports success only through CloseAction, and ToModel turns the
 * fields into a Hesab.
 */
using System;
using System.Collections.ObjectModel;

using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.UI.Helper;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.Core.Models.General;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.Accounts.SabtHesab
{
    public class AddEditHesabViewModel : NotifyDataErrorBase
    {
        private IHesabService _hesabService;
        private IApplicationStateService _appState;
        private IAccountGroupService _accountGroupService;
        private readonly IHesabValidator _validator;
        /// <summary>
        /// Stays null for a new account, so ToModel sends Id 0. LoadExisting sets it to the edited
        /// account's Id.
        /// </summary>
        private int? _id;
        private HesabTreeItem? _parent;
        /// <summary>
        /// Set only by InitializeFromTree, and it picks the branch in
        /// DetermineLevelAndAvailableLevels.
        /// </summary>
        private bool _isFromTree = false;
        public ObservableCollection<HesabLevel> AvailableLevels { get; } = new();
        public ObservableCollection<HesabTreeItem> AvailableParents { get; } = new();
        public ObservableCollection<AccountGroup> AvailableGroups { get; } = new();


        /// <summary>
        /// Leaves the services, the commands and both enum lists unset.
        /// </summary>
        public AddEditHesabViewModel()
        {

        }
        public AddEditHesabViewModel(
            IHesabService hesabService,
            IApplicationStateService appState,
            IAccountGroupService accountGroupService
            ,IHesabValidator validator)
        {
            _hesabService = hesabService;
            _appState = appState;
            _accountGroupService = accountGroupService;
            _validator = validator;

            // Both lists hold every value of their enum, in declaration order, and are filled once
            // because the properties have no setter.
            MahiyatHesabList = new ObservableCollection<MahiyatHesab>(Enum.GetValues(typeof(MahiyatHesab)).Cast<MahiyatHesab>());
            TafsilFloatingRequirementList = new ObservableCollection<TafsilFloatingRequirement>(Enum.GetValues(typeof(TafsilFloatingRequirement)).Cast<TafsilFloatingRequirement>());

            // Errors inside ConfirmAsync are caught there and shown to the user, so the async
            // lambda does not pass them on.
            ConfirmCommand = new RelayCommand(async () => await ConfirmAsync());
            CancelCommand = new RelayCommand(Cancel);
        }

        public ObservableCollection<MahiyatHesab> MahiyatHesabList { get; }
        public ObservableCollection<TafsilFloatingRequirement> TafsilFloatingRequirementList { get; }
        private HesabTreeItem? _selectedParent;
        public HesabTreeItem? SelectedParent
        {
            get => _selectedParent;
            set
            {
                _selectedParent = value;
                OnPropertyChanged(nameof(SelectedParent));

                // ParentId, AccountGroup and AccountGroupId are plain properties, so these
                // assignments raise no change notification. Setting null clears them but keeps the
                // previous Level and MahiyatHesab.
                ParentId = value?.Id;
                AccountGroup = value?.AccountGroup;
                AccountGroupId = value?.AccountGroupId;

                if (value != null)
                {
                    // A root group node, or a node without a Hesab behind it, starts a new
                    // top-level account. For example, a group node whose default Mahiyat is None
                    // gives Level Kol and a null MahiyatHesab.
                    if (value.IsRootGroup || value.HesabRef == null)
                    {
                        Level = HesabLevel.Kol;
                        // ✅ اگر DefaultMahiyat = None باشه، نال کن
                        MahiyatHesab = value.AccountGroup?.DefaultMahiyat == Core.Enums.MahiyatHesab.None
                            ? (MahiyatHesab?)null
                            : value.AccountGroup?.DefaultMahiyat;
                    }
                    else
                    {
                        // Under an existing account, the level is one step below the parent's. The
                        // Mahiyat is inherited from the parent's effective value.
                        Level = HesabHelper.GetChildLevel(value.Level);

                        if (value.HesabRef != null)
                        {
                            try
                            {
                                MahiyatHesab = value.HesabRef.MahiyatEffective;
                            }
                            catch (InvalidOperationException)
                            {
                                var g = value.HesabRef.AccountGroupEffective;
                                MahiyatHesab = g?.DefaultMahiyat == Core.Enums.MahiyatHesab.None
                                    ? (MahiyatHesab?)null
                                    : g?.DefaultMahiyat;
                            }
                        }
                        else
                        {
                            // ✅ اینجا هم گارد: None → نال
                            MahiyatHesab = value.AccountGroup?.DefaultMahiyat == Core.Enums.MahiyatHesab.None
                                ? (MahiyatHesab?)null
                                : value.AccountGroup?.DefaultMahiyat;
                        }
                    }
                }
            }
        }
        private AccountGroup _selectedGroup;
        public AccountGroup SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                _selectedGroup = value;
                OnPropertyChanged(nameof(SelectedGroup));
                AccountGroup = value;
                AccountGroupId = value?.Id;

                // Unlike SelectedParent, a group whose default is None leaves the current
                // MahiyatHesab as it was rather than clearing it.
                if (value != null && value.DefaultMahiyat != Core.Enums.MahiyatHesab.None)
                {
                    MahiyatHesab = value.DefaultMahiyat;
                }

                // Started without awaiting, so AvailableParents is emptied right away and filled
                // only after the service call finishes.
                _ = LoadAvailableParentsAsync();
            }
        }
        public int? ParentId { get; set; }
        private string _code;
        private string _title;
        private HesabLevel _level;
        private bool _canPost;
        private bool _isActive = true;
        private MahiyatHesab? _mahiyatHesab;
        private TafsilFloatingRequirement _tafsilFloatingRequirement;
        private string _formTitle;

        public string Code
        {
            get => _code;
            set { _code = value; OnPropertyChanged(nameof(Code)); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(nameof(Title)); }
        }

        public HesabLevel Level
        {
            get => _level;
            set { _level = value; OnPropertyChanged(nameof(Level)); }
        }

        public bool CanPost
        {
            get => _canPost;
            set { _canPost = value; OnPropertyChanged(nameof(CanPost)); }
        }

        public bool IsActive
        {
            get => _isActive;
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); }
        }




        public int? AccountGroupId {get;set;}
        public AccountGroup? AccountGroup { get; set; }
        public MahiyatHesab? MahiyatHesab
        {
            get => _mahiyatHesab;
            set { _mahiyatHesab = value; OnPropertyChanged(nameof(MahiyatHesab)); }
        }

        public TafsilFloatingRequirement TafsilFloatingRequirement
        {
            get => _tafsilFloatingRequirement;
            set { _tafsilFloatingRequirement = value; OnPropertyChanged(nameof(TafsilFloatingRequirement)); }
        }

        public string FormTitle
        {
            get => _formTitle;
            set => SetProperty(ref _formTitle, value);
        }


        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }
        /// <summary>
        /// Supplied by the hosting window. When it is null, Confirm and Cancel do nothing visible.
        /// </summary>
        public Action<bool?>? CloseAction { get; set; }
        public void InitializeFromTree(HesabTreeItem parent, Hesab? existing = null)
        {
            _parent = parent;
            _isFromTree = true;

            AvailableGroups.Clear();
            if (parent.AccountGroup != null)
            {
                AvailableGroups.Add(parent.AccountGroup);
                // Writes the field directly instead of using the SelectedGroup setter, because the
                // setter would reload AvailableParents from the service and replace the single
                // tree parent added below.
                _selectedGroup = parent.AccountGroup;
                OnPropertyChanged(nameof(SelectedGroup));
            }

            AvailableParents.Clear();
            AvailableParents.Add(parent);
            // The setter already derives ParentId, the group, Level and MahiyatHesab from the
            // parent. The calls below then build the level list and may override these values.
            SelectedParent = parent;

            DetermineLevelAndAvailableLevels();

            if (existing != null)
            {
                // An edited account keeps its own stored level, Mahiyat and other fields rather
                // than the values derived from the parent.
                LoadExisting(existing);
            }
            else if (parent?.HesabRef != null)
            {
                try
                {
                    // The parent's effective Mahiyat is applied again here. If it throws, the
                    // group-based fallback chosen by the SelectedParent setter stays in place.
                    MahiyatHesab = parent.HesabRef.MahiyatEffective;
                }
                catch (InvalidOperationException)
                {
                    // keep the value computed by SelectedParent
                }
            }
            else if (parent?.AccountGroup != null)
            {
                // Here the group's default is assigned as it is, so a None default is kept instead
                // of being mapped to null.
                MahiyatHesab = parent.AccountGroup.DefaultMahiyat;
            }
        }

        private async Task LoadAvailableParentsAsync()
        {
            AvailableParents.Clear();
            // The list was already cleared, so with no group the parent choice stays empty.
            if (SelectedGroup == null) return;

            var allHesabs = await _hesabService.GetAllAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId);
            var hesabsInGroup = allHesabs.Where(h => h.AccountGroupId == SelectedGroup.Id).ToList();

            // Only accounts that cannot post can have children. For example, codes 12 (no
            // posting), 11 (posting) and 10 (no posting) in the group yield parents 10 and then
            // 12.
            var possibleParents = hesabsInGroup
                .Where(h => !h.CanPost)
                .OrderBy(h => h.Code)
                .Select(h => new HesabTreeItem(h))
                .ToList();

            foreach (var item in possibleParents)
                AvailableParents.Add(item);
        }

        /// <summary>
        /// Copies every stored field, but it does not change SelectedParent or the level lists. It
        /// sets _id so that ToModel keeps the existing Id.
        /// </summary>
        private void LoadExisting(Hesab existing)
        {
            _id = existing.Id;
            Code = existing.Code;
            Title = existing.Title;
            Level = existing.Level;
            CanPost = existing.CanPost;
            IsActive = existing.IsActive;
            ParentId = existing.ParentId;
            AccountGroupId = existing.AccountGroupId;
            AccountGroup = existing.AccountGroup;
            MahiyatHesab = existing.Mahiyat;
            TafsilFloatingRequirement = existing.TafsilFloatingRequirement;
        }

        private void DetermineLevelAndAvailableLevels()
        {
            AvailableLevels.Clear();

            // When opened from the tree, exactly one level is offered, and it matches the value
            // the SelectedParent setter computed.
            if (_isFromTree && _parent != null)
            {
                if (_parent.IsRootGroup || _parent.HesabRef == null)
                {
                    Level = HesabLevel.Kol;
                    AvailableLevels.Add(HesabLevel.Kol);
                    return;
                }

                Level = HesabHelper.GetChildLevel(_parent.Level);
                AvailableLevels.Add(Level);
            }
            else
            {
                if (_parent == null)
                {
                    // With no parent, every HesabLevel value is offered and Kol is the default.
                    foreach (var e in Enum.GetValues(typeof(HesabLevel)))
                        AvailableLevels.Add((HesabLevel)e);

                    Level = HesabLevel.Kol;
                    return;
                }

                // A parent carrying an account group is treated like a root here, so the new
                // account becomes Kol.
                if (_parent.IsRootGroup || _parent.AccountGroup != null)
                {
                    Level = HesabLevel.Kol;
                    AvailableLevels.Add(HesabLevel.Kol);
                    return;
                }

                Level = HesabHelper.GetChildLevel(_parent.Level);
                AvailableLevels.Add(Level);
            }
        }

        public async Task ConfirmAsync()
        {
            try
            {
                // This cheap required-field check runs before a model is built or the validator is
                // called.
                if (string.IsNullOrWhiteSpace(Code) || string.IsNullOrWhiteSpace(Title))
                {
                    MessageBox.Show("کد و عنوان حساب الزامی است!");
                    return;
                }

                var model = ToModel(); 

                try
                {
                    // The validator signals a broken rule by throwing InvalidOperationException,
                    // and its message is shown as it is. Any other exception type goes to the
                    // outer catch.
                    await _validator.ValidateForCreateOrUpdateAsync(model);
                }
                catch (InvalidOperationException ex)
                {
                    CMessageBox.Show(ex.Message, "خطای اعتبارسنجی", CMessageBoxButton.OK, "E");
                    return;
                }


                // A posting Moein account cannot later receive Tafsil children, so the user must
                // explicitly answer Yes. Any other answer leaves the form open.
                if (Level == HesabLevel.Moein && CanPost)
                {
                    var result = CMessageBox.Show(
                        "در حساب‌های معین در صورت فعال بودن قابلیت ثبت سند، دیگر امکان اضافه کردن تفصیلی وجود ندارد.\n" +
                        "آیا مطمئن هستید که می‌خواهید این حالت را ثبت کنید؟",
                        "هشدار",
                        CMessageBoxButton.YesNo,
                        "W");

                    if (result != CMessageBoxResult.Yes)
                        return;
                }

                // Success only closes the form with true, and the caller is left to use ToModel.
                CloseAction?.Invoke(true);
            }
            catch (Exception ex)
            {
                // This also catches failures from ToModel and from the confirmation dialog, and
                // the form stays open.
                CMessageBox.Show($"خطا: {ex.Message}", "خطای غیرمنتظره", CMessageBoxButton.OK, "E");
            }
        }

        /// <summary>
        /// Closes the form with false, without validating anything.
        /// </summary>
        private void Cancel() => CloseAction?.Invoke(false);
        public Hesab ToModel()
        {
            // The company and financial year are read from the application state at call time, not
            // when the form was opened.
            return new Hesab
            {
                Id = _id ?? 0,
                Code = Code,
                Title = Title,
                Level = Level,
                CanPost = CanPost,
                IsActive = IsActive,
                ParentId = ParentId,
                AccountGroupId = AccountGroupId,
                CompanyId = _appState.CurrentCompanyId,
                FinancialYearId = _appState.CurrentFinancialYearId,
                Mahiyat = MahiyatHesab,
                TafsilFloatingRequirement = TafsilFloatingRequirement
            };
        }
    }
}
