/*
 * Drives a form that creates, copies or edits a Sanad together with its rows in RadifHa.
 * InitializeAsync must run after construction: it either loads a stored record through
 * ISanadService or builds a new Sanad model with a generated number, and wraps the result in
 * SanadDisplay. The row dialogs resolve an AddEditRadifViewModel from the container and show it
 * through CurrentDialogContent and IsDialogOpen. When a dialog closes, its row is added or swapped
 * into RadifHa, and every row change renumbers the rows and recomputes the totals that are copied
 * into Sanad. SaveSanadAsync checks that rows exist and that the totals are equal, then either
 * adds a new model or rewrites a tracked one, and reports the outcome through
 * CloseWithResultAction.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.Accounts.SabtHesab;
using Lantavia.UI.Views.Accounts.SabtHesab;
using Lantavia.UI.Views.SanadHa;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Window = System.Windows.Window;

namespace Lantavia.UI.ViewModels.SanadHa
{
    public class AddEditSanadViewModel : NotifyDataErrorBase
    {
        private readonly ISanadService _sanadService;
        private readonly IHesabService _hesabService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// Wrapper that every forwarding property reads and writes. It stays null until
        /// InitializeAsync or LoadSanadAsync assigns it.
        /// </summary>
        private SanadDisplay _sanad;
        private AddEditRadifViewModel _addEditRadifViewModel;
        private bool _isDialogOpen;
        private bool _isEditMode;
        private object _currentDialogContent;
        /// <summary>
        /// Cached sums that only UpdateTotals writes, so they reflect RadifHa as of the last
        /// UpdateTotals call.
        /// </summary>
        private decimal _totalBedehkar;
        private decimal _totalBestankar;

        /// <summary>
        /// Set by the hosting window. It is invoked with true after a successful save and with
        /// false on cancel, and the null-conditional calls do nothing if it is unset.
        /// </summary>
        public Action<bool> CloseWithResultAction { get; set; }

        /// <summary>
        /// With this constructor the services, collections and commands are left unassigned. Only
        /// the other constructor prepares the instance for use.
        /// </summary>
        public AddEditSanadViewModel()
        {
        }

        public AddEditSanadViewModel(
            IServiceProvider serviceProvider,
            ISanadService sanadService,
            IHesabService hesabService,
            IApplicationStateService appState)
        {
            _sanadService = sanadService;
            _hesabService = hesabService;
            _serviceProvider = serviceProvider;
            _appState = appState;

            RadifHa = new ObservableCollection<SanadItemDisplay>();
            // Each list holds every value Enum.GetValues returns for its enum, which are sorted by
            // underlying value.
            NoeSanadList = new ObservableCollection<NoeSanadEnum>(
                ((NoeSanadEnum[])Enum.GetValues(typeof(NoeSanadEnum))));
            VaziatSanadList = new ObservableCollection<VaziatSanadEnum>(
                ((VaziatSanadEnum[])Enum.GetValues(typeof(VaziatSanadEnum))));

            // The add and edit row commands use AsyncRelayCommand. Save and the account-tree
            // command await their async methods inside RelayCommand lambdas.
            OpenAddDialogCommand = new AsyncRelayCommand(OpenAddRadifDialog);
            OpenEditDialogCommand = new AsyncRelayCommand<SanadItemDisplay>(OpenEditRadifDialog);
            DeleteCommand = new RelayCommand<SanadItemDisplay>(DeleteRadif);
            SaveSanadCommand = new RelayCommand(async () => await SaveSanadAsync());
            CancelCommand = new RelayCommand(Cancel);
            OpenRegisterHesabTreeCommand = new RelayCommand<Window>(
                async (parent) => await OpenRegisterHesabTreeAsync(parent));
        }

        #region Commands

        public ICommand OpenAddDialogCommand { get; }
        public ICommand OpenEditDialogCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand SaveSanadCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand OpenRegisterHesabTreeCommand { get; }

        #endregion Commands

        #region Properties

        public SanadDisplay Sanad
        {
            get => _sanad;
            set
            {
                // SetProperty returns false when the same reference is assigned, which skips the
                // extra notifications. Otherwise every forwarding property is raised so bindings
                // reread from the new object.
                if (SetProperty(ref _sanad, value))
                {
                    OnPropertyChanged(nameof(ShomareSanad));
                    OnPropertyChanged(nameof(SharhSanad));
                    OnPropertyChanged(nameof(NoeSanad));
                    OnPropertyChanged(nameof(VaziatSanad));
                    OnPropertyChanged(nameof(DateTimeUnixMs));
                    OnPropertyChanged(nameof(TarikhShamsi));
                    OnPropertyChanged(nameof(HourSanad));
                }
            }
        }

        public ObservableCollection<SanadItemDisplay> RadifHa { get; }
        public ObservableCollection<NoeSanadEnum> NoeSanadList { get; }
        public ObservableCollection<VaziatSanadEnum> VaziatSanadList { get; }
        public AddEditRadifViewModel AddEditRadifViewModel
        {
            get => _addEditRadifViewModel;
            set => SetProperty(ref _addEditRadifViewModel, value);
        }

        public bool IsDialogOpen
        {
            get => _isDialogOpen;
            set => SetProperty(ref _isDialogOpen, value);
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            private set => SetProperty(ref _isEditMode, value);
        }

        // Forwarding properties
        public string ShomareSanad
        {
            // While Sanad is null the getter returns an empty string and the setter ignores the
            // write.
            get => Sanad?.ShomareSanad ?? "";
            set
            {
                if (Sanad != null)
                {
                    Sanad.ShomareSanad = value;
                    OnPropertyChanged(nameof(ShomareSanad));
                }
            }
        }

        public string SharhSanad
        {
            get => Sanad?.SharhSanad ?? "";
            set
            {
                if (Sanad != null)
                {
                    Sanad.SharhSanad = value;
                    OnPropertyChanged(nameof(SharhSanad));
                }
            }
        }

        public NoeSanadEnum NoeSanad
        {
            // Reads fall back to Normal when Sanad is null. The setter below raises a notification
            // only when the value actually changes.
            get => Sanad?.NoeSanad ?? NoeSanadEnum.Normal;
            set
            {
                if (Sanad != null && Sanad.NoeSanad != value)
                {
                    Sanad.NoeSanad = value;
                    OnPropertyChanged(nameof(NoeSanad));
                }
            }
        }

        public VaziatSanadEnum VaziatSanad
        {
            // Reads fall back to Movaghat when Sanad is null, and writes are ignored until a Sanad
            // exists.
            get => Sanad?.VaziatSanad ?? VaziatSanadEnum.Movaghat;
            set
            {
                if (Sanad != null && Sanad.VaziatSanad != value)
                {
                    Sanad.VaziatSanad = value;
                    OnPropertyChanged(nameof(VaziatSanad));
                }
            }
        }

        public long DateTimeUnixMs
        {
            // Reads return 0 when Sanad is null. The setter also raises TarikhShamsi and
            // HourSanad, because both are derived from TarikhSanadUnix and have no setters of
            // their own.
            get => Sanad?.TarikhSanadUnix ?? 0;
            set
            {
                if (Sanad != null)
                {
                    Sanad.TarikhSanadUnix = value;
                    OnPropertyChanged(nameof(DateTimeUnixMs));
                    OnPropertyChanged(nameof(TarikhShamsi));
                    OnPropertyChanged(nameof(HourSanad));


                }
            }
        }

        /// <summary>
        /// Recomputed through DateConverter on every read. The only notifications for it come from
        /// the Sanad and DateTimeUnixMs setters.
        /// </summary>
        public string TarikhShamsi =>
            Sanad != null ? DateConverter.ConvertUnixToPersianDate(Sanad.TarikhSanadUnix) : "";

        public string HourSanad =>
    Sanad != null ? DateConverter.ConvertUnixToTime(Sanad.TarikhSanadUnix) : "";

        #endregion Properties

        #region Computed Totals

        /// <summary>
        /// Holds the view shown inside the dialog host. A new AddEditRadifView is assigned each
        /// time a row dialog opens.
        /// </summary>
        public object CurrentDialogContent
        {
            get => _currentDialogContent;
            set => SetProperty(ref _currentDialogContent, value);
        }

        /// <summary>
        /// مجموع مبالغ بدهکار در تمام ردیف‌ها
        /// </summary>
        public decimal TotalBedehkar
        {
            get => _totalBedehkar;
            private set => SetProperty(ref _totalBedehkar, value);
        }

        /// <summary>
        /// مجموع مبالغ بستانکار در تمام ردیف‌ها
        /// </summary>
        public decimal TotalBestankar
        {
            get => _totalBestankar;
            private set => SetProperty(ref _totalBestankar, value);
        }

        /// <summary>
        /// آیا سند تراز است؟ (جمع بدهکار = جمع بستانکار)
        /// </summary>
        public bool IsBalanced => TotalBedehkar == TotalBestankar;

        /// <summary>
        /// Positive when the Bedehkar side is larger: for example, 1,500 against 1,000 gives 500.
        /// Neither this nor IsBalanced has a field, so UpdateTotals raises their notifications
        /// itself.
        /// </summary>
        public decimal TotalEkhtelaf => TotalBedehkar - TotalBestankar;
        #endregion Computed Totals

        private void UpdateTotals()
        {
            // Sums over all rows, so an empty RadifHa gives 0 and 0, which IsBalanced treats as
            // balanced. Copying the totals into Sanad keeps the wrapper's Jam and Ekhtelaf values
            // in step with the grid.
            TotalBedehkar = RadifHa.Sum(r => r.MablaghBedehkar);
            TotalBestankar = RadifHa.Sum(r => r.MablaghBestankar);
            OnPropertyChanged(nameof(IsBalanced));
            OnPropertyChanged(nameof(TotalEkhtelaf));

            // همگام‌سازی با Sanad.JamBedehkar و Sanad.JamBestankar
            if (Sanad != null)
            {
                Sanad.JamBedehkar = TotalBedehkar;
                Sanad.JamBestankar = TotalBestankar;
                Sanad.Ekhtelaf = TotalBedehkar - TotalBestankar;
            }
        }

        public async Task InitializeAsync(int? sanadId = null, bool isCopy = false)
        {
            // A null or non-positive id takes the new-record path. Any positive id loads the
            // stored record, either for editing or as the source of a copy.
            if (sanadId.HasValue && sanadId > 0)
            {
                if (isCopy)
                {
                    // تکرار سند: بارگذاری اطلاعات و تولید شماره جدید
                    await LoadSanadAsync(sanadId.Value);
                    // Clearing edit mode routes a copy through the AddAsync branch of
                    // SaveSanadAsync.
                    IsEditMode = false;

                    // The copy's number comes from the current company and financial year in
                    // _appState, not from the loaded record.
                    Sanad.ShomareSanad = await _sanadService.GenerateNextSanadNumberAsync(
                        _appState.CurrentCompanyId,
                        _appState.CurrentFinancialYearId);

                    // حتماً شناسه را صفر کن تا به عنوان سند جدید ذخیره شود
                    Sanad.Id = 0;
                }
                else
                {
                    // ویرایش سند موجود
                    await LoadSanadAsync(sanadId.Value);
                    IsEditMode = true;
                }
            }
            else
            {
                // سند جدید
                IsEditMode = false;
                // The date comes from DateConverter.GetTodayUnixMsWithAddDay and the items list
                // starts empty. RadifHa is left as constructed, so the totals stay at their
                // defaults until a row is added.
                var model = new Sanad
                {
                    CompanyId = _appState.CurrentCompanyId,
                    FinancialYearId = _appState.CurrentFinancialYearId,
                    TarikhSanadUnix = DateConverter.GetTodayUnixMsWithAddDay(),
                    VaziatSanad = VaziatSanadEnum.Movaghat,
                    CreatedDate = DateTime.Now,
                    CreatedBy = Environment.UserName,
                    SanadItems = new System.Collections.Generic.List<SanadItem>()
                };

                // تولید شماره سند خودکار
                model.ShomareSanad = await _sanadService.GenerateNextSanadNumberAsync(
                    _appState.CurrentCompanyId,
                    _appState.CurrentFinancialYearId);

                // Sanad is assigned only after the number is generated, so the setter's
                // notifications already carry that number.
                Sanad = new SanadDisplay(model);
            }
        }

        public async Task LoadSanadAsync(int sanadId)
        {
            // The record is loaded untracked for display. An edit-mode save reloads a tracked
            // instance by Sanad.Id instead of reusing this one.
            var model = await _sanadService.GetByIdAsync(sanadId, asNoTracking: true);
            Sanad = new SanadDisplay(model);

            // ابتدا جمع خام
            decimal rawSumBedehkar = model.SanadItems.Sum(x => x.MablaghBedehkar);

            decimal bestankar = model.SanadItems.Sum(x => x.MablaghBestankar);

            // Clearing first keeps repeated loads from duplicating rows.
            RadifHa.Clear();

            if (model.SanadItems != null)
            {
                // 👇 مرتب‌سازی دستی بر اساس ترتیب نمایش در دیتابیس
                var sortedItems = model.SanadItems.OrderBy(x => x.DisplayOrder).ToList();

                foreach (var item in sortedItems)
                {
                    RadifHa.Add(new SanadItemDisplay(item));
                }
            }

            // Row numbers are rebuilt from the sorted positions and the totals are recomputed, so
            // the grid and the Sanad sums match the loaded rows.
            UpdateRowNumbers();
            UpdateTotals();
        }

        private async Task OpenAddRadifDialog()
        {
            // A view model is resolved from the container for each dialog. It must be initialized
            // before FormTitle and OnClose are set on it.
            AddEditRadifViewModel = _serviceProvider.GetRequiredService<AddEditRadifViewModel>();
            await AddEditRadifViewModel.Initialize();
            AddEditRadifViewModel.FormTitle = "افزودن ردیف جدید";
            // Runs when the row dialog closes. A null NewRadif means nothing was produced, so the
            // row list is left untouched.
            AddEditRadifViewModel.OnClose = () =>
            {
                IsDialogOpen = false;
                if (AddEditRadifViewModel.NewRadif != null)
                {
                    RadifHa.Add(AddEditRadifViewModel.NewRadif);
                    UpdateRowNumbers();
                    UpdateTotals();
                }
            };
            // 👇 پر کردن ویوی صحیح
            CurrentDialogContent = new AddEditRadifView { DataContext = AddEditRadifViewModel };
            IsDialogOpen = true;
        }

        private async Task OpenEditRadifDialog(SanadItemDisplay item)
        {
            AddEditRadifViewModel = _serviceProvider.GetRequiredService<AddEditRadifViewModel>();
            // The dialog is pre-filled from the clicked row through InitializeFromSanadItem.
            await AddEditRadifViewModel.InitializeFromSanadItem(item);
            AddEditRadifViewModel.FormTitle = "ویرایش ردیف";
            AddEditRadifViewModel.OnClose = () =>
            {
                IsDialogOpen = false;
                if (AddEditRadifViewModel.NewRadif != null)
                {
                    // The row is found by reference. If it is no longer in RadifHa (index -1)
                    // nothing is replaced, but the rows are still renumbered and the totals
                    // recomputed.
                    var index = RadifHa.IndexOf(item);
                    if (index >= 0)
                        RadifHa[index] = AddEditRadifViewModel.NewRadif;
                    UpdateRowNumbers();
                    UpdateTotals();
                }
            };
            // 👇 پر کردن ویوی صحیح
            CurrentDialogContent = new AddEditRadifView { DataContext = AddEditRadifViewModel };
            IsDialogOpen = true;
        }

        private void DeleteRadif(SanadItemDisplay item)
        {
            // A null item is ignored. Removal is by reference, and renumbering keeps RowNumber
            // contiguous: deleting row 2 of 3 makes the old row 3 into row 2.
            if (item != null)
            {
                RadifHa.Remove(item);
                UpdateRowNumbers();
                UpdateTotals();
            }
        }

        private void UpdateRowNumbers()
        {
            for (var i = 0; i < RadifHa.Count; i++)
            {
                // RowNumber is 1-based, matching the DisplayOrder written on save.
                RadifHa[i].RowNumber = i + 1;
            }
        }

        private async Task SaveSanadAsync()
        {
            // The guards run in order: a missing Sanad, then no rows, then an imbalance. Each one
            // shows a message and returns without saving.
            if (Sanad == null)
            {
                CustomMessageBox.Show("سند معتبر نیست.", "خطا", "E");
                return;
            }

            if (RadifHa == null || RadifHa.Count == 0)
            {
                CustomMessageBox.Show("سند باید حداقل یک ردیف داشته باشد.", "هشدار", "W");
                return;
            }

            // Totals are recomputed before the check so it uses the current rows. For example,
            // 1,000 against 900 shows both sums formatted with N0 and stops the save.
            UpdateTotals();
            if (!IsBalanced)
            {
                CustomMessageBox.Show($"سند تراز نیست.\nجمع بدهکار: {TotalBedehkar:N0}\nجمع بستانکار: {TotalBestankar:N0}",
                    "عدم تراز سند", "E");
                return;
            }

            try
            {
                if (!IsEditMode)
                {
                    var newSanad = Sanad.ToModel();
                    var items = new System.Collections.Generic.List<SanadItem>(RadifHa.Count);

                    // DisplayOrder is taken from the row's position in RadifHa, so the grid order
                    // is what gets stored.
                    for (int i = 0; i < RadifHa.Count; i++)
                    {
                        SanadItem itemModel = RadifHa[i].ToModel();
                        itemModel.DisplayOrder = i + 1; // استخراج درست از کالکشن اصلی
                        items.Add(itemModel);
                    }

                    newSanad.SanadItems = items;

                    // 👇 مرحله تکمیل فیلدهای حیاتی قبل از ذخیره
                    newSanad.Mah = DateConverter.ConvertUnixMsToPersianMah(Sanad.TarikhSanadUnix);
                    newSanad.TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(Sanad.TarikhSanadUnix);
                    newSanad.CreatedDate = DateTime.Now;
                    newSanad.CreatedBy = Environment.UserName;

                    await _sanadService.AddAsync(newSanad);
                }
                else
                {
                    // 👇 بارگذاری سند موجود
                    var existingSanad = await _sanadService.GetByIdAsync(Sanad.Id, asNoTracking: false);
                    existingSanad.ShomareSanad = Sanad.ShomareSanad;
                    existingSanad.SharhSanad = Sanad.SharhSanad;
                    existingSanad.NoeSanad = Sanad.NoeSanad;
                    existingSanad.VaziatSanad = Sanad.VaziatSanad;
                    existingSanad.TarikhSanadUnix = Sanad.TarikhSanadUnix;
                    existingSanad.TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(Sanad.TarikhSanadUnix);
                    existingSanad.Mah = DateConverter.ConvertUnixMsToPersianMah(Sanad.TarikhSanadUnix);
                    existingSanad.ModifiedDate = DateTime.Now;
                    existingSanad.ModifiedBy = Environment.UserName;
                    // The stored items are cleared and rebuilt from RadifHa, each with this
                    // record's SanadId and its 1-based position as DisplayOrder.
                    existingSanad.SanadItems.Clear();

                    // ذخیره ردیف‌های جدید از ViewModel
                    for (int i = 0; i < RadifHa.Count; ++i)
                    {
                        var itemModel = RadifHa[i].ToModel();
                        itemModel.SanadId = existingSanad.Id;
                        itemModel.DisplayOrder = i + 1;
                        existingSanad.SanadItems.Add(itemModel);
                    }

                    await _sanadService.UpdateAsync(existingSanad);
                }

                // The success message and the true result happen only after the add or update
                // returned without throwing.
                CustomMessageBox.Show("سند با موفقیت ذخیره شد.", "موفقیت", "S");
                CloseWithResultAction?.Invoke(true);
            }
            catch (Exception ex)
            {
                // 👇 استخراج پیام خطای مستقیم و عمیق از دیتابیس
                var errorMessage = ex.Message;
                if (ex.InnerException != null)
                    errorMessage += "\n\nجزئیات بیشتر:\n" + ex.InnerException.Message;

                CustomMessageBox.Show($"خطا در ذخیره سند:\n {errorMessage} \n Sanad.Id ={Sanad.Id}", "خطا", "E");
            }
        }

        private void Cancel()
        {
            CloseWithResultAction?.Invoke(false);
        }

        private async Task OpenRegisterHesabTreeAsync(Window parent)
        {
            // Both objects come from the static AppBootstrapper.ServiceProvider. The view model is
            // attached and initialized before the window is shown.
            var viewModel = AppBootstrapper.ServiceProvider.GetRequiredService<AddEditHesabTreeViewModel>();
            var window = AppBootstrapper.ServiceProvider.GetRequiredService<AddEditHesabTreeWindow>();
            window.DataContext = viewModel;
            window.Owner = parent;

            await viewModel.InitializeAsync();

            WindowSizeHelper.CenterWindowOnOwner(window);
            // ShowDialog blocks until the window closes, and its result is not used.
            window.ShowDialog();
        }

    }
}
