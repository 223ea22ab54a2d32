/*
 * Renders a two-column trial balance into a landscape A4 PDF: one row per account with its final
 * debit and credit, then a small totals table. The totals, date range and level filter come from
 * the caller and print as given; none are recomputed from the rows. Fonts load before the page
 * header/footer handler is attached, since that handler is built from the Vazir base font.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Reports;

using Font = iTextSharp.text.Font;

namespace Lantavia.UI.Helper.Pdf.TrialBalance;

/// <summary>
/// PDF تراز آزمایشی دو ستونی
/// </summary>
public class TrialBalance2ColPdfDocument
{
    private readonly List<TrialBalance2Col> _items;

    // فونت‌ها
    private BaseFont vazirFont = null!;
    private Font titleFont = null!;
    private Font headerFont = null!;
    private Font normalFont = null!;
    private Font boldFont = null!;


    public TrialBalance2ColPdfDocument(List<TrialBalance2Col> items)
    {
        _items = items;
    }

    public void GeneratePdf(string filePath, decimal totalBedehkar, decimal totalBestankar, 
        long fromDateUnix, long toDateUnix, string levelFilter,
        MyCompany currentCompany, FinancialYear currentFinancialYear)
    {
        InitializeFonts();

        // Rotate turns A4 to landscape, which gives the table about 842 points of page width
        // instead of 595.
        var document = new Document(PageSize.A4.Rotate(), 36f, 36f, 60f, 40f);
        var writer = PdfWriter.GetInstance(document, new FileStream(filePath, FileMode.Create));
        // The handler is set before Open so it also gets the first page's events. The level filter
        // and date range reach the output only through it.
        writer.PageEvent = new PdfHeaderFooter(vazirFont)
        {
            CurrentCompany = currentCompany,
            CurrentFinancialYear = currentFinancialYear,
            LevelFilter = levelFilter,
            FromDateUnix = fromDateUnix,
            ToDateUnix = toDateUnix,
            Title = "تراز آزمایشی دو ستونی",
            HeaderFont = new Font(vazirFont, 9)
        };

        document.Open();
        document.Add(new Paragraph("\n", normalFont));

        // --- جدول داده‌ها ---
        var table = new PdfPTable(5) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
        // Relative widths sum to 8.0, so the fourth column takes 3/8 of the row and each of the
        // others 1/8 to 1.5/8.
        table.SetWidths([1f, 1.5f, 1.5f, 3.0f, 1f]);
        string[] headers = ["کد حساب", "عنوان حساب", "بدهکار", "بستانکار", "سطح"];
        foreach (var h in headers)
            table.AddCell(CreateCell(h, headerFont, BaseColor.LightGray));

        // Each account adds five cells, matching the column count. A null code, title or level
        // prints as a dash.
        foreach (var row in _items)
        {
            table.AddCell(CreateCell(row.Code ?? "-", normalFont));
            table.AddCell(CreateCell(row.Title ?? "-", normalFont));
            // N0 gives whole units with the culture's grouping, so 7500000 shows as 7,500,000
            // under a comma culture.
            table.AddCell(CreateCell(row.FinalBedehkar.ToString("N0"), normalFont));
            table.AddCell(CreateCell(row.FinalBestankar.ToString("N0"), normalFont));
            table.AddCell(CreateCell(row.Level ?? "-", normalFont));
        }

        document.Add(table);

        // --- جدول جمع ---
        document.Add(new Paragraph("\n", normalFont));
        // Two columns at 40% width, aligned right, so each label sits beside its total: debit on
        // the first row, credit on the second.
        var totalTable = new PdfPTable(2) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 40, HorizontalAlignment = Element.ALIGN_RIGHT };
        totalTable.AddCell(CreateCell("جمع بدهکار", boldFont));
        totalTable.AddCell(CreateCell(totalBedehkar.ToString("N0"), normalFont));
        totalTable.AddCell(CreateCell("جمع بستانکار", boldFont));
        totalTable.AddCell(CreateCell(totalBestankar.ToString("N0"), normalFont));

        document.Add(totalTable);

        document.Close();
    }

    #region توابع کمکی

    /// <summary>
    /// بارگذاری فونت‌ها → حتماً Embedded هستند چون داخل assembly قرار دارند
    /// </summary>
    private void InitializeFonts()
    {
        (vazirFont, titleFont, headerFont, normalFont, boldFont) = FontManager.LoadFonts("Lantavia.UI.Resources.Fonts.Vazir.ttf");
    }

    private void AddTitle(Document document, Font font, string title)
    {
        // The title goes in a borderless one-column table because iTextSharp applies right-to-left
        // direction inside tables, not to a plain Paragraph.
        var table = new PdfPTable(1)
        {
            RunDirection = PdfWriter.RUN_DIRECTION_RTL,
            WidthPercentage = 100
        };
        PdfPCell cell = new PdfPCell(new Phrase(title, font))
        {
            HorizontalAlignment = Element.ALIGN_CENTER,
            Border = 0,
            PaddingBottom = 5
        };
        table.AddCell(cell);
        document.Add(table);
    }

    private PdfPCell CreateCell(string? text, Font font, BaseColor? background = null)
    {
        // Null text becomes an empty cell, and a null background falls back to white.
        return new PdfPCell(new Phrase(text ?? "", font))
        {
            HorizontalAlignment = Element.ALIGN_CENTER,
            VerticalAlignment = Element.ALIGN_MIDDLE,
            Padding = 5,
            BackgroundColor = background ?? BaseColor.White
        };
    }

    #endregion
}
