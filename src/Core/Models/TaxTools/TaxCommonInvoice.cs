namespace Lantavia.Core.Models.TaxTools
{
    /// <summary>
    /// اطلاعات مشترک فاکتورها — نگاشت به DTOهای موجودِ TaxInquiery
    /// </summary>
    public class TaxCommonInvoice
    {
        public string IntyName { get; set; }         // Item1.نام_موديان_صادر_كننده_صورتحساب
        public string InpName { get; set; }          // Item1.شنام_موديان_خریدار_صورتحساب
        public string InsName { get; set; }          // Item1.نام_موديان_فروشنده_صورتحساب
        public string Taxid { get; set; }            // Item1.شماره_صورتحساب_مالیاتی
        public decimal? Tbill { get; set; }          // Item1.مبلغ_صورتحساب
        public decimal? Tvam { get; set; }          // Item1.مبلغ_مالیات_و_عوارض
        public string Status { get; set; }           // Item1.وضعیت_صورتحساب
        public string SodorDate { get; set; }        // Item1.تاریخ_صدور_صورتحساب (Shamsi "yyyy/MM/dd")
        public string KarpousheDate { get; set; }    // Item1.تاریخ_کارپوشه (2025/08/15)
        public string SetmName { get; set; }         // Item1.دسته_صورتحساب
        public string YearPeriod { get; set; }       // Item1.سال_دوره

        // Item3-only in your InqueryItems:
        public string RemainingBuyerReactionTime { get; set; } // مانده_مهلت_واکنش_خریدار
        public string RemainingMainSupplierReactionTime { get; set; } // مانده_مهلت_واکنش_فروشنده_اصلی
        public string LimitStatus { get; set; }      // وضعیت_محدودیت

        // aggregates (keep for backward compat / filtering)
        public decimal? TotalWithoutTax { get; set; }           // sum of Ksharh.bdun_valkhales + bkai  // کل بدون مالیات
        public string Irtaxid { get; set; }
        public string ResponseDateTime { get; set; } //زمان_پاسخ

        //سند تسویه مالیاتی.سمت_مثبت_معوق
        public decimal? SettlementBalance { get; set; }

        public string FlightType { get; set; }//چارتری/منظم
        public string ContractingNumber { get; set; }
        public string SubscriptionOrBillId { get; set; }


    }
}
