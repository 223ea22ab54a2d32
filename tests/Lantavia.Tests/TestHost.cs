/*
 * Builds a dependency-injection container that joins the library's services to a temporary SQLite
 * file, and migrates that file in the constructor so every test starts with the full schema. Tests
 * resolve services through Get, and AddCompanyWithYearAsync adds a company and its financial year
 * through those services. Dispose clears SQLite's connection pools and then deletes the file, so
 * the host must be disposed only after all its services are done.
 */
using Lantavia.Business.License;
using Lantavia.Business.Services;
using Lantavia.Business.Services.ExcelCsv;
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Business.Services.UI;
using Lantavia.Business.Validation;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.License;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Lantavia.UI.ViewModels.Reports.Dafater;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Lantavia.Tests;

/// <summary>
/// A fresh SQLite database file, migrated, with the library's services joined as AppBootstrapper joins them.
/// </summary>
public sealed class TestHost : IDisposable
{
    /// <summary>
    /// One GUID-named file per host keeps tests isolated from each other.
    /// </summary>
    public string DbPath { get; } = Path.Combine(Path.GetTempPath(), $"lantavia-test-{Guid.NewGuid():N}.db");
    public IServiceProvider Services { get; }
    /// <summary>
    /// One instance is created here and registered as the singleton, so tests can read or change
    /// the same state object the services receive.
    /// </summary>
    public IApplicationStateService AppState { get; } = new ApplicationStateService(0, 0);

    public TestHost()
    {
        var services = new ServiceCollection();
        // The context is transient and its options scoped, so every resolution of AppDbContext,
        // including each one for a transient service, gets a new context.
        services.AddDbContext<AppDbContext>(options => options.UseSqlite($"Data Source={DbPath}"),
            ServiceLifetime.Transient, ServiceLifetime.Scoped);
        services.AddTransient<IUnitOfWork, UnitOfWork>();
        services.AddSingleton(AppState);
        services.AddTransient<IHesabService, HesabService>();
        services.AddTransient<IAccountGroupService, AccountGroupService>();
        services.AddTransient<IAccountTreeService, AccountTreeService>();
        services.AddTransient<IFinancialYearService, FinancialYearService>();
        services.AddTransient<IMyCompanyService, MyCompanyService>();
        services.AddTransient<ISanadService, SanadService>();
        services.AddTransient<ISanadItemService, SanadItemService>();
        services.AddTransient<ILicenseService, LicenseService>();
        services.AddTransient<IMachineInfoProvider, MachineInfoProvider>();
        services.AddTransient<IHesabValidator, HesabValidator>();
        services.AddTransient<IExcelExportService, ExcelExportService>();
        services.AddTransient<ISanadSummaryService, SanadSummaryService>();
        services.AddTransient<IExcelExportTajmiService, ExcelExportTajmiService>();
        services.AddTransient<ISanadSummaryServiceNew, SanadSummaryServiceNew>();
        services.AddTransient<IExcelExportTajmiServiceNew, ExcelExportTajmiServiceNew>();
        services.AddTransient<ITaxInvoiceReaderService, TaxInvoiceReaderService>();
        services.AddTransient<BackupService>();
        services.AddTransient<FinancialYearValidator>();
        services.AddTransient<MyCompanyValidator>();
        services.AddTransient<SanadValidator>();
        services.AddTransient<SanadItemValidator>();
        // Registered as a singleton, so one instance serves the whole host.
        services.AddSingleton<IExcelToDocumentService, ExcelToDocumentService>();
        services.AddTransient<IMoadyanExcelToSanadService, MoadyanExcelToSanadService>();
        Services = services.BuildServiceProvider();

        // The migration runs on a context of its own, which is disposed as soon as the schema
        // exists.
        using var context = Get<AppDbContext>();
        context.Database.Migrate();
    }

    /// <summary>
    /// GetRequiredService throws when T is not registered, so a missing registration fails the test
    /// at once.
    /// </summary>
    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>A company and its financial year 1403, added through the services.</summary>
    public async Task<(MyCompany company, FinancialYear year)> AddCompanyWithYearAsync(string name, string tins, string yearTitle = "سال 1403")
    {
        // company.Id is used after AddAsync, relying on AddAsync to have filled it in.
        var company = new MyCompany { Name = name, Tins = tins };
        await Get<IMyCompanyService>().AddAsync(company);
        var year = new FinancialYear
        {
            Title = yearTitle,
            CompanyId = company.Id,
            StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 1, 1, 0, 0, 0),
            EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 12, 30, 23, 59, 59)
        };
        // The year is added through the service, so the same rules apply as in real use.
        await Get<IFinancialYearService>().AddAsync(year);
        return (company, year);
    }

    public void Dispose()
    {
        // Clearing the pools closes the connections that still hold the file open; without it the
        // delete may fail.
        SqliteConnection.ClearAllPools();
        File.Delete(DbPath);
    }
}
