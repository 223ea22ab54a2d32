namespace Lantavia.Core.Models.Excel
{
    /// <summary>
    /// نماینده یک ردیف داده از اکسل
    /// </summary>
    public class ExcelRowDataModel
    {
        /// <summary>
        /// شماره ردیف در اکسل (برای نمایش خطا)
        /// </summary>
        public int RowIndex { get; set; }

        /// <summary>
        /// تاریخ سند
        /// </summary>
        public string Tarikh { get; set; }

        /// <summary>
        /// شماره سند
        /// </summary>
        public string ShomareSanad { get; set; }

        /// <summary>
        /// شرح
        /// </summary>
        public string Sharh { get; set; }

        /// <summary>
        /// کد حساب
        /// </summary>
        public string CodeHesab { get; set; }

        /// <summary>
        /// مبلغ بدهکار
        /// </summary>
        public decimal? Bed { get; set; }

        /// <summary>
        /// مبلغ بستانکار
        /// </summary>
        public decimal? Bes { get; set; }

        /// <summary>
        /// پیام خطا - برای نمایش در جدول
        /// </summary>
        public string ValidationMessage { get; set; }
    }
}
