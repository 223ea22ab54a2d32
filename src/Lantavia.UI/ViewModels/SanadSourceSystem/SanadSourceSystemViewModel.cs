/*
 * Lists the ways a Sanad can be created and opens the window for the one the user picks. The
 * constructor builds SanadSourceOptions once and binds SelectSanadSourceCommand to OnSelect, which
 * switches on the chosen SanadSourceSystemEnum. The manual choice opens the Sanad entry dialog
 * after its view model is initialized. The Excel choice opens a chooser whose callback opens the
 * matching import view. The dialogs opened here are modal and owned by the application's main
 * window, and their views and view models come from the service provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.SanadHa;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel;
using Lantavia.UI.Views.SanadHa;
using Lantavia.UI.Views.SanadSourceSystem.Excel;

namespace Lantavia.UI.ViewModels.SanadSourceSystem
{
    public class SanadSourceSystemViewModel : NotifyDataErrorBase
    {
        #region Fields
        /// <summary>
        /// Resolves the view models and views opened here; only the second constructor sets it.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IApplicationStateService _appState;

        #endregion

        #region Properties

        public ObservableCollection<SanadSourceOption> SanadSourceOptions { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the services, options and command null.
        /// </summary>
        public SanadSourceSystemViewModel()
        {
        }
        public SanadSourceSystemViewModel(
            IServiceProvider serviceProvider,
            IApplicationStateService appState)
        {
            _serviceProvider = serviceProvider;
            _appState = appState;
            // Built once from the iterator, so the list holds the seven options in the order they
            // are yielded.
            SanadSourceOptions = new ObservableCollection<SanadSourceOption>(GetSanadSourceOptions());
            SelectSanadSourceCommand = new RelayCommand<SanadSourceSystemEnum>(OnSelect);
        }

        #endregion

        #region Commands

        public ICommand SelectSanadSourceCommand { get; }
        public ICommand CancelCommand { get; }

        #endregion

        #region Methods
        /// <summary>
        /// Only the Manual and Excel options set IsEnabled and IsPurchased; the rest keep those
        /// properties' defaults. No option is yielded for Closing, although OnSelect has a case for
        /// it.
        /// </summary>
        private IEnumerable<SanadSourceOption> GetSanadSourceOptions()
        {
            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Manual,
                DisplayName = "ثبت دستی سند",
                Description = "فرم عمومی ثبت سند حسابداری",
                IconKind = PackIconKind.NoteAdd,
                IconColor = "#1976D2",
                IsEnabled = true,
                IsPurchased = true,
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Excel,
                DisplayName = "ورود اسناد از فایل اکسل",
                Description = "ثبت اسناد از اکسل بانک، سامانه مودیان و نرم‌افزارهای دیگر",
                IconKind = PackIconKind.MicrosoftExcel,
                IconColor = "#2E7D32",
                IsEnabled = true,
                IsPurchased = true,
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Sales,
                DisplayName = "ماژول فروش",
                Description = "ثبت سند از طریق فروش و فاکتور",
                IconKind = PackIconKind.CartOutline,
                IconColor = "#388E3C",
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Purchasing,
                DisplayName = "ماژول خرید",
                Description = "ثبت سند از طریق خرید و رسید",
                IconKind = PackIconKind.BasketOutline,
                IconColor = "#F57C00",
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Inventory,
                DisplayName = "ماژول انبار",
                Description = "ثبت سند از طریق حواله انبار",
                IconKind = PackIconKind.WarehouseRoutes,
                IconColor = "#7B1FA2",
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Treasury,
                DisplayName = "ماژول خزانه",
                Description = "ثبت سند از طریق دریافت و پرداخت",
                IconKind = PackIconKind.SafeSquareOutline,
                IconColor = "#C2185B",
            };

            yield return new SanadSourceOption
            {
                SourceType = SanadSourceSystemEnum.Payroll,
                DisplayName = "ماژول حقوق و دستمزد",
                Description = "ثبت سند از طریق محاسبه حقوق",
                IconKind = PackIconKind.MoneyBill,
                IconColor = "#00796B",
            };
        }
        /// <summary>
        /// Maps the chosen source to its opener; any value without a case gets an error message
        /// box.
        /// </summary>
        private void OnSelect(SanadSourceSystemEnum source)
        {
            var s = SanadSourceOptions.FirstOrDefault(x => x.SourceType == source);
            switch (source)
            {
                case SanadSourceSystemEnum.Manual:

                    OpenManualSanadWindow();
                    break;

                case SanadSourceSystemEnum.Excel:
                    OpenExcelSanadWindow();
                    break;

                case SanadSourceSystemEnum.Sales:
                    OpenForoshSanadWindow();
                    break;

                case SanadSourceSystemEnum.Purchasing:
                    OpenKharidSanadWindow();
                    break;

                case SanadSourceSystemEnum.Inventory:
                    OpenAnbarSanadWindow();
                    break;

                case SanadSourceSystemEnum.Treasury:
                    OpenKhazanehSanadWindow();
                    break;

                case SanadSourceSystemEnum.Payroll:
                    OpenHoghoughSanadWindow();
                    break;

                case SanadSourceSystemEnum.Closing:
                    OpenEkhtetamiehSanadWindow();
                    break;
                default:
                    CustomMessageBox.ShowDialog("نوع سند انتخاب‌شده پشتیبانی نمی‌شود.", "خطا", "E");
                    break;
            }

        }


        private async Task OpenManualSanadWindow()
        {
            // Initialized before the window is built, so the dialog opens with its data loaded;
            // ShowDialog blocks until the user closes it.
            var viewModel = _serviceProvider.GetRequiredService<AddEditSanadViewModel>();
            await viewModel.InitializeAsync();
            var window = new AddEditSanadWindow(viewModel)
            {
                Owner = Application.Current.MainWindow
            };
            // ===== استفاده از هلپر جدید =====
            WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
            window.ShowDialog();

        }
        private void OpenExcelSanadWindow()
        {
            var viewModel = _serviceProvider.GetRequiredService<ExcelSanadViewModel>();
            // The callback looks up the chosen source's DisplayName for the window title; First
            // throws if ExcelSourceOptions holds no option of that type.
            viewModel.SetOnSelected(source => OpenExcelSourceWindow(source, viewModel.ExcelSourceOptions.First(o => o.SourceType == source).DisplayName));
            ShowOwnedWindow(_serviceProvider.GetRequiredService<ExcelSanadView>(), viewModel, "ورود اسناد از فایل اکسل");
        }

        /// <summary>
        /// MoadianSales, MoadianPurchase, BankSales and BankPurchase each get their own view pair,
        /// and any other source falls to the OtherSoftWare view. Each pair passes its view model's
        /// Initialize to run before the window shows.
        /// </summary>
        private Task OpenExcelSourceWindow(ExcelSanadSourceEnum source, string title) => source switch
        {
            ExcelSanadSourceEnum.MoadianSales => OpenExcelSourceWindow<MoadianSalesExcelView, MoadianSalesExcelViewModel>(vm => vm.Initialize(), title),
            ExcelSanadSourceEnum.MoadianPurchase => OpenExcelSourceWindow<MoadianBuyExcelView, MoadianBuyExcelViewModel>(vm => vm.Initialize(), title),
            ExcelSanadSourceEnum.BankSales => OpenExcelSourceWindow<BankSalesExcelView, BankSalesExcelViewModel>(vm => vm.Initialize(), title),
            ExcelSanadSourceEnum.BankPurchase => OpenExcelSourceWindow<BankBuyExcelView, BankBuyExcelViewModel>(vm => vm.Initialize(), title),
            _ => OpenExcelSourceWindow<OtherSoftWareExcelView, OtherSoftWareExcelViewModel>(vm => vm.Initialize(), title),
        };

        /// <summary>
        /// Resolves the view model and awaits its initializer, so data such as an account list is
        /// loaded before the view is resolved and shown.
        /// </summary>
        private async Task OpenExcelSourceWindow<TView, TViewModel>(Func<TViewModel, Task> initialize, string title) where TView : FrameworkElement
        {
            var viewModel = _serviceProvider.GetRequiredService<TViewModel>();
            await initialize(viewModel);
            ShowOwnedWindow(_serviceProvider.GetRequiredService<TView>(), viewModel, title);
        }

        private static void ShowOwnedWindow(FrameworkElement view, object viewModel, string title)
        {
            // DataContext is set before the window exists, so the view's bindings resolve against
            // the given view model from the first layout.
            view.DataContext = viewModel;
            // With the main window as Owner, the dialog stays in front of the application; the
            // layout is right-to-left and the caller supplies the title.
            var window = new Window { Title = title, Content = view, Owner = Application.Current.MainWindow, FlowDirection = FlowDirection.RightToLeft };
            WindowSizeHelper.CenterOnOwnerOrWorkArea(window);
            window.ShowDialog();
        }

        private void OpenForoshSanadWindow()
        {
        }

        private void OpenKharidSanadWindow()
        {
        }

        private void OpenAnbarSanadWindow()
        {
        }

        private void OpenKhazanehSanadWindow()
        {
        }

        private void OpenHoghoughSanadWindow()
        {
        }

        private void OpenEkhtetamiehSanadWindow()
        {
        }

        #endregion
    }
}
