using System;
using iTextSharp.text;

namespace Lantavia.Core.Models.pdf
{
    /// <summary>
    /// ستون جدول سند PDF
    /// </summary>
    public class PdfTableColumn<T>
    {
        /// <summary>عنوان و پراپرتی نمایشی ستون (Header)</summary>
        public string Header { get; set; }

        /// <summary>سلکتور مقدار سلول</summary>
        public Func<T, object> ValueSelector { get; set; }

        /// <summary>عرض ستون (نسبی)، یا صفر صورتی که بخواهید خودکار محاسبه شود </summary>
        public float Width { get; set; } = 0;

        /// <summary>آیا ستون عددی است (برای تراز و فرمت/استفاده ازمنطق های سلولی)؟ </summary>
        public bool IsNumeric { get; set; } = false;

        public Func<object, string> Formatter { get; set; } = null;

        /// <summary>تنظیم تراز خاص ستون</summary>
        public int? Alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

        private int? _alignment = null;

        /// <summary>Allow wrapping for this cell (or clip)</summary>
        public bool Wrap { get; set; } = true;

        // per-cell background color for this column
        public BaseColor CellBackground { get; set; } = null;

        public PdfTableColumn(string header, Func<T, object> selector)
        {
            Header = header ?? "";
            ValueSelector = selector ?? (x => null);
        }
    }
}
