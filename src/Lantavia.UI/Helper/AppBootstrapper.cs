/*
 * Builds the application's dependency-injection container and publishes it through a static
 * property, so the rest of the UI can resolve services, windows and view models from it.
 * ConfigureServices fills a ServiceCollection with the SQLite database context, data access,
 * business services, validators, and the views and view models, then builds the provider. Until
 * that call ServiceProvider is null, so it must run before anything resolves from it. Most
 * registrations are transient, so each resolution produces a fresh object. The application state
 * service, its checker and two data-transfer services are singletons shared for the provider's
 * lifetime.
 */
using Microsoft.Extensions.DependencyInjection;
using Lantavia.Business.Checkers;
using Lantavia.Business.License;
using Lantavia.Business.Services;
using Lantavia.Business.Services.ExcelCsv;
using Lantavia.Business.Services.UI;
using Lantavia.Business.Validation;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.License;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Data;
using Lantavia.UI.ViewModels;
using Lantavia.UI.ViewModels.Accounts;
using Lantavia.UI.ViewModels.Accounts.SabtHesab;
using Lantavia.UI.ViewModels.Backup;
using Lantavia.UI.ViewModels.FinancialYears;
using Lantavia.UI.ViewModels.Help;
using Lantavia.UI.ViewModels.InputOutput;
using Lantavia.UI.ViewModels.InputOutput.Content;
using Lantavia.UI.ViewModels.SanadHa;
using Lantavia.UI.ViewModels.MyCompanies;
using Lantavia.UI.ViewModels.Registery;
using Lantavia.UI.ViewModels.Reports;
using Lantavia.UI.ViewModels.Reports.Accounts;
using Lantavia.UI.ViewModels.Reports.Dafater;
using Lantavia.UI.ViewModels.Reports.Profit_LossAndMande;
using Lantavia.UI.ViewModels.Reports.TrialBalance;
using Lantavia.UI.ViewModels.SanadSourceSystem;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel;
using Lantavia.UI.ViewModels.Setting;
using Lantavia.UI.Views.Accounts;
using Lantavia.UI.Views.Accounts.SabtHesab;
using Lantavia.UI.Views.Backup;
using Lantavia.UI.Views.FinancialYears;
using Lantavia.UI.Views.Help;
using Lantavia.UI.Views.Helper;
using Lantavia.UI.Views.InputOutput;
using Lantavia.UI.Views.MyCompanies;
using Lantavia.UI.Views.Registery;
using Lantavia.UI.Views.Reports;
using Lantavia.UI.Views.Reports.Accounts;
using Lantavia.UI.Views.Reports.Profit_LossAndMande;
using Lantavia.UI.Views.Reports.TrialBalance;
using Lantavia.UI.Views.SanadHa;
using Lantavia.UI.Views.SanadSourceSystem;
using Lantavia.UI.Views.SanadSourceSystem.Excel;
using Lantavia.UI.Views.Setting;
using Microsoft.EntityFrameworkCore;
using System;

namespace Lantavia.UI.Helper;

public static class AppBootstrapper
{
    /// <summary>
    /// Null until ConfigureServices runs. The private setter means only this class replaces it, and
    /// each replacement is a new container with its own singletons.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; }

    /// <summary>
    /// Must run at startup before any window or service is resolved. A second call builds a
    /// separate container, and objects already taken from the old one keep the old singletons,
    /// which the new container does not share.
    /// </summary>
    public static void ConfigureServices()
    {

        var services = new ServiceCollection();

        // The context is transient, so every resolution gets a new AppDbContext, while its options
        // are registered as scoped. The data source is a relative file name, so SQLite opens or
        // creates the file relative to the process's current working directory, which is not
        // necessarily the executable's folder.
        services.AddDbContext<AppDbContext>(options => options.UseSqlite($"Data Source=LantaviaDatabase2.db"),
            ServiceLifetime.Transient, ServiceLifetime.Scoped);

        // Transient like the context, so each consumer gets its own unit of work rather than one
        // shared across windows.
        services.AddTransient<IUnitOfWork, UnitOfWork>();

        // ثبت ApplicationStateService به عنوان Singleton
        services.AddSingleton<IApplicationStateService>(provider =>
        {
            // The factory runs once, on the first request, and every consumer then shares that one
            // instance and whatever state it holds. Its starting arguments are fixed here as two
            // zeros.
            return new ApplicationStateService(0, 0);
        });
        // A singleton lives as long as the container, so any dependency it receives at
        // construction is held for that whole time.
        services.AddSingleton<ApplicationStateChecker>();

        services.AddTransient<IHesabService, HesabService>();

        services.AddTransient<IAccountGroupService, AccountGroupService>();
        services.AddTransient<IAccountTreeService, AccountTreeService>();
        services.AddTransient<IFinancialYearService, FinancialYearService>();
        services.AddTransient<IMyCompanyService, MyCompanyService>();
        services.AddTransient<ISanadService, SanadService>();
        services.AddTransient<ISanadItemService, SanadItemService>();

        services.AddTransient<ILicenseService, LicenseService>();
        services.AddTransient<IMachineInfoProvider, MachineInfoProvider>();

        services.AddTransient<IHesabValidator,  HesabValidator>();
        services.AddTransient<ILedgerReportService, LedgerReportService>();
        services.AddTransient<IExcelExportService, ExcelExportService>();

        services.AddTransient<IFileSystemService, FileSystemService>();

        // The older summary and export services stay registered beside the New variants below.
        // They use separate interfaces, so either can be resolved, and removing one affects only
        // its own consumers.
        services.AddTransient<ISanadSummaryService, SanadSummaryService>();
        services.AddTransient<IExcelExportTajmiService, ExcelExportTajmiService>();

        services.AddTransient<ISanadSummaryServiceNew, SanadSummaryServiceNew>();
        services.AddTransient<IExcelExportTajmiServiceNew, ExcelExportTajmiServiceNew>();
        services.AddTransient<IExcelHesabImportService, ExcelHesabImportService>();
        services.AddTransient<ITaxInvoiceReaderService, TaxInvoiceReaderService>();
        // These are registered by concrete type with no interface, so consumers must request these
        // exact classes.
        services.AddTransient<BackupService>();
        services.AddTransient<FinancialYearValidator>();
        services.AddTransient<MyCompanyValidator>();
        services.AddTransient<SanadValidator>();
        services.AddTransient<SanadItemValidator>();

        // Built once and reused for the container's lifetime, so anything captured in its
        // constructor, even a transient service, lives that long too.
        services.AddSingleton<ITransferOldDatabaseDataToNewService, TransferOldDatabaseDataToNewService>();
        services.AddSingleton<IExcelToDocumentService, ExcelToDocumentService>();
        services.AddTransient<Lantavia.Business.Services.ExcelCsv.ExcelToSanad.IMoadyanExcelToSanadService, Lantavia.Business.Services.ExcelCsv.ExcelToSanad.MoadyanExcelToSanadService>();



        // Views and view models from here on are transient, so each resolve creates a new window
        // or control. A closed WPF window cannot be shown again, so resolving a fresh one is what
        // lets a screen be reopened.
        services.AddTransient<SanadSourceSystemView>();
        services.AddTransient<SanadSourceSystemViewModel>();

        services.AddTransient<ExcelSanadView>();
        services.AddTransient<ExcelSanadViewModel>();
        services.AddTransient<MoadianSalesExcelView>();
        services.AddTransient<MoadianSalesExcelViewModel>();
        services.AddTransient<MoadianBuyExcelView>();
        services.AddTransient<MoadianBuyExcelViewModel>();
        services.AddTransient<BankSalesExcelView>();
        services.AddTransient<BankSalesExcelViewModel>();
        services.AddTransient<BankBuyExcelView>();
        services.AddTransient<BankBuyExcelViewModel>();
        services.AddTransient<OtherSoftWareExcelView>();
        services.AddTransient<OtherSoftWareExcelViewModel>();

        services.AddTransient<HesabManagementView>();
        services.AddTransient<HesabManagementViewModel>();
        services.AddTransient<AddEditHesabTreeWindow>();
        services.AddTransient<AddEditHesabTreeViewModel>();
        // These view models are registered without a view of their own, so whatever hosts them has
        // to resolve them from the container separately.
        services.AddTransient<AddEditGroupViewModel>();
        services.AddTransient<AddEditHesabViewModel>();
        services.AddTransient<HesabTreeDisplayWindow>();
        services.AddTransient<HesabTreeDisplayViewModel>();
        services.AddTransient<HesabTreeTemplateDisplayViewModel>();

        services.AddTransient<SanadHaView>();
        services.AddTransient<SanadHaViewModel>();
        services.AddTransient<AddEditSanadViewModel>();
        services.AddTransient<AddEditRadifViewModel>();

        services.AddTransient<FinancialYearManagementViewModel>();
        services.AddTransient<FinancialYearManagementView>();
        services.AddTransient<AddEditFinancialYearViewModel>();

        services.AddTransient<MyCompanyManagementViewModel>();
        services.AddTransient<MyCompanyManagementView>();
        services.AddTransient<AddEditMyCompanyViewModel>();

        services.AddTransient<DatabaseImportViewModel>();

        services.AddTransient<DafaterElectonicView>();
        services.AddTransient<DafaterElectonicViewModel>();
        services.AddTransient<ShowElectonicDafaterViewModel>();

        services.AddTransient<RizAsnadMaliView>();
        services.AddTransient<RizAsnadMaliViewModel>();

        services.AddTransient<TrialBalanceView>();
        services.AddTransient<TrialBalanceViewModel>();
        services.AddTransient<ShowTrialBalance2ColumnsViewModel>();
        services.AddTransient<ShowTrialBalance4ColumnsViewModel>();
        services.AddTransient<ShowTrialBalance6ColumnsViewModel>();

        services.AddTransient<AccountsReportView>();
        services.AddTransient<AccountsReportViewModel>();
        services.AddTransient<ShowAccountReportViewModel>();

        services.AddTransient<InputView>();
        services.AddTransient<InputViewModel>();
        services.AddTransient<GeneralImport2colViewModel>();
        services.AddTransient<OtherSoftWareImportViewModel>();

        // Selection windows for the current financial year and company are registered without view
        // models, and each resolution gives a new window.
        services.AddTransient<CurrentFinancialYearChoiceWindow>();
        services.AddTransient<CurrentCompanyChoiceWindow>();

        services.AddTransient<SettingView>();
        services.AddTransient<SettingViewModel>();
        services.AddTransient<Lantavia.UI.Views.Registery.RegisteryView>();
        services.AddTransient<RegisteryViewModel>();

        services.AddTransient<BackupView>();
        services.AddTransient<BackupViewModel>();

        services.AddTransient<ProfitLossAndMandeView>();
        services.AddTransient<ProfitLossAndMandeViewModel>();
        services.AddTransient<MandeNamehViewModel>();
        services.AddTransient<ShowProfitAndLossViewModel>();

        services.AddTransient<HelpView>();
        services.AddTransient<HelpViewModel>();

        services.AddTransient<SanadFilterWindow>();
        services.AddTransient<SanadFilterViewModel>();

        // ثبت MainWindow و ViewModel آن
        services.AddTransient<MainWindow>();
        // Nothing here is created eagerly; the main window and its view model exist only once
        // something asks the provider for them.
        services.AddTransient<MainViewModel>();

        // Builds the root provider, and registrations added after this point are not seen. No
        // scope is created here, so anything resolved directly from ServiceProvider comes from the
        // root.
        ServiceProvider = services.BuildServiceProvider();
    }
}
