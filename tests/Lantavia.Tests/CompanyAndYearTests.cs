/*
 * Checks company and financial-year rules through IMyCompanyService and IFinancialYearService,
 * each test on a fresh TestHost. The rules covered are: one default company and one default year,
 * unique name and economic code, no deleting a company that has years or a year that has vouchers,
 * and no overlapping or reversed years. The helpers add a company or a full-year period and return
 * the entity, whose Id the later calls read after the service has filled it in.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using Lantavia.UI.Helper;

namespace Lantavia.Tests;

public class CompanyAndYearTests
{
    /// <summary>
    /// Gives the start of a Persian day at midnight, or its last second when end is set; for
    /// example, Day(1404, 12, 29, true) is 23:59:59 on 1404/12/29.
    /// </summary>
    private static long Day(int year, int month, int day, bool end = false) =>
        end ? DateConverter.ConvertPersianDateToUnixMilliseconds(year, month, day, 23, 59, 59)
            : DateConverter.ConvertPersianDateToUnixMilliseconds(year, month, day, 0, 0, 0);

    private static async Task<MyCompany> AddCompanyAsync(TestHost host, string name, string tins)
    {
        var company = new MyCompany { Name = name, Tins = tins };
        await host.Get<IMyCompanyService>().AddAsync(company);
        return company;
    }

    private static async Task<FinancialYear> AddYearAsync(TestHost host, int companyId, int year)
    {
        // The title is the year number and the period runs from 1/1 to the end of 12/29.
        var fy = new FinancialYear { Title = year.ToString(), CompanyId = companyId, StartDateUnix = Day(year, 1, 1), EndDateUnix = Day(year, 12, 29, true) };
        await host.Get<IFinancialYearService>().AddAsync(fy);
        return fy;
    }

    [Fact]
    public async Task Setting_a_company_or_a_year_as_default_leaves_it_the_only_default()
    {
        using var host = new TestHost();
        var first = await AddCompanyAsync(host, "شرکت الف", "10101010101");
        var second = await AddCompanyAsync(host, "شرکت ب", "20202020202");
        var y1403 = await AddYearAsync(host, second.Id, 1403);
        var y1404 = await AddYearAsync(host, second.Id, 1404);

        await host.Get<IMyCompanyService>().SetDefaultAsync(second.Id);
        await host.Get<IFinancialYearService>().SetDefaultAsync(y1404.Id, second.Id);

        var companies = await host.Get<IMyCompanyService>().GetAllAsync(true);
        // Only the second company carries the flag, although the first was added first.
        Assert.Equal(new[] { second.Id }, companies.Where(c => c.IsDefault).Select(c => c.Id));
        var years = await host.Get<IFinancialYearService>().GetAllAsync(second.Id, true);
        Assert.Equal(new[] { y1404.Id }, years.Where(y => y.IsDefault).Select(y => y.Id));

        // حذف سال پیش‌فرض (بدون سند) پیش‌فرض را به سال دیگر می‌برد
        await host.Get<IFinancialYearService>().DeleteAsync(y1404.Id);
        // 1403 is the company's only remaining year, so it is the only place the default can move
        // to.
        Assert.Equal(y1403.Id, (await host.Get<IFinancialYearService>().GetDefaultAsync(second.Id))?.Id);
    }

    [Fact]
    public async Task A_company_with_a_name_or_economic_code_already_used_is_refused_on_add_and_on_edit()
    {
        using var host = new TestHost();
        await AddCompanyAsync(host, "شرکت الف", "10101010101");
        var other = await AddCompanyAsync(host, "شرکت ب", "20202020202");

        // Each of the four calls clashes with the first company on exactly one field: name on add,
        // code on add, code on edit, name on edit.
        await Assert.ThrowsAsync<InvalidOperationException>(() => AddCompanyAsync(host, "شرکت الف", "30303030303"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => AddCompanyAsync(host, "شرکت ج", "10101010101"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IMyCompanyService>().UpdateAsync(
            new MyCompany { Id = other.Id, Name = "شرکت ب", Tins = "10101010101" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IMyCompanyService>().UpdateAsync(
            new MyCompany { Id = other.Id, Name = "شرکت الف", Tins = "20202020202" }));

        // ویرایش خود شرکت با همان نام و شماره اقتصادی پذیرفته می‌شود
        await host.Get<IMyCompanyService>().UpdateAsync(new MyCompany { Id = other.Id, Name = "شرکت ب", Tins = "20202020202", Address = "تهران" });
        var all = (await host.Get<IMyCompanyService>().GetAllAsync(true)).ToList();
        // Still two companies, so none of the refused adds left a row behind.
        Assert.Equal(2, all.Count);
        Assert.Equal("تهران", all.Single(c => c.Id == other.Id).Address);
    }

    [Fact]
    public async Task A_company_that_has_financial_years_is_not_deleted_and_an_empty_one_is()
    {
        using var host = new TestHost();
        var withYear = await AddCompanyAsync(host, "شرکت الف", "10101010101");
        var empty = await AddCompanyAsync(host, "شرکت ب", "20202020202");
        await AddYearAsync(host, withYear.Id, 1404);

        // The message names the blocking year by its title.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IMyCompanyService>().DeleteAsync(withYear.Id));
        Assert.Contains("1404", ex.Message);
        await host.Get<IMyCompanyService>().DeleteAsync(empty.Id);

        var left = await host.Get<IMyCompanyService>().GetAllAsync(true);
        // Only the empty company was removed.
        Assert.Equal(new[] { withYear.Id }, left.Select(c => c.Id));
    }

    /// <summary>
    /// The existing year runs from 1404/01/01 to the end of 1404/12/29. The first four ranges
    /// intersect it; the last lies wholly after it and is refused only because its end comes before
    /// its start.
    /// </summary>
    [Theory]
    [InlineData(1404, 6, 1, 1405, 5, 31)]  // starts inside 1404
    [InlineData(1403, 6, 1, 1404, 1, 15)]  // ends inside 1404
    [InlineData(1403, 1, 1, 1405, 12, 29)] // covers 1404
    [InlineData(1404, 3, 1, 1404, 4, 1)]   // inside 1404
    [InlineData(1406, 1, 1, 1405, 1, 1)]   // ends before it starts
    public async Task A_year_that_overlaps_another_or_ends_before_it_starts_is_refused(int sy, int sm, int sd, int ey, int em, int ed)
    {
        using var host = new TestHost();
        var company = await AddCompanyAsync(host, "شرکت الف", "10101010101");
        await AddYearAsync(host, company.Id, 1404);

        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IFinancialYearService>().AddAsync(new FinancialYear
        {
            Title = "سال تازه", CompanyId = company.Id, StartDateUnix = Day(sy, sm, sd), EndDateUnix = Day(ey, em, ed, true)
        }));
        // The refused year was not saved.
        Assert.Single(await host.Get<IFinancialYearService>().GetAllAsync(company.Id, true));
    }

    [Fact]
    public async Task A_year_that_has_vouchers_is_not_deleted_nor_shrunk_away_from_them()
    {
        using var host = new TestHost();
        var company = await AddCompanyAsync(host, "شرکت الف", "10101010101");
        var year = await AddYearAsync(host, company.Id, 1404);
        // Writes a voucher dated 1404/07/01, inside the year, straight to the context.
        using (var context = host.Get<AppDbContext>())
        {
            context.Sanads.Add(new Sanad
            {
                ShomareSanad = "1", TarikhSanadUnix = Day(1404, 7, 1), TarikhSanadShamsi = "1404/07/01", VaziatSanad = VaziatSanadEnum.Movaghat,
                FinancialYearId = year.Id, CompanyId = company.Id, CreatedBy = "test", CreatedDate = DateTime.Now
            });
            await context.SaveChangesAsync();
        }

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IFinancialYearService>().DeleteAsync(year.Id));
        Assert.Contains("سند", ex.Message);
        // Ending the year at 1404/06/31 would leave the 1404/07/01 voucher outside it, so the
        // update is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IFinancialYearService>().UpdateAsync(new FinancialYear
        {
            Id = year.Id, Title = year.Title, CompanyId = company.Id, StartDateUnix = Day(1404, 1, 1), EndDateUnix = Day(1404, 6, 31, true), IsDefault = true
        }));

        var kept = await host.Get<IFinancialYearService>().GetByIdAsync(year.Id, true);
        // The end date is still 12/29, so the refused update changed nothing.
        Assert.Equal(Day(1404, 12, 29, true), kept?.EndDateUnix);
    }
}
