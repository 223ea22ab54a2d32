/*
 * Drives the detailed CSV and Excel ledger exports of IExcelExportService and the monthly summary
 * export of IExcelExportTajmiServiceNew against a small seeded set of books. MakeBooksAsync
 * creates the company, the year and the account tree, and records account ids by code in a Books
 * record. AddSanadAsync writes final vouchers through the unit of work. Each test then exports
 * into its own temporary folder and reads the files back, comparing them with Header and with
 * expected rows of nine cells.
 */
using System.Text;
using ClosedXML.Excel;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.ViewModels.Reports.Dafater;

namespace Lantavia.Tests;

/// <summary>
/// J18: the electronic ledgers (Dafater) for the tax office, detailed CSV/Excel and the aggregated monthly Excel.
/// </summary>
public class DafaterTests : IDisposable
{
    /// <summary>
    /// Nine comma-separated column titles. The Excel checks split this on commas to compare header
    /// cells, and ReadSheet reads the same nine cells.
    /// </summary>
    private const string Header = "ردیف,تاریخ,کد حساب کل,عنوان حساب کل,کد حساب معین,عنوان حساب معین,شرح,مبلغ بدهکار (ریال),مبلغ بستانکار (ریال)";

    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own empty folder. The
    /// refusal tests rely on that when they assert that no file was written.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("lantavia-dafater-").FullName;

    /// <summary>
    /// The recursive delete also removes any files the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Every test date falls in 1403 at 10:00, so range ends at midnight or at 23:59:59 never split
    /// a day's vouchers.
    /// </summary>
    private static long Date(int month, int day) => DateConverter.ConvertPersianDateToUnixMilliseconds(1403, month, day, 10, 0, 0);

    /// <summary>
    /// Accounts maps each account code to its database id for building voucher rows.
    /// </summary>
    private sealed record Books(int CompanyId, int YearId, long From, long To, Dictionary<string, int> Accounts);

    /// <summary>A company, its year 1403 and the accounts: Kol 1 (Moein 101, Moein 102 with Tafsili 10201), Kol 2 (Moein 201).</summary>
    private static async Task<Books> MakeBooksAsync(TestHost host)
    {
        var (company, year) = await host.AddCompanyWithYearAsync("شرکت دفاتر", "10101010");
        // Points the application state at this company and year for any code that reads the
        // current selection.
        host.AppState.CurrentCompanyId = company.Id;
        host.AppState.CurrentFinancialYearId = year.Id;

        var accounts = new Dictionary<string, int>();
        // Stores each new id under its code. A child finds its parent by code, so parents must be
        // added first.
        async Task Add(string code, string title, HesabLevel level, string parent, bool canPost) =>
            accounts[code] = await host.Get<IHesabService>().AddAsync(new Hesab
            {
                Code = code, Title = title, Level = level, CanPost = canPost,
                ParentId = parent == null ? null : accounts[parent],
                CompanyId = company.Id, FinancialYearId = year.Id
            }, "test");
        await Add("1", "دارایی", HesabLevel.Kol, null, false);
        await Add("101", "صندوق", HesabLevel.Moein, "1", true);
        // Moein 102 cannot post; amounts reach it only through Tafsili 10201.
        await Add("102", "بانک", HesabLevel.Moein, "1", false);
        await Add("10201", "بانک ملی", HesabLevel.Tafsili, "102", true);
        await Add("2", "حقوق صاحبان سهام", HesabLevel.Kol, null, false);
        await Add("201", "سرمایه", HesabLevel.Moein, "2", true);
        return new Books(company.Id, year.Id, year.StartDateUnix, year.EndDateUnix, accounts);
    }

    /// <summary>
    /// Each row tuple names its account by code. RowNumber follows the tuple order from 1, and the
    /// expected export order below matches it.
    /// </summary>
    private static async Task AddSanadAsync(TestHost host, Books books, string number, long date, NoeSanadEnum noe, string sharh,
        params (string Account, decimal Bedehkar, decimal Bestankar, string SharhRadif)[] rows)
    {
        var uow = host.Get<IUnitOfWork>();
        // Every test voucher is final (Nahaee), and its month comes from its date.
        await uow.Sanads.AddAsync(new Sanad
        {
            ShomareSanad = number,
            TarikhSanadUnix = date,
            TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(date),
            Mah = DateConverter.ConvertUnixMsToPersianMah(date),
            SharhSanad = sharh,
            NoeSanad = noe,
            VaziatSanad = VaziatSanadEnum.Nahaee,
            CompanyId = books.CompanyId,
            FinancialYearId = books.YearId,
            CreatedBy = "test",
            CreatedDate = DateTime.UtcNow,
            SanadItems = rows.Select((r, i) => new SanadItem
            {
                HesabId = books.Accounts[r.Account],
                MablaghBedehkar = r.Bedehkar,
                MablaghBestankar = r.Bestankar,
                SharhRadif = r.SharhRadif,
                RowNumber = i + 1,
                CreatedBy = "test",
                CreatedDate = DateTime.UtcNow
            }).ToList()
        });
        // Nothing is stored until CompleteAsync saves the unit of work.
        await uow.CompleteAsync();
    }

    private static List<string[]> ReadSheet(string path)
    {
        using var workbook = new XLWorkbook(path);
        // GetFormattedString gives each cell as displayed text, so an empty amount reads as "" and
        // numbers compare as strings.
        return workbook.Worksheet(1).RowsUsed()
            .Select(r => Enumerable.Range(1, 9).Select(c => r.Cell(c).GetFormattedString()).ToArray())
            .ToList();
    }

    [Fact]
    public async Task Csv_and_Excel_exports_write_one_line_per_voucher_row_with_its_Kol_and_Moein_in_the_date_range()
    {
        using var host = new TestHost();
        var books = await MakeBooksAsync(host);
        await AddSanadAsync(host, books, "1", Date(1, 15), NoeSanadEnum.Normal, "آورده نقدی",
            ("101", 1000, 0, null), ("201", 0, 1000, null));
        await AddSanadAsync(host, books, "2", Date(2, 10), NoeSanadEnum.Normal, "انتقال به بانک",
            ("10201", 400, 0, "واریز, به بانک"), ("101", 0, 400, null));
        await AddSanadAsync(host, books, "3", Date(3, 5), NoeSanadEnum.Normal, "بعد از بازه",
            ("101", 50, 0, null), ("201", 0, 50, null));
        // End of 1403/02/31, so voucher 3, dated 1403/03/05, falls outside the range.
        var to = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 2, 31, 23, 59, 59);
        // Voucher 2's first row posts to Tafsili 10201 but is reported under Moein 102 and Kol 1.
        // A row with its own description keeps it, while a row without one takes the voucher's. A
        // zero amount shows as an empty cell.
        var expected = new[]
        {
            new[] { "1", "1403/01/15", "1", "دارایی", "101", "صندوق", "آورده نقدی", "1000", "" },
            new[] { "1", "1403/01/15", "2", "حقوق صاحبان سهام", "201", "سرمایه", "آورده نقدی", "", "1000" },
            new[] { "2", "1403/02/10", "1", "دارایی", "102", "بانک", "واریز, به بانک", "400", "" },
            new[] { "2", "1403/02/10", "1", "دارایی", "101", "صندوق", "انتقال به بانک", "", "400" },
        };
        var service = host.Get<IExcelExportService>();

        var csvPath = await service.ExportToCsvAsync(Path.Combine(_folder, "dafater.csv"), books.CompanyId, books.YearId, books.From, to);

        // The export inserts the range end as _EndDate_14030231 before the extension and returns
        // that path, not the one passed in.
        Assert.Equal(Path.Combine(_folder, "dafater_EndDate_14030231.csv"), csvPath);
        var bytes = File.ReadAllBytes(csvPath);
        // The file opens with the three-byte UTF-8 preamble, which is skipped before decoding.
        Assert.Equal(Encoding.UTF8.GetPreamble(), bytes.Take(3));
        var lines = Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(Header, lines[0]);
        // A value that holds a comma, here voucher 2's row description, is wrapped in double
        // quotes; other values are written as they are.
        Assert.Equal(expected.Select(r => string.Join(",", r.Select(v => v.Contains(',') ? $"\"{v}\"" : v))), lines.Skip(1));

        var xlsxPath = await service.ExportToExcelAsync(Path.Combine(_folder, "dafater.xlsx"), books.CompanyId, books.YearId, books.From, to);

        Assert.Equal(Path.Combine(_folder, "dafater_EndDate_14030231.xlsx"), xlsxPath);
        var sheet = ReadSheet(xlsxPath);
        Assert.Equal(Header.Split(','), sheet[0]);
        // Excel carries the same values as separate cells, without quoting.
        Assert.Equal(expected, sheet.Skip(1));
    }

    /// <summary>
    /// Each case seeds at most one fault over the whole year and expects both exports to throw the
    /// given message.
    /// </summary>
    [Theory]
    [InlineData("unbalanced", "سند 1: سند متوازن نیست.")]
    [InlineData("row on a Kol account", "سند 1: سطح حساب 'Kol' مجاز نیست.")]
    [InlineData("nothing in the range", "هیچ داده‌ای برای بازه تاریخی انتخاب‌شده یافت نشد.")]
    public async Task Csv_and_Excel_exports_refuse_vouchers_the_tax_office_rejects_and_write_no_file(string fault, string message)
    {
        using var host = new TestHost();
        var books = await MakeBooksAsync(host);
        if (fault == "unbalanced")
            await AddSanadAsync(host, books, "1", Date(1, 15), NoeSanadEnum.Normal, "ناتراز", ("101", 500, 0, null), ("201", 0, 400, null));
        if (fault == "row on a Kol account")
        {
            // A Kol account open to posting, as an imported or old tree can hold (the account form refuses it).
            var uow = host.Get<IUnitOfWork>();
            // This account goes through the unit of work rather than IHesabService, so FullPath
            // and LevelDepth are filled in by hand.
            var kol = new Hesab { Code = "3", Title = "کل قابل ثبت", Level = HesabLevel.Kol, CanPost = true, FullPath = "کل قابل ثبت", LevelDepth = 1,
                CompanyId = books.CompanyId, FinancialYearId = books.YearId, CreatedBy = "test", CreatedDate = DateTime.UtcNow };
            await uow.Hesabs.AddAsync(kol);
            await uow.CompleteAsync();
            // Registered in the shared dictionary so that AddSanadAsync can resolve code 3.
            books.Accounts["3"] = kol.Id;
            await AddSanadAsync(host, books, "1", Date(1, 15), NoeSanadEnum.Normal, "ثبت روی کل", ("3", 100, 0, null), ("201", 0, 100, null));
        }

        // In the unbalanced case the voucher has 500 debit against 400 credit. Messages about a
        // voucher start with that voucher's number.
        var csv = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IExcelExportService>()
            .ExportToCsvAsync(Path.Combine(_folder, "dafater.csv"), books.CompanyId, books.YearId, books.From, books.To));
        var excel = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IExcelExportService>()
            .ExportToExcelAsync(Path.Combine(_folder, "dafater.xlsx"), books.CompanyId, books.YearId, books.From, books.To));

        Assert.Contains(message, csv.Message);
        Assert.Contains(message, excel.Message);
        // Neither export left a file, so both checks run before anything is written.
        Assert.Empty(Directory.GetFiles(_folder));
    }

    [Fact]
    public async Task Excel_export_refuses_more_than_1000_rows_while_Csv_writes_them_all()
    {
        using var host = new TestHost();
        var books = await MakeBooksAsync(host);
        // The limit counts the rows read, so one balanced voucher of 1001 rows reaches it.
        var rows = Enumerable.Repeat(("101", 1m, 0m, (string)null), 1000).Append(("201", 0m, 1000m, null)).ToArray();
        // The voucher holds 1000 debits of 1 and one credit of 1000, so it balances and only its
        // row count can fail it.
        await AddSanadAsync(host, books, "1", Date(1, 15), NoeSanadEnum.Normal, "سند بزرگ", rows);

        var excel = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IExcelExportService>()
            .ExportToExcelAsync(Path.Combine(_folder, "dafater.xlsx"), books.CompanyId, books.YearId, books.From, books.To));
        Assert.Equal("تعداد رکوردها بیش از 1000 است. لطفاً از فرمت CSV استفاده کنید.", excel.Message);
        Assert.Empty(Directory.GetFiles(_folder));

        var csvPath = await host.Get<IExcelExportService>()
            .ExportToCsvAsync(Path.Combine(_folder, "dafater.csv"), books.CompanyId, books.YearId, books.From, books.To);
        // One header line plus one line per voucher row.
        Assert.Equal(1 + 1001, File.ReadAllLines(csvPath).Length);
    }

    [Fact]
    public async Task Aggregated_export_gives_one_summary_voucher_per_month_with_one_row_per_Kol_account_plus_the_opening_and_closing()
    {
        using var host = new TestHost();
        var books = await MakeBooksAsync(host);
        // The opening voucher puts 5000 and 3000 on accounts under Kol 1 against 8000 on Kol 2.
        // Farvardin then brings 1000 + 600 debit and 600 credit on Kol 1 and 1000 credit on Kol 2,
        // Ordibehesht brings 200 each way, and the closing voucher moves 300.
        await AddSanadAsync(host, books, "1", Date(1, 1), NoeSanadEnum.Opening, "افتتاحیه",
            ("101", 5000, 0, null), ("10201", 3000, 0, null), ("201", 0, 8000, null));
        await AddSanadAsync(host, books, "2", Date(1, 10), NoeSanadEnum.Normal, "آورده", ("101", 1000, 0, null), ("201", 0, 1000, null));
        await AddSanadAsync(host, books, "3", Date(1, 20), NoeSanadEnum.Normal, "واریز", ("10201", 600, 0, null), ("101", 0, 600, null));
        await AddSanadAsync(host, books, "4", Date(2, 5), NoeSanadEnum.Normal, "آورده", ("101", 200, 0, null), ("201", 0, 200, null));
        await AddSanadAsync(host, books, "5", Date(12, 29), NoeSanadEnum.Closing, "اختتامیه", ("201", 300, 0, null), ("101", 0, 300, null));
        var path = Path.Combine(_folder, "tajmi.xlsx");

        var saved = await host.Get<IExcelExportTajmiServiceNew>().ExportToExcelTajmiAsync(path, books.CompanyId, books.YearId, books.From, books.To);

        // Unlike the detailed exports, this one returns the path it was given.
        Assert.Equal(path, saved);
        var sheet = ReadSheet(saved);
        Assert.Equal(Header.Split(','), sheet[0]);
        // The Moein code and title columns stay empty, because the rows are summed at Kol level.
        string Row(string radif, string date, string kol, string title, string sharh, string bed, string bes) =>
            string.Join("|", radif, date, kol, title, "", "", sharh, bed, bes);
        // Opening and closing vouchers stay separate summaries with their own dates and
        // descriptions. Each month in between gets one summary dated on its last day, and a Kol's
        // debit and credit totals go on separate rows: Kol 1 in Farvardin shows 1600 debit and 600
        // credit, not a net 1000. Summary numbers run from 1 to 4; month 12 gets no monthly
        // summary because its only voucher is the closing one.
        var expected = new[]
        {
            Row("1", "1403/01/01", "1", "دارایی", "سند افتتاحیه", "8000", ""),
            Row("1", "1403/01/01", "2", "حقوق صاحبان سهام", "سند افتتاحیه", "", "8000"),
            Row("2", "1403/01/31", "1", "دارایی", "جمع بدهکار ماه فروردین", "1600", ""),
            Row("2", "1403/01/31", "1", "دارایی", "جمع بستانکار ماه فروردین", "", "600"),
            Row("2", "1403/01/31", "2", "حقوق صاحبان سهام", "جمع بستانکار ماه فروردین", "", "1000"),
            Row("3", "1403/02/31", "1", "دارایی", "جمع بدهکار ماه اردیبهشت", "200", ""),
            Row("3", "1403/02/31", "2", "حقوق صاحبان سهام", "جمع بستانکار ماه اردیبهشت", "", "200"),
            Row("4", "1403/12/29", "1", "دارایی", "سند اختتامیه", "", "300"),
            Row("4", "1403/12/29", "2", "حقوق صاحبان سهام", "سند اختتامیه", "300", ""),
        };
        // Within one summary voucher the order of the Kol rows is the order the rows were read in.
        Assert.Equal(expected.Order(StringComparer.Ordinal), sheet.Skip(1).Select(r => string.Join("|", r)).Order(StringComparer.Ordinal));
    }
}
