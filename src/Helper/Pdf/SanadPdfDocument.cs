/*
 * Renders one accounting voucher into an A4 PDF: a centered title, a two-column block of voucher
 * details, a numbered table of line items, and a small totals table. GeneratePdf loads the fonts
 * first, since every cell built through CreateCell needs them. It then adds the blocks in reading
 * order. No page event handler is attached, so the title appears once, at the start of the
 * document.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models.DataBase;

using Font = iTextSharp.text.Font;

namespace Lantavia.UI.Helper.Pdf;

/// <summary>
/// سند PDF برای سند حسابداری واحد
/// </summary>
public class SanadPdfDocument
{
    private readonly Sanad _sanad;

    // فونت‌ها
    private BaseFont vazirFont = null!;
    private Font titleFont = null!;
    private Font headerFont = null!;
    private Font normalFont = null!;
    private Font boldFont = null!;


    public SanadPdfDocument(Sanad sanad)
    {
        _sanad = sanad;
    }

    /// <summary>
    /// تولید PDF سند حسابداری
    /// </summary>
    public void GeneratePdf(string filePath)
    {
        InitializeFonts();

        var document = new Document(PageSize.A4, 36, 36, 36, 36);
        var writer = PdfWriter.GetInstance(document, new FileStream(filePath, FileMode.Create));

        document.Open();

        // --- عنوان ---
        AddSanadTitle(document, titleFont);

        // --- اطلاعات اصلی سند ---
        document.Add(new Paragraph("\n", normalFont));

        // Cells fill the two columns row by row, so each label is followed by its value. With
        // right-to-left direction the labels land in the right column.
        var infoTable = new PdfPTable(2) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
        infoTable.AddCell(CreateCell("شماره سند:", boldFont));
        infoTable.AddCell(CreateCell(_sanad.ShomareSanad, normalFont));
        infoTable.AddCell(CreateCell("تاریخ سند:", boldFont));
        infoTable.AddCell(CreateCell(_sanad.TarikhSanadShamsi, normalFont));
        infoTable.AddCell(CreateCell("وضعیت سند:", boldFont));
        infoTable.AddCell(CreateCell(_sanad.VaziatSanad.ToString(), normalFont));
        infoTable.AddCell(CreateCell("شرح سند:", boldFont));
        infoTable.AddCell(CreateCell(_sanad.SharhSanad ?? "-", normalFont));

        document.Add(infoTable);

        // --- جدول ردیف‌های سند ---
        document.Add(new Paragraph("\n", normalFont));

        var table = new PdfPTable(6) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
        // Relative widths sum to 8.1, so the third column gets 2.1/8.1, about 26%. Six headers and
        // six cells per item keep every item on one row.
        table.SetWidths([1.2f, 1.2f, 2.1f, 1f, 2f, 0.6f]);
        string[] headers = ["ردیف", "مسیر حساب", "کد حساب", "شرح ردیف", "بدهکار", "بستانکار"];
        foreach (var h in headers)
            table.AddCell(CreateCell(h, headerFont, BaseColor.LightGray));

        // Numbering starts at 1 and advances after each use, so the third item in SanadItems order
        // prints 3.
        int row = 1;
        foreach (var item in _sanad.SanadItems)
        {
            // An item with no loaded account prints a dash in both the path and code columns
            // instead of failing.
            var hesab = item.Hesab;
            table.AddCell(CreateCell($"{row++}", normalFont));
            table.AddCell(CreateCell(hesab?.FullPath ?? "-", normalFont));
            table.AddCell(CreateCell(hesab?.Code ?? "-", normalFont));
            table.AddCell(CreateCell(item.SharhRadif ?? "-", normalFont));
            // N0 rounds to whole units with the culture's grouping, so 2500000 shows as 2,500,000
            // under a comma culture.
            table.AddCell(CreateCell($"{item.MablaghBedehkar:N0}", normalFont));
            table.AddCell(CreateCell($"{item.MablaghBestankar:N0}", normalFont));
        }

        document.Add(table);

        // --- جدول جمع ---
        document.Add(new Paragraph("\n", normalFont));
        // At 60% width and aligned right, the totals sit under the right side of the item table,
        // where right-to-left rows begin.
        var totalTable = new PdfPTable(3) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 60, HorizontalAlignment = Element.ALIGN_RIGHT };
        totalTable.AddCell(CreateCell("جمع بدهکار", boldFont));
        totalTable.AddCell(CreateCell("جمع بستانکار", boldFont));
        totalTable.AddCell(CreateCell("اختلاف", boldFont));
        totalTable.AddCell(CreateCell(_sanad.JamBedehkar.ToString("N0"), normalFont));
        totalTable.AddCell(CreateCell(_sanad.JamBestankar.ToString("N0"), normalFont));
        // The totals are read from the voucher itself, not summed from the rows above. A nonzero
        // difference gets a pink background.
        totalTable.AddCell(CreateCell(_sanad.Ekhtelaf.ToString("N0"), normalFont, _sanad.Ekhtelaf != 0 ? BaseColor.Pink : BaseColor.White));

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

    /// <summary>
    /// افزودن عنوان به PDF
    /// </summary>
    private void AddSanadTitle(Document document, Font titleFont)
    {
        // A borderless one-column table is used because iTextSharp applies right-to-left direction
        // inside tables, not to a plain Paragraph.
        var table = new PdfPTable(1) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
        var cell = new PdfPCell(new Phrase("سند حسابداری", titleFont))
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
