/*
 * Renders a list of four-column trial-balance rows into a landscape A4 PDF at the given path. The
 * constructor only stores the rows, and GeneratePdf does all the work in one pass. It loads the
 * fonts into the instance fields and attaches a page header/footer that carries the company,
 * financial year, level filter and date range. It then writes a header row, one seven-cell row per
 * item and a two-row totals table built from caller-supplied sums, and closes the document. Every
 * cell written by GeneratePdf is built by CreateCell.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.IO;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Reports;
using Lantavia.UI.Helper.Pdf;


namespace Lantavia.UI.Helper.Pdf.TrialBalance
{
    public class TrialBalance4ColPdfDocument
    {
        /// <summary>
        /// Kept as the list passed in and read only inside GeneratePdf, so a null list throws in
        /// the row foreach there, not in the constructor.
        /// </summary>
        private readonly List<TrialBalance4Col> _items;
        
        
        /// <summary>
        /// These stay null until InitializeFonts assigns them from FontManager.LoadFonts, which is
        /// why GeneratePdf calls it before building any cell or the page event.
        /// </summary>
        private BaseFont vazirFont;
        private iTextSharp.text.Font titleFont;
        private iTextSharp.text.Font headerFont;
        private iTextSharp.text.Font normalFont;
        private iTextSharp.text.Font boldFont;

        public TrialBalance4ColPdfDocument(List<TrialBalance4Col> items)
        {
            _items = items;
            
        }

        public void GeneratePdf(
            string filePath,
            decimal totalCurrentBedehkar,
            decimal totalCurrentBestankar,
            decimal totalOpeningBedehkar,
            decimal totalOpeningBestankar,
            long fromDateUnix,
            long toDateUnix,
            string levelFilter,
            MyCompany currentCompany,
            FinancialYear currentFinancialYear)
        {
            // ✅ بارگذاری فونت‌ها
            InitializeFonts();

            // A rotated A4 page is 842×595pt, so with 36pt side margins the content is 770pt wide;
            // the 60pt top margin leaves a taller band above the content than the 40pt bottom one.
            Document document = new Document(PageSize.A4.Rotate(), 36, 36, 60, 40);
            // FileMode.Create replaces any existing file at filePath; the stream is released when
            // document.Close runs.
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(filePath, FileMode.Create));

            // ✅ هدر و فوتر
            writer.PageEvent = new PdfHeaderFooter(vazirFont)
            {
                CurrentCompany = currentCompany,
                CurrentFinancialYear = currentFinancialYear,
                LevelFilter = levelFilter,
                FromDateUnix = fromDateUnix,
                ToDateUnix = toDateUnix,
                Title = "تراز آزمایشی چهار ستونی",
                HeaderFont = new iTextSharp.text.Font(vazirFont, 9, iTextSharp.text.Font.NORMAL)
            };

            // The page event is assigned before Open, so it is already in place when the first
            // page starts.
            document.Open();
            
            // ✅ جدول اصلی 7×N
            PdfPTable table = new PdfPTable(7) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
            // Widths are relative: they sum to 9.3, so at 770pt a 1f column gets about 83pt, a
            // 1.2f column about 99pt and the 2.5f column about 207pt.
            table.SetWidths(new float[] { 1f, 1.2f, 1.2f, 1.2f, 1.2f, 2.5f, 1f });

            // ✅ هدر جدول
            string[] headers = { "کد حساب", "عنوان حساب", "مانده ابتدای دوره - بدهکار", "مانده ابتدای دوره - بستانکار",
                           "گردش طی دوره - بدهکار", "گردش طی دوره - بستانکار", "سطح" };

            // The seven headers follow the same order as the seven cells added per item below; a
            // different count or order would shift every row against its header.
            foreach (var h in headers)
                table.AddCell(CreateCell(h, headerFont, iTextSharp.text.BaseColor.LightGray));

            // ✅ ردیف‌ها
            foreach (var item in _items)
            {
                // Null text columns print as "-", and amounts use "N0", which rounds to whole
                // units with current-culture grouping, e.g. 1234567.89 becomes "1,234,568" under
                // an English culture.
                table.AddCell(CreateCell(item.Code ?? "-", normalFont));
                table.AddCell(CreateCell(item.Title ?? "-", normalFont));
                table.AddCell(CreateCell(item.OpeningBedehkar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.OpeningBestankar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.CurrentPeriodBedehkar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.CurrentPeriodBestankar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.Level ?? "-", normalFont));
            }

            // With an empty item list the table holds only the header row.
            document.Add(table);

            // ✅ جمع‌بندی
            document.Add(new Paragraph("\n", normalFont));

            // At 60% this table is 462pt wide with four equal 115.5pt columns, pushed to the right
            // margin.
            PdfPTable summaryTable = new PdfPTable(4)
            {
                RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                WidthPercentage = 60,
                HorizontalAlignment = Element.ALIGN_RIGHT
            };
            summaryTable.SetWidths(new float[] { 1.5f, 1.5f, 1.5f, 1.5f });

            // The eight cells fill two rows of two label/value pairs: period totals first, then
            // opening totals. The figures are shown as passed in and are not checked against the
            // rows.
            summaryTable.AddCell(CreateCell("جمع گردش بدهکار", boldFont));
            summaryTable.AddCell(CreateCell(totalCurrentBedehkar.ToString("N0"), normalFont));
            summaryTable.AddCell(CreateCell("جمع گردش بستانکار", boldFont));
            summaryTable.AddCell(CreateCell(totalCurrentBestankar.ToString("N0"), normalFont));

            summaryTable.AddCell(CreateCell("جمع مانده بدهکار", boldFont));
            summaryTable.AddCell(CreateCell(totalOpeningBedehkar.ToString("N0"), normalFont));
            summaryTable.AddCell(CreateCell("جمع مانده بستانکار", boldFont));
            summaryTable.AddCell(CreateCell(totalOpeningBestankar.ToString("N0"), normalFont));

            document.Add(summaryTable);

            document.Close();
        }
        
        
        private void InitializeFonts()
        {
            (vazirFont, titleFont, headerFont, normalFont, boldFont) =
                FontManager.LoadFonts("Lantavia.UI.Resources.Fonts.Vazir.ttf");
        }
        private void AddTitle(Document document, iTextSharp.text.Font font, string title)
        {
            PdfPTable titleTable = new PdfPTable(1)
            {
                RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                WidthPercentage = 100
            };

            PdfPCell titleCell = new PdfPCell(new Phrase(title, font))
            {
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = PdfPCell.NO_BORDER,
                PaddingBottom = 5
            };

            titleTable.AddCell(titleCell);
            document.Add(titleTable);
        }

        

      

        /// <summary>
        /// Null text becomes an empty phrase and a null background falls back to white; every cell
        /// is centred both ways with 5pt padding.
        /// </summary>
        private PdfPCell CreateCell(string text, iTextSharp.text.Font font, BaseColor background = null)
        {
            return new PdfPCell(new Phrase(text ?? "", font))
            {
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                Padding = 5,
                BackgroundColor = background ?? BaseColor.White
            };
        }
    }
}
