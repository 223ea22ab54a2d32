using iTextSharp.text;

namespace Lantavia.Core.Models.pdf
{
    /// <summary>
    /// تنظیمات سند PDF (اندازه صفحه، marginها، جهت)
    /// </summary>
    public class PdfDocumentSettings
    {
        public string FileName { get; set; }

        /// <summary>
        /// اندازه پایه برای محاسبه Pagesize با توجه به جهت (A4 پیش‌فرض)
        /// </summary>
        public Rectangle BasePageSize
        {
            get => _basePageSize;
            set
            {
                _basePageSize = value;
                // Recomputed on every set so Pagesize never lags behind the base size or
                // orientation.
                UpdatePageSize();
            }
        }
        private Rectangle _basePageSize = PageSize.A4;

        /// <summary>
        /// اندازه صفحه محاسبه شده بر اساس جهت (Portrait/Landscape)
        /// </summary>
        public Rectangle Pagesize { get; private set; }

        public PdfPageOrientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                UpdatePageSize();
            }
        }
        private PdfPageOrientation _orientation = PdfPageOrientation.Landscape;

        /// <summary>
        /// Margins are in points, 72 per inch.
        /// </summary>
        public float MarginLeft { get; set; } = 36f;   // ~0.5 inch
        public float MarginRight { get; set; } = 36f;
        public float MarginTop { get; set; } = 60f;    // فضا برای هدر
        public float MarginBottom { get; set; } = 40f;  // فضا برای فوتر/صفحه بندی

        public int SummaryPairsPerRow { get; set; } = 3;   // تعداد جفت‌های label/value در هر سطر خلاصه موجودی

        /// <summary>
        /// سند راست‌چین؟
        /// </summary>
        public bool Rtl { get; set; } = true;

        public PdfDocumentSettings()
        {
            // Field initializers bypass the setters, so Pagesize stays null unless computed here.
            UpdatePageSize();
        }

        private void UpdatePageSize()
        {
            // Portrait uses the base size as is; otherwise Rotate swaps width and height, so
            // default A4 (595x842 points) becomes 842x595.
            Pagesize = Orientation == PdfPageOrientation.Portrait ? BasePageSize : BasePageSize.Rotate();
        }
    }
}
