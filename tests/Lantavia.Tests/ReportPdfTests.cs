using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.pdf;
using Lantavia.Core.Models.Reports;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper.Pdf;
using Lantavia.UI.Helper.PdfNew;

namespace Lantavia.Tests;

/// <summary>
/// The report PDFs (trial balance, profit and loss, balances letter, account ledger) are made by the program's
/// PdfServices + PdfBuilder (WPF: save dialog, shell open). What they stand on is in the library: FontManager,
/// PdfHeaderFooter, PdfTableBuilder and PdfSummaryBuilder. These tests drive those pieces the way PdfBuilder.GeneratePdf does.
/// </summary>
public class ReportPdfTests
{
    private const string FontResource = "Lantavia.UI.Resources.Fonts.Vazir.ttf"; // as PdfBuilder.InitializeFonts

    /// <summary>
    /// Cells can be null or hold no phrase; both are skipped, so the result is a flat list of texts
    /// that Contains can search.
    /// </summary>
    private static string[] CellTexts(PdfPTable table) =>
        table.Rows.SelectMany(r => r.GetCells()).Where(c => c?.Phrase != null).Select(c => c.Phrase.Content).ToArray();

    /// <summary>What a content stream holds for this text in the embedded Vazir (Identity-H: two-byte glyph ids), shown as the PDF pieces show it.</summary>
    internal static string Glyphs(string text)
    {
        // Only the base font is used. It must be the same embedded font the pieces draw with, or
        // the glyph ids would not match.
        var (font, _, _, _, _) = FontManager.LoadFonts(FontResource);
        var document = new Document();
        // The writer needs a document that is open before it can make a template. Stream.Null
        // throws the output away, since only the template's content stream is read.
        var writer = PdfWriter.GetInstance(document, Stream.Null);
        document.Open();
        // The template's size has no effect on its content stream; it only has to exist.
        var template = writer.DirectContent.CreateTemplate(1, 1);
        template.BeginText();
        // The size only shows up in the Tf operator, which the slice below cuts off.
        template.SetFontAndSize(font, 7);
        template.ShowText(text);
        template.EndText();
        // Latin1 maps every byte to one char, so the two-byte glyph ids come through unchanged and
        // compare byte for byte with other streams read the same way.
        var content = System.Text.Encoding.Latin1.GetString(template.ToPdf(writer));
        // The span between the first '(' and the last ")Tj" is the literal string of the single
        // ShowText above, as it is stored.
        return content[(content.IndexOf('(') + 1)..content.LastIndexOf(")Tj")];
    }

    /// <summary>The content of the template that the first page's footer draws after "صفحه 1 از" (the page total).</summary>
    internal static string FooterTotal(PdfReader reader)
    {
        // Single() below requires page 1 to use exactly one XObject; a second one makes it throw.
        var xobjects = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
        // GetPdfObject resolves the indirect reference to the stream itself.
        var template = (PrStream)PdfReader.GetPdfObject(xobjects.Get(xobjects.Keys.Cast<PdfName>().Single()));
        return System.Text.Encoding.Latin1.GetString(PdfReader.GetStreamBytes(template));
    }

    [Fact]
    public void TrialBalance6ColPdf_RendersEveryRowOverSeveralPages_WithHeaderFooterAndTotals()
    {
        // 60 rows are enough to run past one page, and codes run 1001 to 1060.
        var items = Enumerable.Range(1, 60).Select(i => new TrialBalance6Col
        {
            Code = $"1{i:000}", Title = $"حساب {i}", Level = "تفصیلی",
            OpeningBedehkar = 1000, CurrentPeriodBedehkar = i * 1000, CurrentPeriodBestankar = 500
        }).ToList();

        // With two totals and two pairs per row, the summary fills exactly one row.
        var settings = new PdfDocumentSettings { FileName = "تراز-شش-ستونی", SummaryPairsPerRow = 2 };
        var summary = new Dictionary<string, object>
        {
            { "جمع مانده پایان بدهکار", items.Sum(r => r.ClosingBedehkar) },
            { "جمع مانده پایان بستانکار", items.Sum(r => r.ClosingBestankar) },
        };
        var columns = new[]
        {
            new PdfTableColumn<TrialBalance6Col>("کد حساب", x => x.Code) { Alignment = 1 },
            new PdfTableColumn<TrialBalance6Col>("عنوان حساب", x => x.Title) { Width = 2.4f, Alignment = 1 },
            new PdfTableColumn<TrialBalance6Col>("مانده پایان بدهکار", x => x.ClosingBedehkar) { IsNumeric = true },
            new PdfTableColumn<TrialBalance6Col>("مانده پایان بستانکار", x => x.ClosingBestankar) { IsNumeric = true }
        };

        // the document as PdfBuilder.GeneratePdf
        var path = Path.Combine(Path.GetTempPath(), $"lantavia-tb6-{Guid.NewGuid():N}.pdf");
        try
        {
            // LoadFonts returns its fonts by position: base, an unused one, header, normal, bold.
            var (baseFont, _, headerFont, normalFont, boldFont) = FontManager.LoadFonts(FontResource);
            var document = new Document(settings.Pagesize, settings.MarginLeft, settings.MarginRight, settings.MarginTop, settings.MarginBottom);
            var writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            // The page event is set before Open so it also fires for the opening of the document
            // and for its first page.
            writer.PageEvent = new PdfHeaderFooter(baseFont)
            {
                Title = "تراز آزمایشی شش ستونی",
                CurrentCompany = new MyCompany { Name = "شرکت نمونه", Tins = "411111111111" },
                CurrentFinancialYear = new FinancialYear { Title = "سال 1404" },
                FromDateUnix = 1742416200000, ToDateUnix = 1773952199000,
                LevelFilter = "All",
                HeaderFont = headerFont
            };
            document.Open();
            document.Add(new Paragraph("\n", normalFont));
            var table = PdfTableBuilder.BuildTable(items, normalFont, headerFont, columns);
            document.Add(table);
            document.Add(new Paragraph("\n", normalFont));
            var summaryTable = PdfSummaryBuilder.BuildSummaryTable(summary, boldFont, normalFont, settings.SummaryPairsPerRow, settings.Rtl);
            document.Add(summaryTable);
            // The page total is known only once every page exists, so the footer is checked after
            // Close, when the file is also complete.
            document.Close();

            // header row + one row per account
            Assert.Equal(1 + items.Count, table.Rows.Count);
            var texts = CellTexts(table);
            Assert.Contains("عنوان حساب", texts);
            Assert.Contains("1060", texts);
            Assert.Contains(items[59].ClosingBedehkar.ToString("N0"), texts); // 1000 + 60000 - 500

            // the two totals in one row
            Assert.Single(summaryTable.Rows);
            var totals = CellTexts(summaryTable);
            Assert.Contains("جمع مانده پایان بدهکار", totals);
            Assert.Contains(items.Sum(r => r.ClosingBedehkar).ToString("N0"), totals);

            var bytes = File.ReadAllBytes(path);
            Assert.Equal("%PDF-", System.Text.Encoding.ASCII.GetString(bytes, 0, 5));
            var reader = new PdfReader(bytes);
            // More than one page keeps the total from also matching page 1's own number. For
            // example, with 3 pages the footer must hold "3" where the page number is "1".
            Assert.True(reader.NumberOfPages > 1, $"60 rows should need more than one page, got {reader.NumberOfPages}");
            // The total is searched for in the form the stream holds it: its glyphs inside
            // "(...)Tj".
            Assert.Contains($"({Glyphs(reader.NumberOfPages.ToString())})Tj", FooterTotal(reader), StringComparison.Ordinal);
            reader.Close();
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void SummaryTable_PadsTheLastRow_SoTheBalancesLetterTotalsAreNotDropped()
    {
        // مانده‌نامه: two totals in a table of three label/value pairs (PdfServices.CreateAccountBalancesPdf).
        // iText draws only complete rows: without the padding both totals would vanish.
        var (_, _, _, normalFont, boldFont) = FontManager.LoadFonts(FontResource);
        // Two entries with three pairs per row fill only two thirds of a row.
        var totals = new Dictionary<string, object> { { "جمع  بدهکار", 2500m }, { "جمع  بستانکار", 1500m } };

        var table = PdfSummaryBuilder.BuildSummaryTable(totals, boldFont, normalFont, pairsPerRow: 3, rtl: true);

        // Padding completes the one row instead of adding another.
        Assert.Single(table.Rows);
        var texts = CellTexts(table);
        Assert.Contains("جمع  بدهکار", texts);
        Assert.Contains(2500m.ToString("N0"), texts);
        Assert.Contains(1500m.ToString("N0"), texts);
    }

    [Fact]
    public void LedgerTable_KeepsBalanceTypeTextInItsNumericColumn_AndSizesColumnsRightToLeft()
    {
        // account ledger (گردش حساب) columns as PdfServices.CreateGardashHasabPdf without the opposite-account columns
        var rows = new List<GardashHasabDisplay>
        {
            new() { SharhSanad = "مانده اول دوره", Balance = 700, BalanceType = "بدهکار" },
            new() { Id = 5, ShomareSanad = "12", TarikhSanadShamsi = "1404/02/01", SharhSanad = "فروش", MablaghBestankar = 1200, Balance = 500, BalanceType = "بستانکار" },
        };
        var columns = new[]
        {
            new PdfTableColumn<GardashHasabDisplay>("شماره سند", x => x.ShomareSanad) { Alignment = 1 },
            new PdfTableColumn<GardashHasabDisplay>("تاریخ سند", x => x.TarikhSanadShamsi) { Alignment = 1 },
            new PdfTableColumn<GardashHasabDisplay>("شرح سند", x => x.SharhSanad) { Width = 2.0f, Alignment = 1 },
            new PdfTableColumn<GardashHasabDisplay>(" بدهکار", x => x.MablaghBedehkar) { Width = 1.2f, IsNumeric = true },
            new PdfTableColumn<GardashHasabDisplay>(" بستانکار", x => x.MablaghBestankar) { Width = 1.2f, IsNumeric = true },
            new PdfTableColumn<GardashHasabDisplay>("مانده", x => x.Balance) { Width = 1.2f, IsNumeric = true },
            new PdfTableColumn<GardashHasabDisplay>("نوع مانده", x => x.BalanceType) { Width = 1.2f, IsNumeric = true },
        };

        // Null fonts are passed because only the cell texts and widths are checked.
        var table = PdfTableBuilder.BuildTable(rows, null, null, columns);

        var texts = CellTexts(table);
        Assert.Contains("بستانکار", texts);          // text in a numeric column is kept as is
        Assert.Contains(1200m.ToString("N0"), texts);
        Assert.Contains("مانده اول دوره", texts);
        // RTL table: iText lays widths out from the left, so the wide description (3rd column) must get the 3rd width from the right
        table.TotalWidth = 100f;
        var widths = table.AbsoluteWidths;
        // There are 7 columns, and the third from the right is index 7 - 1 - 2 = 4 from the left.
        // Its relative width of 2.0 is the largest; the others are 1.2 or the default.
        Assert.Equal(widths.Max(), widths[columns.Length - 1 - 2]);
    }

    [Fact]
    public void PdfPieces_RejectAMissingFontAndNoColumns()
    {
        // Only the message is fixed, not the exception type.
        var ex = Assert.ThrowsAny<Exception>(() => FontManager.LoadFonts("Lantavia.UI.Resources.Fonts.Missing.ttf"));
        Assert.Contains("فایل فونت پیدا نشد", ex.Message);
        // No columns are given, and that alone must throw, even though the item list is also
        // empty.
        Assert.Throws<ArgumentException>(() => PdfTableBuilder.BuildTable(new List<TrialBalance6Col>(), null, null));
    }
}
