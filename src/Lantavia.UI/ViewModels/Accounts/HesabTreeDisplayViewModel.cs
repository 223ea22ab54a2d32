/*
 * Backs a WPF screen that shows the account tree of the company and financial year held in the
 * application state, and offers export and copy actions on it. LoadTreeAsync fetches account
 * groups and accounts, makes each group a root node and hangs each account under its parent
 * account or, failing that, its group. The PDF and Excel exports fetch their own data from
 * services, while the template export passes TreeItems as they stand, so InitializeAsync must have
 * run first or an empty tree is saved. The two copy commands reread the source accounts ordered by
 * LevelDepth and insert them one by one into the target, mapping old Ids to new ones to rebuild
 * parent links.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Lantavia.Business.Builder;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Excel;
using Lantavia.UI.Helper.Pdf;
using Lantavia.UI.Views.Helper;

namespace Lantavia.UI.ViewModels.Accounts
{
    /// <summary>
    /// Holds the displayed tree in TreeItems and exposes one command per export or copy action;
    /// every action reads the company and year from the application state when it runs.
    /// </summary>
    public class HesabTreeDisplayViewModel : NotifyDataErrorBase
    {

        private readonly IServiceProvider _serviceProvider;
        private readonly IHesabService _hesabService;
        private readonly IAccountGroupService _accountGroupService;
        private IAccountTreeService _accountTreeService;
        private readonly IApplicationStateService _appState;
        /// <summary>
        /// Root level of the tree: group nodes plus any account that has neither a found parent nor
        /// a found group; filled only by LoadTreeAsync.
        /// </summary>
        public ObservableCollection<TreeNodeBase> TreeItems { get; set; } = new ObservableCollection<TreeNodeBase>();

        /// <summary>
        /// Leaves every service field and command property null, so only the injected constructor
        /// gives a working instance.
        /// </summary>
        public HesabTreeDisplayViewModel()
        {

        }

        public HesabTreeDisplayViewModel(
            IServiceProvider serviceProvider,
            IHesabService hesabService,
            IAccountGroupService accountGroupService,
            IAccountTreeService accountTreeService,
            IApplicationStateService appState)
        {
            _serviceProvider = serviceProvider;
            _hesabService = hesabService;
            _accountGroupService = accountGroupService;
            _accountTreeService = accountTreeService;
            _appState = appState;

            // Both export methods catch their own exceptions and show them in a dialog, so nothing
            // escapes the lambdas passed to RelayCommand.
            ExportPdfCommand = new RelayCommand(async () => await ExportTreePdfAsync());
            ExportExcelCommand = new RelayCommand(async () => await ExportTreeExcelAsync());
            ExportCurrentTreeAsTemplateCommand = new RelayCommand(ExportCurrentTreeAsTemplate);
            SaveTreeForAnotherFiscalYearCommand = new AsyncRelayCommand(SaveTreeForAnotherFinancialYear);
            SaveTreeForAnotherCompanyCommand = new AsyncRelayCommand(SaveTreeForAnotherCompanyAsync);
        }

        public ICommand ExportPdfCommand { get; }
        public ICommand ExportExcelCommand { get; }
        public ICommand ExportCurrentTreeAsTemplateCommand { get; }
        public ICommand SaveTreeForAnotherFiscalYearCommand { get; }
        public ICommand SaveTreeForAnotherCompanyCommand { get; }

        /// <summary>
        /// Entry point for the view; the tree is empty until this has completed.
        /// </summary>
        public async Task InitializeAsync()
        {
            await LoadTreeAsync();
        }

        private async Task LoadTreeAsync()
        {
            // Clearing first makes a repeated load replace the roots instead of adding a second
            // copy of them.
            TreeItems.Clear();
            var groups = await _accountGroupService.GetAllWithAddSystemGroupsAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId);
            var hesabs = await _hesabService.GetTreeStructureAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId);

            // Group nodes by group Id, used below to attach accounts that have no parent account.
            var groupLookup = new Dictionary<int, AccountGroupNode>();

            // ساخت گروه‌ها
            foreach (var g in groups.OrderBy(g => g.Order))
            {
                // Groups are visited in ascending Order, so root nodes appear in that order.
                var gNode = new AccountGroupNode
                {
                    Id = g.Id,
                    Title = g.Name,
                    IsSystemGroup = g.IsSystemGroup,
                    SystemType = g.SystemType,
                    Order = g.Order,
                    DefaultMahiyat = g.DefaultMahiyat,


                };
                // The indexer overwrites, so with a duplicate group Id the lookup keeps the last
                // node while both nodes are added to the root.
                groupLookup[g.Id] = gNode;
                TreeItems.Add(gNode); // گروه‌ها در ریشه‌اند

            }

            // ساخت حساب‌ها
            var hesabLookup = hesabs
                .ToDictionary(h => h.Id, h => new HesabNode
                {
                    Id = h.Id,
                    Code = h.Code,
                    Title = h.Title,
                    Level = h.Level,
                    CanPost = h.CanPost,
                    IsActive = h.IsActive,
                    AccountGroupId = h.AccountGroupId,
                    Mahiyat = h.Mahiyat
                });

            // اضافه کردن به درخت
            foreach (var hesab in hesabs)
            {
                // Every node was built in the dictionary above before this pass, so a child finds
                // its parent whatever order the accounts arrive in; a duplicate account Id makes
                // ToDictionary throw, and LoadTreeAsync has no catch of its own.
                var node = hesabLookup[hesab.Id];

                // A ParentId that points to an account not in this result set falls through to the
                // group branch, just like an account with no parent.
                if (hesab.ParentId.HasValue && hesabLookup.TryGetValue(hesab.ParentId.Value, out var parent))
                {
                    // Children keep the order of the service result; nothing here sorts them.
                    parent.Children.Add(node);
                }
                else
                {
                    // قرار گرفتن زیر گروه مربوطه
                    if (hesab.AccountGroupId.HasValue && groupLookup.TryGetValue(hesab.AccountGroupId.Value, out var gNode))
                    {
                        // For example, an account with no ParentId and AccountGroupId 3 is placed
                        // under the node of group 3.
                        gNode.Children.Add(node);
                    }
                    else
                    {
                        // اگر گروه نداشت، مستقیم در ریشه (نباید اتفاق بیفته ولی safe)
                        TreeItems.Add(node);
                    }
                }
            }
        }

        private async Task ExportTreePdfAsync()
        {
            try
            {
                // Reads the groups again rather than using TreeItems, so the PDF reflects the
                // stored data and not the tree on screen.
                var groups = await _accountGroupService.GetAllWithAddSystemGroupsAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId, true);
                await PdfService.CreateAccountTreePdfAsync(groups.ToList(), true);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog("خطا در تولید PDF درخت حساب:\n" + ex.Message, "خطا", "E");
            }
        }

        private async Task ExportTreeExcelAsync()
        {
            // When date validation fails, the message names the blocked action and no file is
            // produced.
            if (!DateValidationManager.EnsureValidDate())
            {
                DateValidationManager.ShowMessage("خروجی Excel");
                return;
            }
            try
            {
                // The Excel export works from a flat list built by AccountTreeFlatBuilder, not
                // from TreeItems.
                var flatList = await AccountTreeFlatBuilder.BuildAsync(_accountGroupService, _appState);

                // A null or empty list stops here with a warning instead of producing an empty
                // workbook.
                if (flatList == null || !flatList.Any())
                {
                    MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.", "هشدار", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                await ExcelService.CreateAccountTreeFlatExcelAsync(flatList);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this shows the whole exception text, stack trace
                // included, not just its message.
                CustomMessageBox.ShowDialog($"خطا در تولید Excel درخت حسابها\n{ex}", "خطا", "E");
            }
        }

        /// <summary>
        /// Runs as async void, so the try/catch below is the only thing that handles its errors.
        /// </summary>
        public async void ExportCurrentTreeAsTemplate()
        {
            try
            {
                // The suggested file name carries the current date in yyyy-MM-dd form.
                var sfd = new SaveFileDialog
                {
                    Title = "ذخیره قالب درخت حساب‌ها",
                    Filter = "JSON Files (*.json)|*.json",
                    FileName = $"HesabTreeTemplate-{DateTime.Now:yyyy-MM-dd}.json"
                };

                // A cancelled dialog returns silently with no message.
                if (sfd.ShowDialog() != true) return;

                // The chosen full path is split because SaveTemplateAsync takes the folder and the
                // file name separately.
                var folderPath = Path.GetDirectoryName(sfd.FileName);
                var fileName = Path.GetFileName(sfd.FileName);

                // Saves TreeItems as of the last load, so changes stored since then are not
                // included until the tree is reloaded.
                await _accountTreeService.SaveTemplateAsync(folderPath, fileName, TreeItems);

                MessageBox.Show("✅ قالب درخت حساب‌ها با موفقیت ذخیره شد.", "موفقیت", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog("❌ خطا در ذخیره قالب درخت حساب‌ها: " + ex.Message, "خطا", "E");
            }
        }

        /// <summary>
        /// Copies the current company's account tree from the current financial year into another
        /// year chosen by the user, in the same company.
        /// </summary>
        private async Task SaveTreeForAnotherFinancialYear()
        {
            try
            {
                FinancialYearDisplay SelectedTargetFinancialYear = null;

                var financialYearwindow =
                    _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();

                // SetLocation hands back a Window that is cast back with as; the code after it
                // assumes the cast succeeds.
                financialYearwindow =
                    WindowSizeHelper.SetLocation(
                        financialYearwindow, System.Windows.Application.Current.MainWindow)
                    as CurrentFinancialYearChoiceWindow;

                // تنظیم عنوان و توضیحات مرتبط
                financialYearwindow.TitleText = "انتخاب سال مالی مقصد";
                financialYearwindow.SubTitleText = "سال مالی‌ای را انتخاب کنید که درخت حساب در آن ایجاد و ذخیره می‌شود.";

                // Filled before ShowDialog so the list is ready when the modal window opens;
                // called without a company Id, unlike the cross-company copy.
                await financialYearwindow.InitializeAsync();

                bool? result = financialYearwindow.ShowDialog();

                // Cancelling or closing the dialog leaves the selection null, which leads to the
                // prompt below.
                if (result == true)
                {
                    SelectedTargetFinancialYear = financialYearwindow.SelectedFinancialYear;
                }

                if (SelectedTargetFinancialYear == null)
                {
                    CMessageBox.Show(
                        "لطفاً سال مالی مقصد را انتخاب کنید.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                int companyId = _appState.CurrentCompanyId;
                int sourceYearId = _appState.CurrentFinancialYearId;
                int targetYearId = SelectedTargetFinancialYear.Id;

                // Copying into the source year itself is refused.
                if (sourceYearId == targetYearId)
                {
                    CMessageBox.Show(
                        "امکان کپی در همان سال مالی وجود ندارد.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                // Sorting by LevelDepth puts parents before their children, so a parent's new Id
                // is already in idMap when the child is built; otherwise the child would be saved
                // with a null ParentId.
                var sourceAccounts = (await _hesabService
                        .GetTreeStructureAsync(companyId, sourceYearId))
                                            .OrderBy(h => h.LevelDepth).ToList();

                // With no source accounts the user is told and nothing is written.
                if (!sourceAccounts.Any())
                {
                    CMessageBox.Show(
                        "درختِ حسابی برای سال مالی فعلی یافت نشد.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                // نگاشت شناسهٔ قدیمی → جدید تا ParentId را ترمیم کنیم
                var idMap = new Dictionary<int, int>();

                foreach (var old in sourceAccounts)
                {
                    // Parent example: old account 10 has ParentId 4, and account 4 was inserted
                    // earlier with new Id 57, so idMap[4] is 57 and the copy gets ParentId 57; a
                    // parent missing from the map gives null.
                    var newHesab = new Hesab
                    {
                        CompanyId = companyId,
                        FinancialYearId = targetYearId,
                        Code = old.Code,
                        Title = old.Title,
                        Level = old.Level,
                        AccountGroupId = old.AccountGroupId,
                        CanPost = old.CanPost,
                        Mahiyat = old.Mahiyat,
                        ParentId = old.ParentId.HasValue && idMap.ContainsKey(old.ParentId.Value)
                                    ? idMap[old.ParentId.Value]
                                    : (int?)null
                    };

                    // The current Windows user name is passed along with the new account; the next
                    // line reads newHesab.Id right after this call to map the old Id.
                    await _hesabService.AddAsync(newHesab, System.Environment.UserName);
                    // Records old Id to new Id so later, deeper accounts can find their parent's
                    // new Id.
                    idMap[old.Id] = newHesab.Id;   // به‌روزرسانی نگاشت
                }

                // The success message names the target year by its Title.
                CMessageBox.Show(
                    $"درخت حساب‌ها با موفقیت برای سال مالی '{SelectedTargetFinancialYear.Title}' کپی شد.",
                    "", CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog("خطا در ذخیره درخت: " + ex.Message, "خطا", "E");
            }
        }

        /// <summary>
        /// Copies the current tree into a company and financial year chosen in two successive
        /// dialogs.
        /// </summary>
        private async Task SaveTreeForAnotherCompanyAsync()
        {
            try
            {
                MyCompanyDisplay selectedTargetCompany = null;

                var companyWindow =
                    _serviceProvider.GetRequiredService<CurrentCompanyChoiceWindow>();

                // Same cast-back pattern as the year copy; the code after it assumes a non-null
                // window.
                companyWindow = WindowSizeHelper.SetLocation(companyWindow,Application.Current.MainWindow) as CurrentCompanyChoiceWindow;


                companyWindow.TitleText = "انتخاب شرکت مقصد";
                companyWindow.SubTitleText = "شرکتی را انتخاب کنید که درخت حساب جاری در آن کپی خواهد شد.";

                await companyWindow.InitializeAsync();

                bool? result = companyWindow.ShowDialog();

                if (result == true)
                {
                    selectedTargetCompany = companyWindow.SelectedCompany;
                }

                // Without a chosen company the year dialog is never shown.
                if (selectedTargetCompany == null)
                {
                    CMessageBox.Show(
                        "لطفاً شرکت مقصد را انتخاب کنید.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                FinancialYearDisplay selectedTargetFinancialYear = null;

                var financialYearWindow =
                    _serviceProvider.GetRequiredService<CurrentFinancialYearChoiceWindow>();

                // The year window is centred here rather than placed with SetLocation as in the
                // single-year copy.
                WindowSizeHelper.CenterOnOwnerOrWorkArea(financialYearWindow);

                financialYearWindow.TitleText = "انتخاب سال مالی مقصد";
                financialYearWindow.SubTitleText = "سال مالی‌ای را انتخاب کنید که درخت حساب در آن ایجاد و ذخیره می‌شود.";

                // Passing the target company's Id makes the year dialog list that company's years
                // rather than the current one's.
                await financialYearWindow.InitializeAsync(selectedTargetCompany.Id);

                if (financialYearWindow.ShowDialog() == true)
                {
                    selectedTargetFinancialYear = financialYearWindow.SelectedFinancialYear;
                }

                if (selectedTargetFinancialYear == null)
                {
                    CMessageBox.Show(
                        "لطفاً سال مالی مقصد را انتخاب کنید.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                int sourceCompanyId = _appState.CurrentCompanyId;
                int sourceYearId = _appState.CurrentFinancialYearId;
                int targetCompanyId = selectedTargetCompany.Id;
                int targetYearId = selectedTargetFinancialYear.Id;

                // Only a copy to the same company and the same year is refused; same company with
                // another year, or another company with the same year Id, goes ahead.
                if (sourceCompanyId == targetCompanyId && sourceYearId == targetYearId)
                {
                    CMessageBox.Show(
                        "امکان کپی در همان شرکت و سال مالی وجود ندارد.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                // Same parent-before-child ordering as in the year copy, read from the source
                // company and year.
                var sourceAccounts = (await _hesabService
                        .GetTreeStructureAsync(sourceCompanyId, sourceYearId))
                                            .OrderBy(h => h.LevelDepth).ToList();

                // An empty source tree stops the copy before any insert.
                if (!sourceAccounts.Any())
                {
                    CMessageBox.Show(
                        "درختِ حسابی برای شرکت و سال مالی فعلی یافت نشد.",
                        "", CMessageBoxButton.OK, "I");
                    return;
                }

                // نگاشت شناسهٔ قدیمی → جدید تا ParentId را ترمیم کنیم
                var idMap = new Dictionary<int, int>();

                foreach (var old in sourceAccounts)
                {
                    // Built like the year copy, except CompanyId is the target company; ParentId
                    // is resolved through idMap in the same way.
                    var newHesab = new Hesab
                    {
                        CompanyId = targetCompanyId,
                        FinancialYearId = targetYearId,
                        Code = old.Code,
                        Title = old.Title,
                        Level = old.Level,
                        AccountGroupId = old.AccountGroupId,
                        CanPost = old.CanPost,
                        Mahiyat = old.Mahiyat,
                        ParentId = old.ParentId.HasValue && idMap.ContainsKey(old.ParentId.Value)
                                    ? idMap[old.ParentId.Value]
                                    : (int?)null
                    };

                    // The next line reads newHesab.Id right after this call, exactly as in the
                    // year copy.
                    await _hesabService.AddAsync(newHesab, System.Environment.UserName);
                    // Keeps the old-to-new Id map current for the deeper accounts still to come.
                    idMap[old.Id] = newHesab.Id;   // به‌روزرسانی نگاشت
                }

                // The message names both the target company and the target year.
                CMessageBox.Show(
                    $"درخت حساب‌ها با موفقیت برای شرکت '{selectedTargetCompany.Name}' و سال مالی '{selectedTargetFinancialYear.Title}' کپی شد.",
                    "", CMessageBoxButton.OK, "I");
            }
            catch (Exception ex)
            {
                // Any exception ends the copy with this dialog; accounts already passed to
                // AddAsync before the failure are not revisited here.
                CustomMessageBox.ShowDialog("خطا در ذخیره درخت برای شرکت دیگر: " + ex.Message, "خطا", "E");
            }
        }
    }
}
