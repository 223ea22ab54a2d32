using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.UI.Helper.Pdf
{
    /// <summary>
    /// CurrentCompany and CurrentFinancialYear are dereferenced on every page start, so they must
    /// be set before the first page opens.
    /// </summary>
    public class PdfHeaderFooter : PdfPageEventHelper
    {
        // Header
        public long FromDateUnix { get; set; }
        public long ToDateUnix { get; set; }
        public string LevelFilter { get; set; }
        public string Title { get; set; }

        public MyCompany CurrentCompany { get; set; }
        public FinancialYear CurrentFinancialYear { get; set; }
        public string Season { get; set; }

        public BaseFont BaseF { get; }
        public Font HeaderFont { get; set; }
        private Font HeaderFontBold;
        private Font FooterFont;
        private Font FooterSmallFont;

        // Footer template for total pages
        private PdfTemplate totalPageTemplate;

        public PdfHeaderFooter(BaseFont baseFont)
        {
            BaseF = baseFont ?? throw new ArgumentNullException(nameof(baseFont));
            HeaderFont = new Font(BaseF, 9, Font.NORMAL);
            HeaderFontBold = new Font(BaseF, 9, Font.BOLD);
            FooterFont = new Font(BaseF, 7, Font.NORMAL);
            FooterSmallFont = new Font(BaseF, 5, Font.NORMAL);
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            // A single template is shared by every page's footer. It is filled only in
            // OnCloseDocument.
            totalPageTemplate = writer.DirectContent.CreateTemplate(50, 12);
        }

        public override void OnStartPage(PdfWriter writer, Document document)
        {
            base.OnStartPage(writer, document);

            // هدر: سه ستون: راست (نام شرکت)، وسط (عنوان گزارش)، چپ (سال مالی و بازه تاریخ)
            PdfPTable headerTable = new PdfPTable(3)
            {
                RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                WidthPercentage = 100,
                TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin
            };

            // نسبت عرض ستون‌ها: راست 33% / وسط 34% / چپ 33%
            float[] widths = { 33f, 34f, 33f };
            // Relative widths 33/34/33 on the fixed TotalWidth, which WriteSelectedRows needs for
            // absolute placement.
            headerTable.SetWidths(widths);

            // Cell راست (نام شرکت + شماره/کد اقتصادی)
            Paragraph rightPara = new Paragraph()
            {
                Leading = 14f
            };
            rightPara.Add(new Chunk("نام شرکت: ", HeaderFontBold));
            rightPara.Add(new Chunk(CurrentCompany.Name, HeaderFont));
            rightPara.Add(Chunk.Newline);
            rightPara.Add(Chunk.Newline);
            rightPara.Add(new Chunk("شماره اقتصادی: ", HeaderFontBold));
            rightPara.Add(new Chunk(CurrentCompany.Tins, HeaderFont));

            PdfPCell rightCell = new PdfPCell(rightPara)
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_RIGHT,
                PaddingBottom = 20
            };

            // Cell وسط (عنوان گزارش)
            Paragraph centerPara = new Paragraph(Title, HeaderFontBold)
            {
                Alignment = Element.ALIGN_CENTER,
                Leading = 16f
            };

            PdfPCell centerCell = new PdfPCell(centerPara)
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = PdfPCell.ALIGN_MIDDLE,
                PaddingBottom = 10
            };

            // Cell چپ (سال مالی + بازه تاریخ)
            string fromDateText = DateConverter.ConvertUnixToPersianDateAndTimeForiText(FromDateUnix);
            string toDateText = DateConverter.ConvertUnixToPersianDateAndTimeForiText(ToDateUnix);

            Paragraph leftPara = new Paragraph()
            {
                Leading = 14f
            };
            leftPara.Add(new Chunk("سال مالی: ", HeaderFontBold));
            leftPara.Add(new Chunk(CurrentFinancialYear.Title, HeaderFont));
            leftPara.Add(Chunk.Newline);
            leftPara.Add(Chunk.Newline);
            // بازه تاریخ زیر سال مالی با فونت کوچک‌تر برای اینکه برجسته‌تر نباشه
            leftPara.Add(new Chunk($"از تاریخ: {fromDateText}  تا تاریخ: {toDateText}", new Font(BaseF, 8, Font.NORMAL)));

            PdfPCell leftCell = new PdfPCell(leftPara)
            {
                Border = Rectangle.NO_BORDER,
                HorizontalAlignment = Element.ALIGN_LEFT,
                PaddingBottom = 6
            };

            headerTable.AddCell(rightCell);
            headerTable.AddCell(centerCell);
            headerTable.AddCell(leftCell);

            // The header is drawn inside the top margin, with its bottom edge 2pt above the margin
            // line. Example: height 842, TopMargin 100 gives y = 744, and a table 60pt tall tops
            // out at 804. TopMargin must exceed the table height or the header runs off the page.
            float headerTop = document.PageSize.Height - document.TopMargin;
            float y = headerTop + 2f; // نوشتن نزدیک به بالا، با فاصله اندک
            float yEnd = y + headerTable.TotalHeight;
            headerTable.WriteSelectedRows(0, -1, document.LeftMargin, yEnd, writer.DirectContent);

            // خط زیر هدر (با فاصله محدود از دو طرف)
            PdfContentByte cb = writer.DirectContent;
            cb.SetLineWidth(0.5f);
            cb.SetColorStroke(BaseColor.Black);

            // The rule under the header is inset 30pt from each margin and drawn at the table's
            // bottom edge y.
            float leftLimit = document.LeftMargin + 30; // فاصله از چپ
            float rightLimit = document.PageSize.Width - document.RightMargin - 30; // فاصله از راست

            cb.MoveTo(leftLimit, y);
            cb.LineTo(rightLimit, y);
            cb.Stroke();
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            PdfContentByte cb = writer.DirectContent;
            // The footer baseline is 12pt below the bottom-margin line.
            float bottom = document.BottomMargin - 12;

            // استفاده از ColumnText.ShowTextAligned برای قرار دادن عدد صفحه کنار «از...»
            float centerX = document.PageSize.Width / 2;
            string numberText = $"صفحه {writer.PageNumber} از ";
            Phrase phrase = new Phrase(numberText, FooterFont);

            ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, phrase, centerX, bottom, 0, PdfWriter.RUN_DIRECTION_RTL, 0);

            // جایی که placeholder را می‌نویسیم: دقیقا بعد از عبارت
            // برای قرارگیری مناسب، مختصات X را محاسبه می‌کنیم با استفاده از عرض عبارت + تعداد رقم page numbers
            int pageNumber = writer.PageNumber;
            int digits = pageNumber.ToString().Length;
            float spacePerDigit = 3.2f; // تقریبی، بسته به فونت و اندازه
            float spacing = 2.2f;
            // Extra gap for the total digits. Example: on page 12 this is 3.2 + 2×2.2 = 7.6pt.
            float additional = spacePerDigit + digits * spacing;

            // برای بدست آوردن عرض متن عبارت از فونت استفاده می‌کنیم
            float phraseWidth = BaseF.GetWidthPoint(numberText, FooterFont.Size);
            // محل شروع placeholder
            cb.AddTemplate(totalPageTemplate, centerX - (phraseWidth / 2) - additional, bottom);

            // نام نرم‌افزار در سمت چپ footer
            string softwareText = "نرم‌افزار تحریر 09000000000";
            // Left-aligned at the left margin, on the same baseline as the page number.
            ColumnText.ShowTextAligned(cb, Element.ALIGN_LEFT, new Phrase(softwareText, FooterSmallFont),
                document.LeftMargin, bottom, 0, PdfWriter.RUN_DIRECTION_RTL, 0);
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);

            totalPageTemplate.BeginText();
            totalPageTemplate.SetFontAndSize(BaseF, FooterFont.Size);
            // The total is drawn at the template origin, which AddTemplate aligned with the footer
            // baseline.
            totalPageTemplate.SetTextMatrix(0, 0);
            // PageNumber has already advanced past the last page at close, hence the −1.
            totalPageTemplate.ShowText((writer.PageNumber - 1).ToString());
            totalPageTemplate.EndText();
        }
    }
}
