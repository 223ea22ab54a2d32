/*
 * Checks that the migrations build a new SQLite database whose tables match the model, and that a
 * company made default, with its financial year, is read back through the services. The first test
 * makes its own context over a temporary file so it can watch migrations before they run. The
 * second relies on TestHost, which has already migrated its database.
 */
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Tests;

public class StartupTests
{
    [Fact]
    public void Migrate_on_an_empty_database_creates_the_schema_with_no_pending_model_changes()
    {
        // A new GUID per run gives each test its own file, so parallel runs never share a
        // database.
        var path = Path.Combine(Path.GetTempPath(), $"lantavia-empty-{Guid.NewGuid():N}.db");
        try
        {
            using var context = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlite($"Data Source={path}").Options);

            // Exactly one migration must be pending before Migrate, so adding a migration without
            // updating this list fails the test.
            Assert.Equal(new[] { "20251027190522_InitialCreate" }, context.Database.GetPendingMigrations());
            context.Database.Migrate();

            Assert.Empty(context.Database.GetPendingMigrations());
            // False means the model still matches the latest migration snapshot, so no model
            // change lacks a migration.
            Assert.False(context.Database.HasPendingModelChanges());
            var expected = context.Model.GetEntityTypes().Select(e => e.GetTableName()).OrderBy(t => t);
            // Removing SQLite's internal tables and the migrations history table leaves only
            // entity tables; the column is aliased Value because a scalar SqlQueryRaw reads that
            // column.
            var tables = context.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND substr(name, 1, 4) <> '__EF'").ToList();
            Assert.Equal(expected, tables.OrderBy(t => t));
        }
        finally
        {
            // Pooled connections keep the file open, so the pools are cleared before the delete.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            File.Delete(path);
        }
    }

    [Fact]
    public async Task A_company_made_default_and_its_financial_year_are_read_back_as_defaults()
    {
        using var host = new TestHost();
        var companies = host.Get<IMyCompanyService>();
        var years = host.Get<IFinancialYearService>();

        await companies.AddAsync(new MyCompany { Name = "شرکت نمونه", Tins = "10101010" });
        var second = new MyCompany { Name = "شرکت دوم", Tins = "20202020" };
        await companies.AddAsync(second);
        // The second company is made default after both are added, so the read-back shows
        // SetDefaultAsync overriding any earlier default; second.Id must have been filled in by
        // AddAsync.
        await companies.SetDefaultAsync(second.Id);

        await years.AddAsync(new FinancialYear
        {
            Title = "سال 1403",
            CompanyId = second.Id,
            StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 1, 1, 0, 0, 0),
            EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 12, 30, 23, 59, 59)
        });

        // Services are resolved again, so the values come from new instances reading the database
        // rather than from objects held by this test.
        var company = await host.Get<IMyCompanyService>().GetDefaultAsync();
        Assert.Equal("شرکت دوم", company.Name);
        var year = await host.Get<IFinancialYearService>().GetDefaultAsync(company.Id);
        Assert.Equal("سال 1403", year.Title);
        // The stored Unix milliseconds must convert back to the same Persian dates that were
        // passed in.
        Assert.Equal("1403/01/01", year.StartDateShamsi);
        Assert.Equal("1403/12/30", year.EndDateShamsi);
    }
}
