/*
 * Exercises ISanadService against a fresh TestHost per test: adding and reading back a voucher,
 * numbering, the rules that make it refuse a voucher, editing, deleting, and printing a voucher
 * and a voucher list to PDF. Each test seeds a company, year 1403 and a four-account tree with
 * MakeBooksAsync. Vouchers are built with NewSanad, whose rows are (account, debit, credit)
 * tuples. Dates come from Day as Unix milliseconds, and NewSanad derives the Shamsi date and month
 * from that one value.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.Pdf;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Tests;

public class SanadTests
{
    /// <summary>
    /// Bundles the seeded entities, already holding their database ids, for use by the tests.
    /// </summary>
    private sealed record Books(MyCompany Company, FinancialYear Year, Hesab Kol, Hesab Moein, Hesab Tafsili);

    /// <summary>
    /// Unix milliseconds for 10:00 on a day of year 1403; the outside-year case calls the converter
    /// directly for 1404.
    /// </summary>
    private static long Day(int month, int day) => DateConverter.ConvertPersianDateToUnixMilliseconds(1403, month, day, 10, 0, 0);

    /// <summary>A company, its year 1403 and a Kol account with a postable Moein and, under a second Moein, a postable Tafsili.</summary>
    private static async Task<Books> MakeBooksAsync(TestHost host)
    {
        var (company, year) = await host.AddCompanyWithYearAsync("شرکت نمونه", "10101010");
        host.AppState.CurrentCompanyId = company.Id;
        host.AppState.CurrentFinancialYearId = year.Id;

        // A separate context is used and disposed here; the returned entities keep the ids
        // assigned by SaveChangesAsync.
        using var db = host.Get<AppDbContext>();
        // Every account has Bedehkar nature and FullPath equal to its code. Parents are set
        // through ParentAccount, so ParentId is filled on save.
        Hesab Make(string code, string title, HesabLevel level, Hesab parent, bool canPost) => new Hesab
        {
            Code = code, Title = title, Level = level, ParentAccount = parent, CanPost = canPost,
            CompanyId = company.Id, FinancialYearId = year.Id, FullPath = code, Mahiyat = MahiyatHesab.Bedehkar,
            CreatedBy = "test", CreatedDate = DateTime.Now
        };
        // Kol and the second Moein are not postable: one is a Kol account, the other has a child.
        // These give the "kol account" and "moein with children" refusals.
        var kol = Make("1", "دارایی جاری", HesabLevel.Kol, null, false);
        var moein = Make("101", "صندوق", HesabLevel.Moein, kol, true);
        var moein2 = Make("102", "بانک‌ها", HesabLevel.Moein, kol, false);
        var tafsili = Make("10201", "بانک ملت", HesabLevel.Tafsili, moein2, true);
        db.AddRange(kol, moein, moein2, tafsili);
        await db.SaveChangesAsync();
        return new Books(company, year, kol, moein, tafsili);
    }

    /// <summary>
    /// Builds an unsaved voucher. Rows get a 1-based DisplayOrder and snapshot the account's code
    /// and title alongside its HesabId.
    /// </summary>
    private static Sanad NewSanad(Books b, string number, long date, params (Hesab hesab, decimal bed, decimal bes)[] rows)
    {
        var sanad = new Sanad
        {
            ShomareSanad = number,
            TarikhSanadUnix = date,
            TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(date),
            Mah = DateConverter.ConvertUnixMsToPersianMah(date),
            SharhSanad = "سند آزمایشی",
            VaziatSanad = VaziatSanadEnum.Movaghat,
            CompanyId = b.Company.Id,
            FinancialYearId = b.Year.Id,
            CreatedBy = "test",
            CreatedDate = DateTime.Now
        };
        for (int i = 0; i < rows.Length; i++)
        {
            sanad.SanadItems.Add(new SanadItem
            {
                HesabId = rows[i].hesab.Id,
                SharhRadif = $"ردیف {i + 1}",
                MablaghBedehkar = rows[i].bed,
                MablaghBestankar = rows[i].bes,
                HesabCodeSnapshot = rows[i].hesab.Code,
                HesabTitleSnapshot = rows[i].hesab.Title,
                DisplayOrder = i + 1,
                CreatedBy = "test",
                CreatedDate = DateTime.Now
            });
        }
        return sanad;
    }

    [Fact]
    public async Task A_balanced_voucher_is_saved_read_back_with_its_rows_and_the_next_number_follows_it()
    {
        using var host = new TestHost();
        var b = await MakeBooksAsync(host);

        // With no vouchers saved, the first number is 000001.
        Assert.Equal("000001", await host.Get<ISanadService>().GenerateNextSanadNumberAsync(b.Company.Id, b.Year.Id));

        var sanad = NewSanad(b, "000001", Day(4, 15), (b.Moein, 1_500_000m, 0m), (b.Tafsili, 0m, 1_500_000m));
        await host.Get<ISanadService>().AddAsync(sanad);

        // A no-tracking read returns new objects from the store, not the instance just added.
        var read = await host.Get<ISanadService>().GetByIdAsync(sanad.Id, asNoTracking: true);
        Assert.Equal("000001", read.ShomareSanad);
        Assert.Equal("1403/04/15", read.TarikhSanadShamsi);
        Assert.Equal(4, read.Mah);
        var rows = read.SanadItems.OrderBy(i => i.DisplayOrder).ToList();
        // Each row comes back with its Hesab loaded, which the code check relies on.
        Assert.Equal(new[] { "101", "10201" }, rows.Select(r => r.Hesab.Code));
        Assert.Equal(new[] { 1_500_000m, 0m }, rows.Select(r => r.MablaghBedehkar));
        Assert.Equal(new[] { 0m, 1_500_000m }, rows.Select(r => r.MablaghBestankar));
        // Ekhtelaf, the difference, is 0 for a balanced voucher.
        Assert.Equal(0m, read.Ekhtelaf);

        // Each saved voucher moves the next number on by one: 000002 now, 000003 after the second
        // save.
        Assert.Equal("000002", await host.Get<ISanadService>().GenerateNextSanadNumberAsync(b.Company.Id, b.Year.Id));
        var next = NewSanad(b, "000002", Day(5, 1), (b.Moein, 10m, 0m), (b.Tafsili, 0m, 10m));
        await host.Get<ISanadService>().AddAsync(next);
        Assert.Equal("000003", await host.Get<ISanadService>().GenerateNextSanadNumberAsync(b.Company.Id, b.Year.Id));
    }

    /// <summary>
    /// Each case breaks one rule. The message fragment must appear in the
    /// InvalidOperationException, and afterwards only 000001 may exist.
    /// </summary>
    [Theory]
    [InlineData("unbalanced", "سند تراز نیست")]
    [InlineData("both sides", "فقط می‌تواند یکی")]
    [InlineData("no side", "باید بدهکار یا بستانکار")]
    [InlineData("outside year", "خارج از بازه سال مالی")]
    [InlineData("kol account", "حساب کل")]
    [InlineData("moein with children", "دارای زیرحساب")]
    [InlineData("duplicate number", "قبلاً برای این شرکت ثبت شده")]
    [InlineData("closed year", "سال مالی بسته شده")]
    public async Task A_voucher_that_breaks_a_rule_is_refused_and_nothing_is_saved(string fault, string message)
    {
        using var host = new TestHost();
        var b = await MakeBooksAsync(host);
        // A valid 000001 is saved first; the duplicate-number case collides with it, and the final
        // check shows the refused voucher was not added beside it.
        await host.Get<ISanadService>().AddAsync(NewSanad(b, "000001", Day(1, 10), (b.Moein, 5m, 0m), (b.Tafsili, 0m, 5m)));

        // A stub for account 102 built from the Tafsili's ParentId; NewSanad reads only its Id,
        // Code and Title, so nothing more is set.
        var moein2 = new Hesab { Id = b.Tafsili.ParentId!.Value, Code = "102" };
        // The cases are: 100 against 90 (unbalanced); one row with 100 on both sides; every amount
        // zero; a date in 1404; a Kol account; the Moein that has a child; a reused number. The
        // closed-year case takes the default, a voucher valid in itself.
        var sanad = fault switch
        {
            "unbalanced" => NewSanad(b, "000002", Day(2, 1), (b.Moein, 100m, 0m), (b.Tafsili, 0m, 90m)),
            "both sides" => NewSanad(b, "000002", Day(2, 1), (b.Moein, 100m, 100m), (b.Tafsili, 0m, 0m)),
            "no side" => NewSanad(b, "000002", Day(2, 1), (b.Moein, 0m, 0m), (b.Tafsili, 0m, 0m)),
            "outside year" => NewSanad(b, "000002", DateConverter.ConvertPersianDateToUnixMilliseconds(1404, 1, 2, 10, 0, 0),
                (b.Moein, 100m, 0m), (b.Tafsili, 0m, 100m)),
            "kol account" => NewSanad(b, "000002", Day(2, 1), (b.Kol, 100m, 0m), (b.Tafsili, 0m, 100m)),
            "moein with children" => NewSanad(b, "000002", Day(2, 1), (moein2, 100m, 0m), (b.Tafsili, 0m, 100m)),
            "duplicate number" => NewSanad(b, "000001", Day(2, 1), (b.Moein, 100m, 0m), (b.Tafsili, 0m, 100m)),
            _ => NewSanad(b, "000002", Day(2, 1), (b.Moein, 100m, 0m), (b.Tafsili, 0m, 100m)),
        };
        if (fault == "closed year")
        {
            using var db = host.Get<AppDbContext>();
            // ExecuteUpdateAsync writes IsClosed straight to the database without loading the
            // year, so no tracked FinancialYear carries the flag.
            await db.FinancialYears.Where(y => y.Id == b.Year.Id).ExecuteUpdateAsync(s => s.SetProperty(y => y.IsClosed, true));
        }

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<ISanadService>().AddAsync(sanad));
        Assert.Contains(message, error.Message);
        var all = await host.Get<ISanadService>().GetAllAsync(b.Company.Id, b.Year.Id, asNoTracking: true);
        Assert.Equal(new[] { "000001" }, all.Select(s => s.ShomareSanad));
    }

    /// <summary>
    /// The edited rows are 80 debit against 30 + 50 credit, so the edit balances; a second edit
    /// then changes one debit and must be refused.
    /// </summary>
    [Fact]
    public async Task Editing_a_voucher_replaces_its_rows_and_an_unbalanced_edit_is_refused()
    {
        using var host = new TestHost();
        var b = await MakeBooksAsync(host);
        var sanad = NewSanad(b, "000001", Day(1, 10), (b.Moein, 5m, 0m), (b.Tafsili, 0m, 5m));
        await host.Get<ISanadService>().AddAsync(sanad);

        // as the voucher form saves an edit: load tracked, replace header and rows, update
        var service = host.Get<ISanadService>();
        // Loaded tracked, so the cleared and added rows are changes to the same entity.
        var existing = await service.GetByIdAsync(sanad.Id, asNoTracking: false);
        existing.SharhSanad = "شرح اصلاح‌شده";
        existing.SanadItems.Clear();
        // Only this voucher's rows are used; its number "x" and date are discarded.
        var edited = NewSanad(b, "x", Day(1, 10), (b.Tafsili, 80m, 0m), (b.Moein, 0m, 30m), (b.Moein, 0m, 50m));
        foreach (var item in edited.SanadItems)
        {
            // Each new row is pointed at the existing voucher before being added.
            item.SanadId = existing.Id;
            existing.SanadItems.Add(item);
        }
        await service.UpdateAsync(existing);

        var read = await host.Get<ISanadService>().GetByIdAsync(sanad.Id, asNoTracking: true);
        Assert.Equal("شرح اصلاح‌شده", read.SharhSanad);
        Assert.Equal(new[] { 80m, 0m, 0m }, read.SanadItems.OrderBy(i => i.DisplayOrder).Select(i => i.MablaghBedehkar));
        // JamBestankar totals the credits: 30 + 50 = 80.
        Assert.Equal(80m, read.JamBestankar);
        // Three rows in the whole table means the two original rows were deleted, not left behind.
        using (var db = host.Get<AppDbContext>())
            Assert.Equal(3, await db.SanadItems.CountAsync());

        var again = await host.Get<ISanadService>().GetByIdAsync(sanad.Id, asNoTracking: false);
        again.SanadItems.First().MablaghBedehkar = 81m;
        // An edit that breaks the balance is refused on update just as it would be on add.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<ISanadService>().UpdateAsync(again));
        Assert.Contains("سند تراز نیست", error.Message);
    }

    [Fact]
    public async Task Deleting_a_voucher_removes_it_and_its_rows_and_leaves_the_others()
    {
        using var host = new TestHost();
        var b = await MakeBooksAsync(host);
        var first = NewSanad(b, "000001", Day(1, 10), (b.Moein, 5m, 0m), (b.Tafsili, 0m, 5m));
        var second = NewSanad(b, "000002", Day(1, 11), (b.Moein, 7m, 0m), (b.Tafsili, 0m, 7m));
        await host.Get<ISanadService>().AddAsync(first);
        await host.Get<ISanadService>().AddAsync(second);

        await host.Get<ISanadService>().DeleteAsync(first.Id);

        // GetByIdAsync returns null for a removed voucher.
        Assert.Null(await host.Get<ISanadService>().GetByIdAsync(first.Id));
        var left = await host.Get<ISanadService>().GetAllWithItemsAsync(b.Company.Id, b.Year.Id, asNoTracking: true);
        Assert.Equal(new[] { "000002" }, left.Select(s => s.ShomareSanad));
        using var db = host.Get<AppDbContext>();
        // Both remaining rows belong to the second voucher, so the deleted voucher's rows are gone
        // from the table too.
        Assert.Equal(new[] { second.Id, second.Id }, await db.SanadItems.Select(i => i.SanadId).ToListAsync());
    }

    [Fact]
    public async Task The_voucher_and_the_voucher_list_render_as_pdf()
    {
        using var host = new TestHost();
        var b = await MakeBooksAsync(host);
        var sanad = NewSanad(b, "000001", Day(7, 3), (b.Moein, 2_000m, 0m), (b.Tafsili, 0m, 2_000m));
        await host.Get<ISanadService>().AddAsync(sanad);
        var read = await host.Get<ISanadService>().GetByIdAsync(sanad.Id, asNoTracking: true);

        // A unique temporary folder holds both PDFs and is removed with its contents in finally.
        var dir = Directory.CreateTempSubdirectory("lantavia-sanad-pdf-").FullName;
        try
        {
            var one = Path.Combine(dir, "sanad.pdf");
            // Rendered from the no-tracking copy, which carries the rows and their accounts.
            new SanadPdfDocument(read).GeneratePdf(one);
            var list = Path.Combine(dir, "list.pdf");
            new SanadListPdfDocument(new List<SanadDisplay> { new SanadDisplay(read) })
                .GeneratePdf(list, b.Company, b.Year, "پاییز");

            foreach (var file in new[] { one, list })
            {
                var bytes = File.ReadAllBytes(file);
                // More than 1000 bytes and the %PDF signature tell a real document from an empty
                // or failed write.
                Assert.True(bytes.Length > 1000, file);
                Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            }
            // the list's header gives the year's range, drawn right to left: "از تاریخ: 1403/01/01"
            var header = System.Text.Encoding.Latin1.GetString(new iTextSharp.text.pdf.PdfReader(File.ReadAllBytes(list)).GetPageContent(1));
            // Text in the content stream is stored as glyph ids of the embedded font, so the
            // expected date is encoded with ReportPdfTests.Glyphs and compared ordinally.
            Assert.Contains(ReportPdfTests.Glyphs("01/01/1403"), header, StringComparison.Ordinal);
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
