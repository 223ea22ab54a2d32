/*
 * Loads an account tree from a saved template file into TreeItems for display. After the user
 * confirms, it replaces the whole tree of the current company and financial year with that
 * template. FolderPath and FileName must be set before InitializeAsync, which reads the template
 * through IAccountTreeService.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Business.Services;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.Accounts
{
    public class HesabTreeTemplateDisplayViewModel
    {
        private IAccountTreeService _accountTreeService;
        private readonly IApplicationStateService _appState;

        public string FolderPath { get; set; }
        public string FileName { get; set; }

        public ObservableCollection<TreeNodeBase> TreeItems { get; set; } = new ObservableCollection<TreeNodeBase>();

        public HesabTreeTemplateDisplayViewModel()
        {

        }

        public HesabTreeTemplateDisplayViewModel(IAccountTreeService accountTreeService, IApplicationStateService appState)
        {
            _accountTreeService = accountTreeService;
            _appState = appState;

            SaveCurrentTreeAsHesabTreeCommand = new RelayCommand(async () => await SaveCurrentTreeAsHesabTreeAsync()); ;
        }

        public ICommand SaveCurrentTreeAsHesabTreeCommand { get; }

        public async Task InitializeAsync()
        {
            try
            {
                // The template is loaded before TreeItems is cleared, so a failed load keeps the
                // previous items and only shows an error box.
                var tree = await _accountTreeService.LoadTemplateAsync(FolderPath, FileName);
                TreeItems.Clear();
                foreach (var node in tree)
                    TreeItems.Add(node);
            }
            catch (Exception ex)
            {
                MessageBox.Show("❌ خطا در بارگذاری قالب نمونه: " + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async Task SaveCurrentTreeAsHesabTreeAsync()
        {
            // An empty tree is rejected before the confirmation, so ReplaceEntireTreeAsync is
            // never called with no nodes.
            if (TreeItems == null || TreeItems.Count == 0)
            {
                MessageBox.Show("درخت خالی است.");
                return;
            }
            var result = CMessageBox.Show(
                            "تمامی حساب‌ها و گروه‌ها حذف و از نو جایگزین خواهند شد. آیا مطمئن هستید؟",
                            "تأیید",
                            CMessageBoxButton.YesNo,
                            "W");

            // Any answer other than Yes stops here with nothing changed.
            if (result != CMessageBoxResult.Yes) return;

            try
            {
                await _accountTreeService.ReplaceEntireTreeAsync(_appState.CurrentCompanyId, _appState.CurrentFinancialYearId, TreeItems);
                CMessageBox.Show(
            "درخت با موفقیت ذخیره شد.",
            "",
            CMessageBoxButton.OK,
            "I");
            }
            catch (Exception ex)
            {
                // The dialog also shows the inner exception's message, which concatenates as empty
                // text when there is no inner exception.
                CustomMessageBox.ShowDialog("خطا در ذخیره درخت: " + ex.Message + " \n ex.InnerException?.Message =" + ex.InnerException?.Message, "خطا", "E");
            }
        }
    }
}
