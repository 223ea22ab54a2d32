/*
 * Renders a list of six-column trial-balance rows into a landscape A4 PDF at the given path.
 * GeneratePdf loads the fonts into the instance fields and attaches a page header/footer with the
 * company, financial year, level filter and date range. It adds a spacer line, then a nine-column
 * table with a header row and one row per item, followed by a six-column totals table filled from
 * caller-supplied opening, period and closing sums. The constructor only keeps the rows, and
 * CreateCell builds every cell GeneratePdf writes.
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
    public class TrialBalance6ColPdfDocument
    {
        /// <summary>
        /// Stored as given and first used in GeneratePdf's row loop, where a null list would throw.
        /// </summary>
        private readonly List<TrialBalance6Col> _items;
        
        
        /// <summary>
        /// Null until InitializeFonts runs, so GeneratePdf has to call it before any cell, spacer
        /// paragraph or header font is created.
        /// </summary>
        private BaseFont vazirFont;
        private iTextSharp.text.Font titleFont;
        private iTextSharp.text.Font headerFont;
        private iTextSharp.text.Font normalFont;
        private iTextSharp.text.Font boldFont;

        public TrialBalance6ColPdfDocument(List<TrialBalance6Col> items)
        {
            _items = items;
           
        }

        public void GeneratePdf(
            string filePath,
            decimal totalOpeningBedehkar,
            decimal totalOpeningBestankar,
            decimal totalCurrentBedehkar,
            decimal totalCurrentBestankar,
            decimal totalClosingBedehkar,
            decimal totalClosingBestankar,
            long fromDateUnix,
            long toDateUnix,
            string levelFilter,
            MyCompany currentCompany,
            FinancialYear currentFinancialYear)
        {
            InitializeFonts();
            
            // Landscape A4 gives an 842pt page; minus two 36pt side margins the tables get 770pt,
            // and the top margin is 20pt larger than the bottom one.
            var document = new Document(PageSize.A4.Rotate(), 36, 36, 60, 40);
            // Any existing file at filePath is overwritten, and the stream is closed together with
            // the document at the end.
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(filePath, FileMode.Create));
            writer.PageEvent = new PdfHeaderFooter(vazirFont)
            {
                CurrentCompany = currentCompany,
                CurrentFinancialYear = currentFinancialYear,
                LevelFilter = levelFilter,
                FromDateUnix = fromDateUnix,
                ToDateUnix = toDateUnix,
                Title = "تراز آزمایشی شش ستونی",
                HeaderFont = new iTextSharp.text.Font(vazirFont, 9, iTextSharp.text.Font.NORMAL)
            };

            // The page event is set before Open, so it is already attached when the first page
            // begins.
            document.Open();

            // ✅ اضافه کردن فاصله تا هدر فیزیکی دیده نشه
            document.Add(new Paragraph("\n", normalFont));

            // ✅ جدول اصلی
            var table = new PdfPTable(9)
            {
                RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                WidthPercentage = 100
            };
            // The relative widths sum to 11.7, so on 770pt a 1.2f column is about 79pt, a 1.0f
            // column about 66pt and the 2.5f column about 165pt.
            table.SetWidths(new float[] { 1.2f, 1.2f, 1.2f, 1.2f, 1.2f, 1.2f, 1.0f, 2.5f, 1.0f });

            // The order here (code, title, level, then opening, period and closing amounts) is the
            // order of the nine cells each item adds; the two must change together.
            string[] headers =
            {
                "کد حساب", "عنوان حساب", "سطح",
                "مانده ابتدای بدهکار", "مانده ابتدای بستانکار",
                "گردش بدهکار", "گردش بستانکار",
                "مانده پایان بدهکار", "مانده پایان بستانکار"
            };

            foreach (var h in headers)
                table.AddCell(CreateCell(h, headerFont, BaseColor.LightGray));

            foreach (var item in _items)
            {
                // Missing code, title or level prints as "-"; amounts are "N0" whole numbers, so
                // 2500.5 shows as "2,501" under an English culture.
                table.AddCell(CreateCell(item.Code ?? "-", normalFont));
                table.AddCell(CreateCell(item.Title ?? "-", normalFont));
                table.AddCell(CreateCell(item.Level ?? "-", normalFont));
                table.AddCell(CreateCell(item.OpeningBedehkar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.OpeningBestankar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.CurrentPeriodBedehkar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.CurrentPeriodBestankar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.ClosingBedehkar.ToString("N0"), normalFont));
                table.AddCell(CreateCell(item.ClosingBestankar.ToString("N0"), normalFont));
            }

            // An empty item list still produces the header row.
            document.Add(table);
            
            // ✅ بخش جمع‌بندی
            document.Add(new Paragraph("\n", normalFont));

            // The table is 80% of 770pt, which is 616pt, split into six columns of about 103pt and
            // aligned to the right margin.
            var summaryTable = new PdfPTable(6)
            {
                RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                WidthPercentage = 80,
                HorizontalAlignment = Element.ALIGN_RIGHT
            };
            summaryTable.SetWidths(new float[] { 1.5f, 1.5f, 1.5f, 1.5f, 1.5f, 1.5f });

            // Twelve cells in a six-column table make two rows: the first holds the opening debit,
            // opening credit and period debit pairs, and the second holds the period credit,
            // closing debit and closing credit pairs. The values are printed as passed, not
            // recalculated from the items.
            summaryTable.AddCell(CreateCell("جمع مانده ابتدای بدهکار", boldFont));
            summaryTable.AddCell(CreateCell(totalOpeningBedehkar.ToString("N0"), normalFont));
            summaryTable.AddCell(CreateCell("جمع مانده ابتدای بستانکار", boldFont));
            summaryTable.AddCell(CreateCell(totalOpeningBestankar.ToString("N0"), normalFont));

            summaryTable.AddCell(CreateCell("جمع گردش بدهکار", boldFont));
            summaryTable.AddCell(CreateCell(totalCurrentBedehkar.ToString("N0"), normalFont));
            summaryTable.AddCell(CreateCell("جمع گردش بستانکار", boldFont));
            summaryTable.AddCell(CreateCell(totalCurrentBestankar.ToString("N0"), normalFont));

            summaryTable.AddCell(CreateCell("جمع مانده پایان بدهکار", boldFont));
            summaryTable.AddCell(CreateCell(totalClosingBedehkar.ToString("N0"), normalFont));
            summaryTable.AddCell(CreateCell("جمع مانده پایان بستانکار", boldFont));
            summaryTable.AddCell(CreateCell(totalClosingBestankar.ToString("N0"), normalFont));

            document.Add(summaryTable);
            // Close finishes the last page and writes the file out; nothing is written to the path
            // if an exception occurs before this point.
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
        /// A null text gives an empty phrase and a null background gives white; cells are centred
        /// horizontally and vertically with 5pt padding.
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
