/*
 * Builds a borderless PdfPTable that sets totals side by side as label/value pairs, pairsPerRow
 * pairs to a row, for placing under a report. Each dictionary entry becomes two cells in
 * enumeration order. Values are shown as whole numbers with group separators, and the last row is
 * padded with empty cells.
 */
#nullable enable
using Font = iTextSharp.text.Font;
using Rectangle = iTextSharp.text.Rectangle;
using FontFactory = iTextSharp.text.FontFactory;
using Phrase = iTextSharp.text.Phrase;
using BaseColor = iTextSharp.text.BaseColor;
using PdfPTable = iTextSharp.text.pdf.PdfPTable;
using PdfPCell = iTextSharp.text.pdf.PdfPCell;
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models.pdf;

namespace Lantavia.UI.Helper.PdfNew
{
    public static class PdfSummaryBuilder
    {
        /// <summary>
        /// جدول خلاصه (جمع جزء) زیر گزارش. خروجی: doc.Add(table) پس از ساخت.
        /// </summary>
        /// <param name="totals">دیکشنری عنوان → مقدار</param>
        /// <param name="labelFont">فونت لیبل</param>
        /// <param name="valueFont">فونت مقادیر</param>
        /// <param name="pairsPerRow">تعداد جفت (لیبل/مقدار) در هر ردیف.</param>
        /// <param name="rtl">جهت راست به چپ (فارسی).</param>
        public static PdfPTable BuildSummaryTable(IDictionary<string, object> totals,
                                                  Font labelFont,
                                                  Font valueFont,
                                                  int pairsPerRow = 2,
                                                  bool rtl = true)
        {
            // A null dictionary gives a table with no cells instead of an exception.
            if (totals == null) totals = new Dictionary<string, object>();
            int totalColumns = pairsPerRow * 2; // هر جفت = label + value
            var table = new PdfPTable(totalColumns)
            {
                RunDirection = rtl ? PdfWriter.RUN_DIRECTION_RTL : PdfWriter.RUN_DIRECTION_LTR,
                WidthPercentage = 90,
                HorizontalAlignment = Element.ALIGN_RIGHT
            };

            // Every column gets the same weight, so all label and value cells are equally wide.
            var widths = new List<float>();
            for (int i = 0; i < pairsPerRow; i++)
            {
                widths.Add(1.5f); // label
                widths.Add(1.5f); // value
            }
            table.SetWidths(widths.ToArray());

            int idx = 0;
            foreach (var kv in totals)
            {
                // A null font falls back to Helvetica, bold for labels, and a null key becomes an
                // empty label.
                var labelCell = new PdfPCell(new Phrase(kv.Key ?? "", labelFont ?? FontFactory.GetFont("Helvetica-Bold", 9)))
                {
                    Border = Rectangle.NO_BORDER,
                    Padding = 5,
                    HorizontalAlignment = Element.ALIGN_RIGHT
                };
                table.AddCell(labelCell);

                var valueCell = new PdfPCell(new Phrase(FormatSummaryValue(kv.Value), valueFont ?? FontFactory.GetFont("Helvetica", 9)))
                {
                    Border = Rectangle.NO_BORDER,
                    Padding = 5,
                    HorizontalAlignment = Element.ALIGN_CENTER
                };
                table.AddCell(valueCell);
                idx++;
            }

            // پر کردن سلول‌های باقیمانده در ردیف آخر
            int cellsAdded = idx * 2; // number of cells added
            int targetRowCapacity = totalColumns;
            // Pads the last row so it is complete, because iTextSharp does not render a partly
            // filled row. With pairsPerRow 2 there are 4 columns, so 3 entries make 6 cells; 6 % 4
            // = 2, and 2 blank cells are added. With 4 entries, 8 % 4 = 0 gives missing = 4, which
            // the upper bound skips.
            int missing = targetRowCapacity - (cellsAdded % targetRowCapacity);
            if (missing > 0 && missing < targetRowCapacity)
            {
                for (int i = 0; i < missing; i++)
                {
                    table.AddCell(new PdfPCell(new Phrase("", valueFont)) { Border = Rectangle.NO_BORDER });
                }
            }

            return table;
        }

        /// <summary>
        /// Numbers are formatted with the current culture's N0 pattern and no decimals, so 1234567m
        /// becomes 1,234,567 under en-US. A double goes through Convert.ToDecimal, which throws
        /// OverflowException for NaN, infinity or values out of decimal range. A float, a short or
        /// any other type falls back to ToString.
        /// </summary>
        private static string FormatSummaryValue(object? v)
        {
            if (v == null) return "";
            if (v is decimal dec) return dec.ToString("N0");
            if (v is double dbl) return Convert.ToDecimal(dbl).ToString("N0");
            if (v is long lon) return lon.ToString("N0");
            if (v is int i) return i.ToString("N0");
            return v.ToString() ?? "";
        }
    }
}
