/*
 * Runs the three voucher importers against temporary .xlsx and .csv files and checks the vouchers
 * they return. The importers are the two-column one that splits VAT out of a gross amount, the one
 * for another program's row-per-line Excel, and the Moadian invoice one. Each test builds a fresh
 * TestHost, seeds a company, the year 1403 and six accounts through MakeCompanyAsync, and writes
 * its input with WriteFile. Voucher rows are compared as "code debit credit" strings made by Rows
 * and ItemsOf. WriteFile records every path in _files, and Dispose deletes them after the test.
 */
using System.Text;
using ClosedXML.Excel;
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomExceptions;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Tests;

/// <summary>Voucher imports (jobs J14-J16): 2-column Excel/CSV, another program's Excel, Moadian invoices.</summary>
public class ImportTests : IDisposable
{
    /// <summary>
    /// Account codes shared by the seeding and the assertions; KolAsset is seeded as a Kol-level
    /// account with CanPost false, so the other-software test can show a row booked to it being
    /// refused.
    /// </summary>
    private const string Customer = "1101", Supplier = "2101", Vat = "2201", Sales = "4101", Purchase = "5101", KolAsset = "1";
    /// <summary>
    /// Paths of every temporary file WriteFile has made for this test instance; xUnit calls Dispose
    /// after each test, which deletes them.
    /// </summary>
    private readonly List<string> _files = new();

    public void Dispose() => _files.ForEach(File.Delete);

    /// <summary>
    /// For sales the customer is debited the gross and sales and VAT are credited; for purchases,
    /// purchase and VAT are debited and the supplier is credited the gross, so each voucher
    /// balances on its own. The xlsx case covers sales and the csv case covers purchases.
    /// </summary>
    [Theory]
    [InlineData(true, ".xlsx")]
    [InlineData(false, ".csv")]
    public async Task Two_column_import_books_one_balanced_voucher_per_row_with_vat_split_out_of_the_gross(bool isForSales, string extension)
    {
        using var host = new TestHost();
        var (year, accounts) = await MakeCompanyAsync(host);
        // The first row has a description; the second has an empty one and an amount that does not
        // divide evenly by 1.1, so rounding is exercised.
        var file = WriteFile(extension, new[] { "تاریخ", "مبلغ کل", "شرح" },
            new object[] { "1403/05/10", 1100000, "فاکتور مرداد" },
            new object[] { "1403/06/01", 1050, "" });

        var sanads = await host.Get<IExcelToDocumentService>().MakeSanadFromExcel2colWithProgressBarAsync(file,
            new ExcelColumnMapping2col { TarikhSodorColumn = "تاریخ", MablaghKolColumn = "مبلغ کل", SharhSanadColumn = "شرح" },
            new ExcelHesabInfo2col
            {
                hesabBedehkar = accounts[isForSales ? Customer : Purchase],
                hesabBestankar = accounts[isForSales ? Sales : Supplier],
                hesabVat = accounts[Vat],
                vat = 10,
                FinancialYear = year,
                FileType = extension == ".csv" ? ImportFileType.Csv : ImportFileType.Excel
            }, null, isForSales);

        // 1,100,000 = 1,000,000 + 100,000 VAT; 1,050 = 955 + 95 (1050*10/110 = 95.45, rounded)
        var expected = isForSales
            ? new[] { Rows((Customer, 1100000, 0), (Sales, 0, 1000000), (Vat, 0, 100000)), Rows((Customer, 1050, 0), (Sales, 0, 955), (Vat, 0, 95)) }
            : new[] { Rows((Purchase, 1000000, 0), (Vat, 100000, 0), (Supplier, 0, 1100000)), Rows((Purchase, 955, 0), (Vat, 95, 0), (Supplier, 0, 1050)) };
        Assert.Equal(2, sanads.Count);
        // Vouchers are numbered from 000001 in file order, six digits zero-padded.
        Assert.Equal(new[] { "000001", "000002" }, sanads.Select(s => s.ShomareSanad));
        Assert.Equal(new[] { "1403/05/10", "1403/06/01" }, sanads.Select(s => s.TarikhSanadShamsi));
        // Mah is the month of the Shamsi date: 1403/05/10 gives 5 and 1403/06/01 gives 6.
        Assert.Equal(new int?[] { 5, 6 }, sanads.Select(s => s.Mah));
        // An empty description cell comes back as null, not as an empty string.
        Assert.Equal(new[] { "فاکتور مرداد", null }, sanads.Select(s => s.SharhSanad));
        // Comparing one tuple checks status, source and the zero difference (Ekhtelaf) together
        // for every voucher.
        Assert.All(sanads, s => Assert.Equal((VaziatSanadEnum.Movaghat, SanadSourceSystemEnum.Excel, 0m), (s.VaziatSanad, s.SourceSystem, s.Ekhtelaf)));
        // ItemsOf orders rows by Id; before saving, if the ids are all equal, OrderBy is stable
        // and keeps the order the importer added them in.
        Assert.Equal(expected, sanads.Select(ItemsOf));

        // saved as the preview window saves them, they come back whole
        await SaveAsync(host, sanads);
        // ShomareSanad sorts correctly as a string because it is zero-padded, so saved vouchers
        // line up with the expected array.
        var saved = await host.Get<IUnitOfWork>().Sanads.Query().Include(s => s.SanadItems).OrderBy(s => s.ShomareSanad).ToListAsync();
        // The same expected strings apply after the round trip, so saving neither adds, drops nor
        // changes a row.
        Assert.Equal(expected, saved.Select(ItemsOf));
    }

    /// <summary>
    /// 1404/01/05 is a real date past the end of year 1403, and month 13 does not exist; both must
    /// be refused the same way.
    /// </summary>
    [Theory]
    [InlineData("1404/01/05")] // after the year
    [InlineData("1403/13/01")] // not a date
    public async Task Two_column_import_refuses_a_row_dated_outside_the_financial_year(string date)
    {
        using var host = new TestHost();
        var (year, accounts) = await MakeCompanyAsync(host);
        var file = WriteFile(".xlsx", new[] { "تاریخ", "مبلغ" }, new object[] { "1403/12/30", 500 }, new object[] { date, 700 });

        // No VAT account or rate is given; the whole import throws ExcelFileException instead of
        // returning the vouchers it could build.
        var error = await Assert.ThrowsAsync<ExcelFileException>(() => host.Get<IExcelToDocumentService>().MakeSanadFromExcel2colWithProgressBarAsync(file,
            new ExcelColumnMapping2col { TarikhSodorColumn = "تاریخ", MablaghKolColumn = "مبلغ" },
            new ExcelHesabInfo2col { hesabBedehkar = accounts[Customer], hesabBestankar = accounts[Sales], FinancialYear = year }));

        // The message naming the second row's date ties the refusal to that row rather than to the
        // first one.
        Assert.Contains(date, error.Message);
    }

    /// <summary>
    /// Rows sharing a voucher number form one voucher, and rows that cannot be booked are skipped
    /// with a warning rather than failing the import. Warnings count the header as row 1, so the
    /// third data row is row 4.
    /// </summary>
    [Fact]
    public async Task Other_software_import_groups_rows_into_vouchers_by_number_and_reports_rows_it_cannot_book()
    {
        using var host = new TestHost();
        await MakeCompanyAsync(host);
        // Voucher 70 is a balanced sale plus a row with both amounts zero. Voucher 71 is a
        // purchase debit of 300, then two credits of 300 to an unknown code and to the
        // non-postable Kol account, so both credits are dropped.
        var file = WriteFile(".xlsx", new[] { "شماره", "تاریخ", "کد حساب", "شرح", "بدهکار", "بستانکار" },
            new object[] { 70, "1403/02/01", Customer, "فروش نقدی", 500, "" },
            new object[] { 70, "1403/02/01", Sales, "فروش نقدی", "", 500 },
            new object[] { 70, "1403/02/01", Customer, "ردیف خالی", 0, 0 },
            new object[] { 71, "1403/02/02", Purchase, "خرید", 300, "" },
            new object[] { 71, "1403/02/02", "9999", "خرید", "", 300 },
            new object[] { 71, "1403/02/02", KolAsset, "خرید", "", 300 });
        // The importer is given this list of active accounts to match codes against, which is how
        // 9999 comes out as not found.
        var allHesabs = await host.Get<IUnitOfWork>().Hesabs.Query().Where(h => h.IsActive).ToListAsync();
        // Reports stores each report synchronously, so every warning is in Items when the import
        // returns.
        var progress = new Reports();

        var sanads = await host.Get<IExcelToDocumentService>().MakeSanadFromExcelWithProgressBarAsync(file, new ExcelColumnMappingModel
        {
            ShomareSanadColumn = "شماره", TarikhColumn = "تاریخ", CodeHesabColumn = "کد حساب", SharhColumn = "شرح", BedColumn = "بدهکار", BesColumn = "بستانکار"
        }, allHesabs, progress);

        // The file's numbers 70 and 71 are not kept; vouchers are renumbered from 000001.
        Assert.Equal(new[] { "000001", "000002" }, sanads.Select(s => s.ShomareSanad));
        Assert.Equal(new[] { "1403/02/01", "1403/02/02" }, sanads.Select(s => s.TarikhSanadShamsi));
        Assert.Equal(Rows((Customer, 500, 0), (Sales, 0, 500)), ItemsOf(sanads[0]));
        // Only the purchase debit survives, leaving voucher 000002 unbalanced by 300; it is still
        // returned, with a warning.
        Assert.Equal(Rows((Purchase, 300, 0)), ItemsOf(sanads[1]));
        // The third tuple element carries the warning text.
        var warnings = string.Join("\n", progress.Items.Select(p => p.Item3));
        Assert.Contains("ردیف 4: مبلغ بدهکار و بستانکار هر دو صفر است", warnings);
        Assert.Contains("ردیف 6: حساب با کد '9999' یافت نشد", warnings);
        Assert.Contains($"ردیف 7: حساب '{KolAsset} - دارایی‌ها' اجازه ثبت سند ندارد", warnings);
        Assert.Contains("سند شماره 000002 تراز نیست. اختلاف: 300", warnings);
    }

    /// <summary>
    /// One voucher per invoice row: the net amount goes to sales or purchase, VAT goes to the VAT
    /// account, and the gross goes to the customer or supplier.
    /// </summary>
    [Theory]
    [InlineData(".xlsx", true)]
    [InlineData(".csv", false)]
    public async Task Moadian_invoice_list_books_one_voucher_per_invoice(string extension, bool isForSales)
    {
        using var host = new TestHost();
        var (year, accounts) = await MakeCompanyAsync(host);
        const string date = "تاریخ صدور صورت\u200cحساب", net = "مجموع بهای کالا و خدمات صورت\u200cحساب بدون مالیات\u200cها و عوارض (ریال)", vat = "مالیات بر ارزش افزوده";
        // The first invoice's date carries a time, and its net amount has thousands commas and a
        // trailing currency word. The second uses a different thousands separator character and
        // zero VAT. The importer has to reduce each to a plain date or number.
        var file = WriteFile(extension, new[] { "شماره مالیاتی صورت\u200cحساب", date, net, vat, "موضوع صورت\u200cحساب" },
            new object[] { "A111", "1403/07/15 10:30:00", "2,000,000 ریال", "180,000", "اصلی" },
            new object[] { "A112", "1403/08/01", "500٬000", "0", "" });
        var mapping = new MoadyanExcelToSanadColumnMapping { TarikhSodorColumn = date, MablaghWithOutVatColumn = net, MablaghVatColumn = vat, SharhSanadColumn = "موضوع صورت\u200cحساب" };
        var hesabInfo = new ExcelHesabInfo2col
        {
            hesabBedehkar = accounts[isForSales ? Customer : Purchase],
            hesabBestankar = accounts[isForSales ? Sales : Supplier],
            hesabVat = accounts[Vat],
            FinancialYear = year,
            FileType = extension == ".csv" ? ImportFileType.Csv : ImportFileType.Excel
        };

        var sanads = await host.Get<IMoadyanExcelToSanadService>().MakeSanadFromMoadyanExcelWithProgressBarAsync(file, mapping, hesabInfo, null, isForSales);

        Assert.Equal(new[] { "000001", "000002" }, sanads.Select(s => s.ShomareSanad));
        // The time part is dropped from the first date.
        Assert.Equal(new[] { "1403/07/15", "1403/08/01" }, sanads.Select(s => s.TarikhSanadShamsi));
        // ?? "" lets the blank subject come back as either null or empty.
        Assert.Equal(new[] { "اصلی", "" }, sanads.Select(s => s.SharhSanad ?? ""));
        // Gross is net plus VAT: 2,000,000 + 180,000 = 2,180,000. With zero VAT, the second
        // invoice gets two rows and no VAT row.
        Assert.Equal(isForSales
            ? new[] { Rows((Customer, 2180000, 0), (Sales, 0, 2000000), (Vat, 0, 180000)), Rows((Customer, 500000, 0), (Sales, 0, 500000)) }
            : new[] { Rows((Purchase, 2000000, 0), (Vat, 180000, 0), (Supplier, 0, 2180000)), Rows((Purchase, 500000, 0), (Supplier, 0, 500000)) },
            sanads.Select(ItemsOf));

        // an invoice carrying VAT with no VAT account chosen is refused
        hesabInfo.hesabVat = null;
        // The same file is read again with hesabVat cleared, so the first invoice's 180,000 VAT
        // has no account to go to.
        var error = await Assert.ThrowsAsync<ExcelFileException>(() =>
            host.Get<IMoadyanExcelToSanadService>().MakeSanadFromMoadyanExcelWithProgressBarAsync(file, mapping, hesabInfo, null, isForSales));
        Assert.Contains("حساب مالیات بر ارزش افزوده انتخاب نشده است", error.Message);
    }

    /// <summary>
    /// Formats expected rows the same way ItemsOf does; decimal literals without a fraction print
    /// as plain integers, e.g. (Vat, 0, 95) gives "2201 0 95".
    /// </summary>
    private static string[] Rows(params (string code, decimal dr, decimal cr)[] rows) => rows.Select(r => $"{r.code} {r.dr} {r.cr}").ToArray();

    /// <summary>
    /// The 0.## format drops trailing zeros, so a stored 95.00 prints as 95 and matches Rows.
    /// </summary>
    private static string[] ItemsOf(Sanad sanad) =>
        sanad.SanadItems.OrderBy(i => i.Id).Select(i => $"{i.HesabCodeSnapshot} {i.MablaghBedehkar:0.##} {i.MablaghBestankar:0.##}").ToArray();

    /// <summary>
    /// Adds every voucher before a single CompleteAsync, so they are saved together.
    /// </summary>
    private static async Task SaveAsync(TestHost host, IEnumerable<Sanad> sanads)
    {
        var unitOfWork = host.Get<IUnitOfWork>();
        foreach (var sanad in sanads)
            await unitOfWork.Sanads.AddAsync(sanad);
        await unitOfWork.CompleteAsync();
    }

    /// <summary>A company with the year 1403 made current, with a Kol account and postable customer/supplier/VAT/sales/purchase accounts.</summary>
    private static async Task<(FinancialYear year, Dictionary<string, Hesab> accounts)> MakeCompanyAsync(TestHost host)
    {
        // The year is 1403, the year every test date falls inside or, on purpose, outside.
        var (company, year) = await host.AddCompanyWithYearAsync("شرکت واردات", "10101010101", "1403");
        host.AppState.CurrentCompanyId = company.Id;
        host.AppState.CurrentFinancialYearId = year.Id;

        var unitOfWork = host.Get<IUnitOfWork>();
        // KolAsset becomes a non-postable Kol account and the rest postable Moein accounts.
        // FullPath is the title. Keying by Code lets tests pick accounts by the constants.
        var accounts = new[] { (KolAsset, "دارایی‌ها"), (Customer, "مشتریان"), (Supplier, "فروشندگان"), (Vat, "مالیات بر ارزش افزوده"), (Sales, "فروش"), (Purchase, "خرید") }
            .Select(a => new Hesab
            {
                Code = a.Item1, Title = a.Item2, Level = a.Item1 == KolAsset ? HesabLevel.Kol : HesabLevel.Moein, CanPost = a.Item1 != KolAsset,
                CompanyId = company.Id, FinancialYearId = year.Id, FullPath = a.Item2, CreatedBy = "test", CreatedDate = DateTime.Now
            }).ToDictionary(h => h.Code);
        await unitOfWork.Hesabs.AddRangeAsync(accounts.Values);
        await unitOfWork.CompleteAsync();
        return (year, accounts);
    }

    /// <summary>Writes a header row and data rows to a new .xlsx (first sheet) or a UTF-8 comma-separated .csv.</summary>
    private string WriteFile(string extension, string[] headers, params object[][] rows)
    {
        // A Guid in the name keeps tests from sharing a file. The path is recorded before writing,
        // so Dispose deletes it even if writing fails.
        var path = Path.Combine(Path.GetTempPath(), $"lantavia-import-{Guid.NewGuid():N}{extension}");
        _files.Add(path);
        if (extension == ".csv")
        {
            // Every value, headers included, is wrapped in quotes, so embedded commas such as
            // "2,000,000 ریال" stay inside one field.
            var lines = new[] { headers.Cast<object>().ToArray() }.Concat(rows)
                .Select(r => string.Join(",", r.Select(v => $"\"{v}\"")));
            // UTF8Encoding(true) writes a byte-order mark before the Persian text; every line, the
            // last included, ends in CRLF.
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(true));
            return path;
        }
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        // Headers go in row 1 and data from row 2, using ClosedXML's 1-based row and column
        // numbers.
        for (int c = 0; c < headers.Length; c++)
            sheet.Cell(1, c + 1).Value = headers[c];
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 2, c + 1).Value = XLCellValue.FromObject(rows[r][c]);
        workbook.SaveAs(path);
        return path;
    }

    /// <summary>Keeps every progress report (synchronously, unlike Progress&lt;T&gt;).</summary>
    private sealed class Reports : IProgress<(int, string, string, string)>
    {
        public List<(int, string, string, string)> Items { get; } = new();
        public void Report((int, string, string, string) value) => Items.Add(value);
    }
}
