namespace Lantavia.Core.Models.TaxTools
{
    public class TaxPurchaseInvoice : TaxCommonInvoice
    {
        /* فاکتور خرید فقط اختصاصیات خودش رو داره */
        public string TaxpayerRole { get; set; }      // تعیین_سمت_مودی 
        public string Tins { get; set; }              // شماره_ثبت_فروشنده
        public string SellerNationalId { get; set; }  // شماره_ملی_فروشنده
        public string SellerBranch { get; set; }      // شماره_شعبه_فروشنده
        public string SellerName { get; set; }        // نام_موديان_فروشنده
        public string SellerTradeName { get; set; }   // نام_تجاری_فروشنده
        public string TobName { get; set; }           // شناسه_یکتای_ثبت_قرارداد (شماره_قرارداد	)
        public string ContractNumber { get; set; }           // شناسه_یکتای_ثبت_قرارداد (شماره_قرارداد)
    }
}
