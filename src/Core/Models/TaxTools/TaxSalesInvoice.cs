namespace Lantavia.Core.Models.TaxTools
{
    public class TaxSalesInvoice : TaxCommonInvoice
    {
        /* فاکتور فروش فقط اختصاصیات خودش رو داره */
        public string TaxpayerRole { get; set; }        // تعیین_سمت_مودی  
        public string Tinb { get; set; }                // شماره_ثبت_خریدار
        public string BuyerNationalId { get; set; }     // شماره_ملی_خریدار
        public string BuyerBranch { get; set; }         // شماره_شعبه_خریدار
        public string BuyerName { get; set; }           // نام_موديان_خریدار
        public string BuyerTradeName { get; set; }      // نام_تجاری_خریدار
        public string TobName { get; set; }             // شناسه_یکتای_ثبت_قرارداد (شماره_قرارداد)
        public string ContractNumber { get; set; }           // شماره_قرارداد
        public string EhtesabStatus { get; set; }  // وضعیت_اعتساب
        public string CancelRefInvoiceDate { get; set; }  // تاریخ_ابطال_فاکتور_مرجع
        public string NonEhtesabSetDate { get; set; }       // تاریخ_ایجاد_مجموعه_غیراعتسابی

    }
}
