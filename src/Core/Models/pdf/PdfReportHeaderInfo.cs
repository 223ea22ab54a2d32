using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Models.pdf
{
    /// <summary>
    /// اطلاعات هدر سند مستقل از سطح نمایش/فیلتر
    /// </summary>
    public class PdfReportHeaderInfo
    {
        public string Title { get; set; }
        public MyCompany Company { get; set; }
        public FinancialYear FinancialYear { get; set; }
        public string Season { get; set; }
        public long FromDate { get; set; }
        public long ToDate { get; set; }


        /// <summary>
        /// همه حساب ها یا حسب سطح دفتر خاص
        /// </summary>
        public string LevelFilter { get; set; }
    }
}
