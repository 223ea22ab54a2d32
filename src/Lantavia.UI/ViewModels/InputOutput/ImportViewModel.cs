/*
 * Switches the import panel shown in a WPF window. Each command builds a fresh view, resolves its
 * view model from the application's service provider, sets that view model as the view's
 * DataContext, then publishes the view and a fixed title through two bindable properties. The buy
 * and sales panels share one view model type and differ only by the IsForSales flag, which is set
 * after Initialize completes. The database panel skips initialization and runs synchronously.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Lantavia.UI.Helper;
using Lantavia.UI.ViewModels.InputOutput.Content;
using Lantavia.UI.Views.InputOutput.Content;

namespace Lantavia.UI.ViewModels.InputOutput
{
    public class InputViewModel : NotifyDataErrorBase
    {
        /// <summary>
        /// Holds the panel most recently opened. It is null until a command runs, and each later
        /// command replaces it rather than stacking panels.
        /// </summary>
        private UserControl? _currentImportView;
        private string? _currentImportTitle;

        public UserControl? CurrentImportView
        {
            get => _currentImportView;
            set => SetProperty(ref _currentImportView, value);
        }

        public string? CurrentImportTitle
        {
            get => _currentImportTitle;
            set => SetProperty(ref _currentImportTitle, value);
        }
        /// <summary>
        /// Wires four commands. The database one is a plain RelayCommand because its handler awaits
        /// nothing, while the others wrap Task-returning handlers.
        /// </summary>
        public InputViewModel()
        {
            OpenDatabaseImportCommand = new RelayCommand(OpenDatabaseImport);
            OpenGeneralBuyImportCommand = new AsyncRelayCommand(OpenGeneralBuyImport);
            OpenGeneralSalesImportCommand = new AsyncRelayCommand(OpenGeneralSalesImport);
            OpenOtherSoftwareImportCommand = new AsyncRelayCommand(OpenOtherSoftwareImport);
        }

        public ICommand OpenDatabaseImportCommand { get; }
        public ICommand OpenGeneralBuyImportCommand { get; }
        public ICommand OpenGeneralSalesImportCommand { get; }
        public ICommand OpenSeasonalSystemImportCommand { get; }
        public ICommand OpenBankAccountsImportCommand { get; }
        public ICommand OpenOtherSoftwareImportCommand { get; }
        public ICommand OpenManualEntryCommand { get; }
        private void OpenDatabaseImport()
        {
            var view = new DatabaseImportView();
            // GetRequiredService throws if the type is not registered, so the view is never
            // published without a view model.
            var viewmodel = AppBootstrapper.ServiceProvider.GetRequiredService<DatabaseImportViewModel>();
            view.DataContext = viewmodel;
            CurrentImportView = view;
            CurrentImportTitle = "ورود اطلاعات از دیتابیس";
        }
        private async Task OpenGeneralBuyImport()
        {
            var view = new GeneralBuyImportView();
            var viewmodel = AppBootstrapper.ServiceProvider.GetRequiredService<GeneralImport2colViewModel>();
            // Awaited before the view is published, so a failing Initialize leaves the previous
            // panel and title in place.
            await viewmodel.Initialize();
            // Uses the same view model type as the sales import, and false selects the buy
            // variant.
            viewmodel.IsForSales = false;
            view.DataContext = viewmodel;
            // Set after DataContext so the panel appears already bound.
            CurrentImportView = view;
            CurrentImportTitle = "ورود سند حسابداری از اکسل عمومی خرید";
        }
        private async Task OpenGeneralSalesImport()
        {
            var view = new GeneralSalesImportView();
            var viewmodel = AppBootstrapper.ServiceProvider.GetRequiredService<GeneralImport2colViewModel>();
            await viewmodel.Initialize();
            viewmodel.IsForSales = true;
            view.DataContext = viewmodel;
            CurrentImportView = view;
            CurrentImportTitle = "ورود سند حسابداری از اکسل عمومی فروش";
        }
        private async Task OpenOtherSoftwareImport()
        {
            var view = new OtherSoftWareImportView();
            var viewmodel = AppBootstrapper.ServiceProvider.GetRequiredService<OtherSoftWareImportViewModel>();
            await viewmodel.Initialize();
            view.DataContext = viewmodel;
            CurrentImportView = view;
            CurrentImportTitle = "ورود سند حسابداری از اکسل نرم افزار های دیگر";
        }
    }
}
