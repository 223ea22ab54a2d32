/*
 * Renders a list of accounting vouchers into an A4 PDF as one table, with one row per voucher.
 * GeneratePdf loads the fonts first, because the page header/footer handler and every cell need
 * them. It then attaches that handler with company, fiscal-year and season data before opening the
 * document. Cells come from CreateCell and run right to left, and a nonzero difference is shaded
 * pink.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;

using Font = iTextSharp.text.Font;

namespace Lantavia.UI.Helper.Pdf;

/// <summary>
/// سند PDF برای لیست اسناد حسابداری
/// </summary>
public class SanadListPdfDocument
{
    private readonly List<SanadDisplay> _sanads;

    // فونت‌ها
    private BaseFont vazirFont = null!;
    private Font titleFont = null!;
    private Font headerFont = null!;
    private Font normalFont = null!;
    private Font boldFont = null!;


    public SanadListPdfDocument(List<SanadDisplay> sanads)
    {
        _sanads = sanads;
    }

    /// <summary>
    /// تولید PDF لیست اسناد
    /// </summary>
    public void GeneratePdf(string filePath, MyCompany currentCompany,
        FinancialYear currentFinancialYear, string season)
    {
        InitializeFonts();

        var document = new Document(PageSize.A4, 36, 36, 60, 40); //خیلی مهم
        var writer = PdfWriter.GetInstance(document, new FileStream(filePath, FileMode.Create));
        // The handler is set before Open so it also gets the first page's events. Its date range
        // is the whole fiscal year rather than a span the caller picks.
        writer.PageEvent = new PdfHeaderFooter(vazirFont)
        {
            CurrentCompany = currentCompany,
            CurrentFinancialYear = currentFinancialYear,
            FromDateUnix = currentFinancialYear.StartDateUnix,
            ToDateUnix = currentFinancialYear.EndDateUnix,
            Season = season,
            Title = "لیست اسناد حسابداری",
            HeaderFont = new Font(vazirFont, 9)
        };

        document.Open();

        document.Add(new Paragraph("\n", normalFont));

        // --- جدول اسناد ---
        var table = new PdfPTable(7) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
        // Widths are relative and sum to 9.4, so the description column gets 2.5/9.4, about 27% of
        // the row. With right-to-left direction the first header sits at the right edge.
        table.SetWidths([1f, 1.5f, 1f, 2.5f, 1.2f, 1.2f, 1f]);

        string[] headers = ["شماره سند", "تاریخ", "ساعت", "شرح", "جمع بدهکار", "جمع بستانکار", "اختلاف"];
        foreach (var h in headers)
            table.AddCell(CreateCell(h, headerFont, BaseColor.LightGray));

        // Each pass adds exactly seven cells, which matches the column count, so every voucher
        // fills one row. An empty list leaves only the header row.
        foreach (var s in _sanads)
        {
            table.AddCell(CreateCell(s.ShomareSanad, normalFont));
            table.AddCell(CreateCell(s.TarikhShamsi, normalFont));
            table.AddCell(CreateCell(s.HourSand, normalFont));
            table.AddCell(CreateCell(s.SharhSanad ?? "-", normalFont));
            table.AddCell(CreateCell(s.JamBedehkar.ToString("N0"), normalFont));
            table.AddCell(CreateCell(s.JamBestankar.ToString("N0"), normalFont));
            // N0 rounds to whole units with the culture's grouping, so 1234567.6 shows as
            // 1,234,568 under a comma culture. Any nonzero difference, positive or negative, turns
            // pink.
            table.AddCell(CreateCell(s.Ekhtelaf.ToString("N0"), normalFont,
                s.Ekhtelaf != 0 ? BaseColor.Pink : BaseColor.White));
        }

        document.Add(table);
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

    /// <summary>
    /// افزودن عنوان به PDF
    /// </summary>
    private void AddTitle(Document document, Font font, string title)
    {
        // The title goes in a borderless one-column table because iTextSharp applies right-to-left
        // direction inside tables, not to a plain Paragraph.
        var table = new PdfPTable(1)
        {
            RunDirection = PdfWriter.RUN_DIRECTION_RTL,
            WidthPercentage = 100
        };

        var cell = new PdfPCell(new Phrase(title, font))
        {
            HorizontalAlignment = Element.ALIGN_CENTER,
            Border = 0,
            PaddingBottom = 5
        };

        table.AddCell(cell);
        document.Add(table);
    }

    /// <summary>
    /// ایجاد سلول جدول
    /// </summary>
    private PdfPCell CreateCell(string? text, Font font, BaseColor? background = null)
    {
        // Null text becomes an empty cell and a missing background falls back to white, so callers
        // can pass nullable values straight in.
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
