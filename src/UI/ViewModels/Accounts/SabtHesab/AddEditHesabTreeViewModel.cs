/*
 * Builds and maintains a tree of account groups and accounts for the current company and financial
 * year, and opens modal forms to add, edit or delete them. InitializeAsync clears the tree, loads
 * groups as root nodes, then loads accounts and hangs each one under its parent account, else
 * under its group node, else at root. Every node gets callbacks through AttachNodeEvents, so its
 * add-child, edit and delete requests come back to this view model. The view model calls the
 * services and then patches RootNodes and _nodeLookup in place instead of reloading. A dialog is
 * shown by setting CurrentDialogContent to a view and IsDialogOpen to true, and each form's
 * CloseAction saves on a true result and then clears those two properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Business.Checkers;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Views.Accounts.SabtHesab;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.General;
using Lantavia.Core.Models.UI;

namespace Lantavia.UI.ViewModels.Accounts.SabtHesab
{
    public class AddEditHesabTreeViewModel : NotifyDataErrorBase
    {
        private readonly IHesabService _hesabService;
        private readonly IApplicationStateService _appState;
        private readonly ApplicationStateChecker _appStateChecker;
        private readonly IAccountGroupService _accountGroupService;
        private readonly IServiceProvider _serviceProvider;
        private readonly IHesabValidator _validator;

        /// <summary>
        /// Both ids are read from the application state on every access, so loads and saves use
        /// whichever company and year is current at the moment of the call.
        /// </summary>
        public int CompanyId => _appState.CurrentCompanyId;
        public int FinancialYearId => _appState.CurrentFinancialYearId;

        /// <summary>
        /// Holds group nodes and any account that found neither a parent account nor a matching
        /// group node; deeper accounts live only in their parents' Children.
        /// </summary>
        public ObservableCollection<HesabTreeItem> RootNodes { get; set; } = new ObservableCollection<HesabTreeItem>();

        private object _currentDialogContent;
        private AddEditHesabViewModel _addEditHesabViewModel;
        private AddEditGroupViewModel _addEditGroupViewModel;
        private bool _isDialogOpen;

        /// <summary>
        /// Maps an account Id to its node. Only account nodes are registered, never group nodes, so
        /// a ParentId lookup can only resolve to an account.
        /// </summary>
        private readonly Dictionary<int, HesabTreeItem> _nodeLookup = new Dictionary<int, HesabTreeItem>();
        /// <summary>
        /// Leaves every service field and both command properties null, so loading or any command
        /// on an instance built this way would dereference a null service.
        /// </summary>
        public AddEditHesabTreeViewModel()
        {
        }
        public AddEditHesabTreeViewModel(
                     IHesabService hesabService,
                     IAccountGroupService accountGroupService,
                        ApplicationStateChecker appStateChecker,
        IApplicationStateService appState,
                      IServiceProvider serviceProvider,
                      IHesabValidator validator)
        {

            _hesabService = hesabService;
            _accountGroupService = accountGroupService;
            _appState = appState;
            _appStateChecker = appStateChecker;
            _serviceProvider = serviceProvider;
            _validator = validator;

            // Adding a group is wired as a synchronous RelayCommand, while the account check is
            // wrapped in AsyncRelayCommand because it awaits the service.
            AddCustomGroupCommand = new RelayCommand(AddCustomGroup);
            CheckHesabsCommand = new AsyncRelayCommand(CheckAccountsAsync);
        }


        #region Commands
        public ICommand AddCustomGroupCommand { get; }
        public ICommand CheckHesabsCommand { get; }

        #endregion



        #region Properties

        public object CurrentDialogContent
        {
            get => _currentDialogContent;
            set => SetProperty(ref _currentDialogContent, value);
        }

        public AddEditHesabViewModel AddEditHesabviewModel
        {
            get => _addEditHesabViewModel;
            set => SetProperty(ref _addEditHesabViewModel, value);
        }
        public AddEditGroupViewModel AddEditGroupviewModel
        {
            get => _addEditGroupViewModel;
            set => SetProperty(ref _addEditGroupViewModel, value);
        }

        public bool IsDialogOpen
        {
            get => _isDialogOpen;
            set => SetProperty(ref _isDialogOpen, value);
        }


        #endregion 



        #region Loading
        /// <summary>
        /// Both collections are cleared first so that calling this again rebuilds the tree instead
        /// of adding duplicate nodes; the tree is empty until the await finishes.
        /// </summary>
        public async Task InitializeAsync()
        {
            RootNodes.Clear();
            _nodeLookup.Clear();
            await LoadTreeAsync();
        }
        private async Task LoadTreeAsync()
        {
            // 1. Load groups
            var groups = await _accountGroupService.GetAllWithAddSystemGroupsAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId, false, false);
            // System groups sort first, then by Order, so a system group with Order 5 still comes
            // before a custom group with Order 1.
            foreach (var g in groups.OrderBy(g => g.IsSystemGroup ? 0 : 1).ThenBy(g => g.Order))
            {
                var gNode = new HesabTreeItem
                {
                    Title = g.Name,
                    IsRootGroup = g.IsSystemGroup,
                    AccountGroup = g,
                    MahiyatHesab = g.DefaultMahiyat,
                    Children = new ObservableCollection<HesabTreeItem>()
                };
                // Group nodes are wired for events like account nodes but are not added to
                // _nodeLookup.
                AttachNodeEvents(gNode);
                RootNodes.Add(gNode);
            }

            // 2. Load accounts
            var hesabs = await _hesabService.GetTreeStructureAsync(CompanyId, FinancialYearId);
            // The first pass creates and registers every node before any linking, so a child that
            // comes before its parent in the list can still find it; a repeated Id replaces the
            // earlier node.
            foreach (var hesab in hesabs)
            {
                var node = CreateNodeFromModel(hesab);
                _nodeLookup[hesab.Id] = node;
            }


            // The second pass walks accounts in Code order, so each parent's Children end up in
            // ascending code order.
            foreach (var hesab in hesabs.OrderBy(h => h.Code))
            {
                var node = _nodeLookup[hesab.Id];

                // A ParentId that is not among the loaded accounts falls through to the group
                // branch, exactly as if the account had no parent.
                if (hesab.ParentId.HasValue && _nodeLookup.TryGetValue(hesab.ParentId.Value, out var parent))
                {
                    node.Parent = parent;
                    parent.Children.Add(node);
                }
                else if (hesab.AccountGroupId.HasValue)
                {
                    // Matches the first root node whose group Id equals the account's group; an
                    // account whose group is not among the loaded groups is added at root.
                    var groupNode = RootNodes.FirstOrDefault(r => r.AccountGroup?.Id == hesab.AccountGroupId);
                    if (groupNode != null)
                    {
                        node.Parent = groupNode;
                        groupNode.Children.Add(node);
                    }
                    else
                    {
                        RootNodes.Add(node);
                    }
                }
                else
                {
                    RootNodes.Add(node);
                }
            }

        }
        #endregion


        #region Events for child nodes
        /// <summary>
        /// Nothing opens unless the company and financial-year check returns null; any warning text
        /// is shown and the request ends.
        /// </summary>
        private void OnAddChildRequested(HesabTreeItem parentNode)
        {
            if (parentNode == null) return;




            // validation
            string warning = _appStateChecker.CheckCompanyFinancialYear();

            if (warning != null)
            {
                CMessageBox.Show(warning, "هشدار", CMessageBoxButton.OK, "W");
                return;
            }

            try
            {
                // سرویس و مدل
                AddEditHesabviewModel = _serviceProvider.GetRequiredService<AddEditHesabViewModel>();
                AddEditHesabviewModel.InitializeFromTree(parentNode, existing: null);
                // تنظیمات حالت ایجاد
                AddEditHesabviewModel.FormTitle = "افزودن حساب جدید";

                // A group node, or any node without an account record, yields a top-level Kol
                // account with no ParentId in that group. Otherwise the new account is a child of
                // the node, and its level comes from HesabHelper.GetChildLevel.
                if (parentNode.IsRootGroup || parentNode.HesabRef == null)
                {
                    AddEditHesabviewModel.ParentId = null;
                    AddEditHesabviewModel.AccountGroupId = parentNode.AccountGroup?.Id;
                    AddEditHesabviewModel.AccountGroup = parentNode.AccountGroup;
                    AddEditHesabviewModel.Level = HesabLevel.Kol;

                }
                else
                {
                    if (parentNode.HesabRef == null)
                        throw new InvalidOperationException("اطلاعات حساب والد در دسترس نیست.");

                    AddEditHesabviewModel.ParentId = parentNode.Id;
                    AddEditHesabviewModel.AccountGroupId = parentNode.HesabRef.AccountGroupId;
                    // The group comes from the node when it has one, and otherwise from the
                    // parent's stored account record.
                    AddEditHesabviewModel.AccountGroup = parentNode.AccountGroup ?? parentNode.HesabRef.AccountGroup;
                    AddEditHesabviewModel.Level = HesabHelper.GetChildLevel(parentNode.Level);

                }

                // تعریف CloseAction برای فرم مودال داخلی
                AddEditHesabviewModel.CloseAction = async (Nullable<bool> result) =>
                {
                    if (result == true)
                    {
                        try
                        {
                            var toCreate = AddEditHesabviewModel.ToModel();
                            int newId = await _hesabService.AddAsync(toCreate, "Admin");
                            var created = await _hesabService.GetByIdAsync(newId);

                            // A null re-read returns at once, leaving IsDialogOpen and
                            // CurrentDialogContent as they were.
                            if (created == null) return;

                            var newNode = CreateNodeFromModel(created);
                            _nodeLookup[created.Id] = newNode;
                            newNode.Parent = parentNode;
                            parentNode.Children.Add(newNode);
                        }
                        catch (Exception ex)
                        {

                            // The inner exception's message is appended so that errors raised
                            // deeper in the save are shown to the user too.
                            var msg = ex.Message;
                            if (ex.InnerException != null)
                                msg += "\n\nجزئیات بیشتر:\n" + ex.InnerException.Message;

                            CMessageBox.Show(msg, "خطا در ذخیره حساب", CMessageBoxButton.OK, "E");
                        }
                    }
                    IsDialogOpen = false;
                    CurrentDialogContent = null;
                };

                // The view gets the same form view model as DataContext, so the form and the
                // CloseAction work on one instance.
                CurrentDialogContent = new AddEditHesabView
                {
                    DataContext = AddEditHesabviewModel
                };
                IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                CMessageBox.Show(ex.Message, "خطا در باز کردن فرم ایجاد حساب", CMessageBoxButton.OK, "E");
            }
        }

        /// <summary>
        /// Only account nodes (HesabRef set) are edited; a request from a group node returns
        /// without any message. The account is re-read first, so the form starts from stored data
        /// rather than from the node.
        /// </summary>
        private async Task OnEditRequestedAsync(HesabTreeItem node)
        {
            if (node == null) return;
            // 🔹 برای حسابها
            if (node.HesabRef != null)
            {
                try
                {
                    var hesab = await _hesabService.GetByIdAsync(node.Id);
                    if (hesab == null)
                    {
                        CMessageBox.Show("حساب در دیتابیس یافت نشد.", "خطا", CMessageBoxButton.OK, "E");
                        return;
                    }

                    AddEditHesabviewModel = _serviceProvider.GetRequiredService<AddEditHesabViewModel>();

                    // پر کردن فرم از روی درخت (برای parent و warnings)
                    AddEditHesabviewModel.InitializeFromTree(node.Parent, hesab);

                    AddEditHesabviewModel.FormTitle = "ویرایش حساب";
                    AddEditHesabviewModel.CloseAction = async (Nullable<bool> result) =>
                    {
                        if (result == true)
                        {
                            try
                            {
                                // گرفتن مدل از فرم (شامل Parent جدید و گروه جدید اگر تغییر کرده)
                                var updatedModel = AddEditHesabviewModel.ToModel();
                                // The Id is forced to the edited node's Id so that the update
                                // targets the same record whatever the form returns.
                                updatedModel.Id = node.Id;

                                await _hesabService.UpdateAsync(updatedModel, "Admin");

                                // رفرش از دیتابیس برای مطمئن شدن از مقادیر ذخیره‌شده
                                var refreshed = await _hesabService.GetByIdAsync(node.Id);



                                if (refreshed == null) return;

                                // تشخیص تغییر پدر یا گروه (بر حسب نمونه Parent و AccountGroupId ای که قبل از ویرایش داشتیم)
                                bool parentChanged = node.Parent?.Id != refreshed.ParentId;
                                bool groupChanged = node.AccountGroupId != refreshed.AccountGroupId;

                                // بروزرسانی داده‌های خود نود (برای نمایش tooltip و سایر خواص)
                                node.Title = refreshed.Title;
                                node.Code = refreshed.Code;
                                node.Level = refreshed.Level;
                                node.CanPost = refreshed.CanPost;
                                node.IsActive = refreshed.IsActive;
                                node.AccountGroupId = refreshed.AccountGroupId;
                                node.AccountGroup = refreshed.AccountGroup;
                                node.HesabRef = refreshed;

                                // The node is moved only when its parent or group changed. For
                                // example, moving an account from under account 10 to account 12
                                // removes it from 10's Children and appends it to the end of 12's
                                // Children rather than in code order.
                                if (parentChanged || groupChanged)
                                {


                                    // حذف از والد فعلی
                                    if (node.Parent != null)
                                        node.Parent.Children.Remove(node);
                                    else
                                        RootNodes.Remove(node);

                                    // پیدا کردن والد جدید برای نمایش
                                    HesabTreeItem newParent = null;
                                    // The new place is looked up in the same order as loading
                                    // uses: parent account first, then group node, then root.
                                    if (refreshed.ParentId.HasValue)
                                    {
                                        // If the new parent is not in the lookup, newParent stays
                                        // null and the node is added at root.
                                        _nodeLookup.TryGetValue(refreshed.ParentId.Value, out newParent);
                                    }
                                    else if (refreshed.AccountGroupId.HasValue)
                                    {
                                        newParent = FindGroupNodeByGroupId(refreshed.AccountGroupId);
                                    }

                                    // اتصال به والد جدید و نمایش
                                    node.Parent = newParent;

                                    if (newParent != null)
                                        newParent.Children.Add(node);
                                    else
                                        RootNodes.Add(node);
                                }
                            }
                            catch (Exception ex)
                            {
                                CMessageBox.Show(ex.Message, "خطا در ذخیره حساب", CMessageBoxButton.OK, "E");
                            }
                        }




                        IsDialogOpen = false;
                        CurrentDialogContent = null;
                    };

                    CurrentDialogContent = new AddEditHesabView
                    {
                        DataContext = AddEditHesabviewModel
                    };
                    IsDialogOpen = true;
                }
                catch (Exception ex)
                {
                    CMessageBox.Show(ex.Message, "خطا در باز کردن فرم ویرایش حساب", CMessageBoxButton.OK, "E");
                }
            }
        }

        /// <summary>
        /// An account node is deleted only after a Yes answer and after the validator's check. If
        /// the check or the delete throws, the message is shown and the tree is left untouched.
        /// </summary>
        private async Task OnDeleteRequestedAsync(HesabTreeItem node)
        {
            if (node == null) return;

            // 🔹 حذف حساب
            if (node.HesabRef != null)
            {

                var confirm = CMessageBox.Show(
                    $"آیا از حذف حساب '{node.Title}' مطمئن هستید؟",
                    "تأیید حذف حساب", CMessageBoxButton.YesNo, "W");
                if (confirm != CMessageBoxResult.Yes)
                    return;

                try
                {
                    await _validator.ValidateBeforeDeleteAsync(node.HesabRef.Id);
                    await _hesabService.DeleteAsync(node.HesabRef.Id, "Admin");

                    // An account's Parent is null only when it was placed at root, so it is
                    // removed from RootNodes in that case.
                    if (node.Parent != null)
                        node.Parent.Children.Remove(node);
                    else
                        RootNodes.Remove(node);

                    // حذف از dictionary
                    _nodeLookup.Remove(node.Id);

                    CMessageBox.Show($"حساب '{node.Title}' با موفقیت حذف شد.",
                        "موفق", CMessageBoxButton.OK, "S");
                }
                catch (Exception ex)
                {
                    CMessageBox.Show(ex.Message,
                        "خطا در حذف حساب", CMessageBoxButton.OK, "E");
                }
                return;
            }

            // 🔹 حذف گروه سفارشی
            if (node.AccountGroup != null)
            {
                // System groups are refused before any confirmation. Custom groups are confirmed
                // with the standard WPF MessageBox rather than CMessageBox.
                if (node.AccountGroup.IsSystemGroup)
                {
                    CMessageBox.Show("گروه‌های سیستمی قابل حذف نیستند.",
                        "غیرمجاز", CMessageBoxButton.OK, "W");
                    return;
                }

                var confirm = MessageBox.Show(
                    $"آیا از حذف گروه '{node.Title}' مطمئن هستید؟",
                    "تأیید حذف گروه",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (confirm != MessageBoxResult.Yes)
                    return;



                try
                {
                    await _accountGroupService.DeleteAsync(node.AccountGroup.Id);

                    if (node.Parent != null)
                        node.Parent.Children.Remove(node);
                    else
                        RootNodes.Remove(node);

                    // حذف از dictionary
                    _nodeLookup.Remove(node.Id);

                    CMessageBox.Show($"گروه '{node.Title}' با موفقیت حذف شد.",
                        "موفق", CMessageBoxButton.OK, "S");
                }
                catch (Exception ex)
                {
                    CMessageBox.Show(ex.Message,
                        "خطا در حذف گروه", CMessageBoxButton.OK, "E");
                }
                return;
            }

            // Reached only by a node that has neither an account record nor a group.
            CMessageBox.Show("مورد انتخاب‌شده برای حذف معتبر نیست.",
                "خطا", CMessageBoxButton.OK, "E");
        }


        /// <summary>
        /// The new group node is built from the form's model object, not re-read from the service.
        /// It goes at the end of RootNodes as a non-system group and is not added to _nodeLookup.
        /// </summary>
        private void AddCustomGroup()
        {
            try
            {

                AddEditGroupviewModel = _serviceProvider.GetRequiredService<AddEditGroupViewModel>();

                AddEditGroupviewModel.FormTitle = "افزودن گروه جدید";
                AddEditGroupviewModel.CloseAction = async (Nullable<bool> result) =>
                {
                    if (result == true)
                    {
                        try
                        {
                            var newGroup = AddEditGroupviewModel.ToModel();
                            await _accountGroupService.CreateAsync(newGroup, "Admin");
                            var gNode = new HesabTreeItem
                            {
                                Title = newGroup.Name,
                                IsRootGroup = false,
                                AccountGroup = newGroup,
                                Children = new ObservableCollection<HesabTreeItem>()
                            };
                            AttachNodeEvents(gNode);
                            RootNodes.Add(gNode);

                            CMessageBox.Show($"گروه '{newGroup.Name}' ایجاد شد.",
                                "موفق", CMessageBoxButton.OK, "S");
                        }
                        catch (Exception ex)
                        {
                            CMessageBox.Show(ex.Message, "خطا", CMessageBoxButton.OK, "E");
                        }
                    }
                    IsDialogOpen = false;
                    CurrentDialogContent = null;
                };
                CurrentDialogContent = new AddEditGroupView { DataContext = AddEditGroupviewModel };
                IsDialogOpen = true;
            }
            catch (Exception ex)
            {
                CMessageBox.Show(ex.Message, "خطا", CMessageBoxButton.OK, "E");
            }
        }


        /// <summary>
        /// Repairs are done by the hesab service, which receives a callback that turns each
        /// question into a Yes/No box and returns true only for Yes. The summary report is shown
        /// whatever was changed, but only if the service call completes without throwing. The tree
        /// is not reloaded here.
        /// </summary>
        public async Task CheckAccountsAsync()
        {
            await _hesabService.FixAccountsAsync(
                CompanyId,
                FinancialYearId,
                askUserAsync: async (msg) =>
                {
                    var result = CMessageBox.Show(
                        msg,
                        "تأیید",
                        CMessageBoxButton.YesNo,
                        "I"
                    );

                    return result == CMessageBoxResult.Yes;
                }
            );

            CMessageBox.Show(
                "بررسی و اصلاح درخت حساب‌ها با موفقیت انجام شد.\n\n" +
                "موارد زیر بررسی و در صورت نیاز اصلاح گردید:\n" +
                "• تعیین ماهیت حساب‌ها بر اساس گروه حساب یا حساب والد\n" +
                "• کنترل قابلیت ثبت سند برای حساب‌های کل، معین و تفصیلی\n" +
                "• فعال‌سازی ثبت سند برای حساب‌های معینِ فاقد تفصیلی (با تأیید شما)\n" +
                "• اصلاح حساب‌هایی که ماهیت نامشخص داشتند\n" +
                "• هماهنگ‌سازی ماهیت حساب‌ها با گروه حساب مربوطه",
                "گزارش عملیات",
                CMessageBoxButton.OK,
                "I"
            );
        }



        #endregion


        #region Helper
        /// <summary>
        /// Each call adds a further set of handlers, so wiring the same node twice would run each
        /// request twice.
        /// </summary>
        private void AttachNodeEvents(HesabTreeItem node)
        {
            node.OnRequestAddChild += (parent) => OnAddChildRequested(parent);
            node.OnRequestEdit += async (n) => await OnEditRequestedAsync(n);
            node.OnRequestDelete += async (n) => await OnDeleteRequestedAsync(n);
        }
        /// <summary>
        /// Every account node gets a new empty Children collection, which LoadTreeAsync or the add
        /// handler then fills.
        /// </summary>
        private HesabTreeItem CreateNodeFromModel(Lantavia.Core.Models.DataBase.Hesab model)
        {
            var node = new HesabTreeItem(model)
            {
                Children = new ObservableCollection<HesabTreeItem>()
            };
            AttachNodeEvents(node);
            return node;
        }
        /// <summary>
        /// Returns null for a null id, and searches only root-level nodes, which is where group
        /// nodes are kept.
        /// </summary>
        private HesabTreeItem FindGroupNodeByGroupId(int? groupId)
        {
            if (!groupId.HasValue) return null;

            return RootNodes.FirstOrDefault(r => r.AccountGroup?.Id == groupId.Value);
        }



        #endregion
    }
}
