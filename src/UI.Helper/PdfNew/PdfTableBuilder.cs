/*
 * Turns a sequence of items into a bordered PdfPTable with one header row and then one row per
 * item, laid out from column definitions. The descriptor overload does the work, and the params
 * overload only wraps its columns and fonts in a new descriptor. Column weights come from
 * DetermineColumnWeights. Each cell's text comes from the column's Formatter or DefaultFormatter,
 * and its alignment from ResolveAlignment. CreateCell builds every cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Lantavia.Core.Models.pdf;

namespace Lantavia.UI.Helper.PdfNew
{

    public static class PdfTableBuilder
    {
        /// <summary>
        /// ساخت جدول از هر جنریک (Generic) تعریف شده در PdfTableDescriptor.
        /// این نسخه برای جداول عمومی کاربرد با مدیریت ستون‌ها، فرمت و عرض بسیار مناسب است.
        /// </summary>
        public static PdfPTable BuildTable<T>(IEnumerable<T> items, PdfTableDescriptor<T> descriptor)
        {
            if (descriptor == null) throw new ArgumentNullException(nameof(descriptor));
            // An empty or missing column list is rejected before any table is created.
            if (descriptor.Columns == null || descriptor.Columns.Count == 0)
                throw new ArgumentException("Descriptor must contain at least one column.");

            int colCount = descriptor.Columns.Count;
            var table = new PdfPTable(colCount)
            {
                RunDirection = descriptor.RunDirectionRtl ? PdfWriter.RUN_DIRECTION_RTL : PdfWriter.RUN_DIRECTION_LTR,
                WidthPercentage = 100f
            };

            // محاسبه و ست عرض هوشمند
            float[] widths = DetermineColumnWeights(descriptor.Columns, descriptor.RunDirectionRtl);
            table.SetWidths(widths);

            // هدر
            foreach (var col in descriptor.Columns)
            {
                // Header cells use HeaderFont if set, otherwise BodyFont. They are always centred
                // and wrap according to each column's Wrap flag.
                var headerCell = CreateCell(col.Header, descriptor.HeaderFont ?? descriptor.BodyFont,
                    isHeader: true,
                    background: descriptor.HeaderBackground,
                    padding: descriptor.CellPadding,
                    alignment: Element.ALIGN_CENTER,
                    wrap: col.Wrap);
                table.AddCell(headerCell);
            }

            // ردیف‌داده‌ها
            bool alt = false;
            foreach (var item in items)
            {
                foreach (var col in descriptor.Columns)
                {
                    object? value = null;
                    value = col.ValueSelector(item);
                    // A column Formatter takes precedence. Without one, DefaultFormatter applies
                    // numeric formatting only when the column is marked IsNumeric.
                    string text = col.Formatter != null ? col.Formatter(value) : DefaultFormatter(value, col.IsNumeric);
                    int align = ResolveAlignment(col, descriptor);
                    // The first data row is never shaded. With alternation on, the 2nd, 4th and
                    // later even rows use AlternateRowColor in place of the column's
                    // CellBackground. Otherwise every row uses CellBackground, and CreateCell
                    // turns a null color into white.
                    var cell = CreateCell(
                        text,
                        descriptor.BodyFont,
                        isHeader: false,
                        background: descriptor.EnableAlternateRowColor && alt ? descriptor.AlternateRowColor : col.CellBackground,
                        padding: descriptor.CellPadding,
                        alignment: align,
                        wrap: col.Wrap);
                    table.AddCell(cell);
                }
                alt = !alt;
            }
            return table;
        }


        /// <summary>
        /// ساخت جدول پویا از هر جنریک با استفاده از ستون‌های دلخواه.
        /// </summary>
        public static PdfPTable BuildTable<T>(IEnumerable<T> items, Font? bodyFont, Font? headerFont, params PdfTableColumn<T>[] columns)
        {
            if (columns == null || columns.Length == 0)
                throw new ArgumentException("At least one column is required.");

            var descriptor = new PdfTableDescriptor<T>
            {
                Columns = columns,
                BodyFont = bodyFont,
                HeaderFont = headerFont
            };

            return BuildTable(items, descriptor);
        }
        /// <summary>
        /// Null text becomes empty, a null font falls back to Helvetica 9 and a null background to
        /// white. Every cell gets a full box border, and NoWrap is the inverse of wrap.
        /// </summary>
        private static PdfPCell CreateCell(string? text, Font? font, bool isHeader = false, BaseColor? background = null, float padding = 5f, int alignment = Element.ALIGN_LEFT, bool wrap = true)
        {
            var phrase = new Phrase(text ?? "", font ?? FontFactory.GetFont("Helvetica", 9));
            return new PdfPCell(phrase)
            {
                HorizontalAlignment = alignment,
                VerticalAlignment = Element.ALIGN_MIDDLE,
                Padding = padding,
                BackgroundColor = background ?? BaseColor.White,
                Border = Rectangle.BOX,
                NoWrap = !wrap
            };
        }

        /// <summary>
        /// An explicit column alignment wins, and numeric columns are centred. Other columns align
        /// left under RTL run direction and right under LTR.
        /// </summary>
        private static int ResolveAlignment<T>(PdfTableColumn<T> col, PdfTableDescriptor<T> descriptor)
        {
            if (col.Alignment.HasValue) return col.Alignment.Value;
            if (col.IsNumeric) return Element.ALIGN_CENTER;
            return descriptor.RunDirectionRtl ? Element.ALIGN_LEFT : Element.ALIGN_RIGHT;
        }

        private static string DefaultFormatter(object? value, bool isNumeric)
        {
            if (value == null) return "";
            if (isNumeric)
            {
                if (value is decimal dec) return dec.ToString("N0");
                if (value is double dbl) return Convert.ToDecimal(dbl).ToString("N0");
                if (value is float flt) return Convert.ToDecimal(flt).ToString("N0");
                if (value is long lon) return lon.ToString("N0");
                if (value is int i) return i.ToString("N0");
                // Other values in a numeric column, such as the string "1500", are parsed with the
                // current culture, giving 1,500 under en-US. A value that cannot be parsed falls
                // through to plain ToString.
                if (decimal.TryParse(value.ToString(), out var parsed)) return parsed.ToString("N0");
            }
            return value.ToString() ?? "";
        }

        private static float[] DetermineColumnWeights<T>(IList<PdfTableColumn<T>> columns, bool rtl)
        {
            // اگر کاربر Width دستی داده همونو استفاده کن:
            bool hasManual = columns.Any(c => c.Width > 0f);

            float[] widths = new float[columns.Count];

            // If any column has a Width above zero, columns without one get weight 1, and under
            // RTL the weights are stored in reverse order. For example, widths [3, 0, 1] with rtl
            // become [1, 1, 3]: column 0's 3 goes to index 2, column 1's 1 to index 1 and column
            // 2's 1 to index 0.
            if (hasManual)
            {
                // برعکس ستون‌ها را چید:
                for (int i = 0; i < columns.Count; i++)
                {
                    widths[rtl ? columns.Count - 1 - i : i] = columns[i].Width > 0f ? columns[i].Width : 1f;
                    // مثلا [مبلغ، عنوان] -> [عنوان، مبلغ] با width برعکس
                }
                return widths;
            }
            else
            {
                // ستون هدر را چک کن: اگر متن (برای مثال فارسی یا عنوان یا شرح) دارد، عرض بیشتر بده
                for (int i = 0; i < columns.Count; i++)
                {
                    // Without manual widths, each weight is picked by priority: numeric 1,
                    // title-like header 2.5, header of 12 or more characters 2.0, anything else
                    // 1.2. This branch keeps the columns in their own order.
                    var col = columns[i];
                    if (col.IsNumeric)
                        widths[i] = 1f; // ستون‌های عددی باریک
                    else if (LooksLikeTitle(col.Header))
                        widths[i] = 2.5f; // عنوان
                    else if (col.Header.Length >= 12)
                        widths[i] = 2.0f; // متن بزرگ
                    else
                        widths[i] = 1.2f; // متن متوسط
                }
                return widths;
            }
        }

        private static bool LooksLikeTitle(string header)
        {
            if (string.IsNullOrEmpty(header)) return false;
            // ToLower does not change the Persian keywords. A header counts as title-like if it
            // contains any of them as a substring.
            var lower = header.ToLower();
            string[] keys = { "عنوان", "شرح", "توضیح", "نام", "تفصیل", "حساب" };
            if (keys.Any(k => lower.Contains(k))) return true;
            return false;
        }
    }
}
