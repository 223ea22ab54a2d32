/*
 * Reads tax invoice rows from an .xlsx worksheet into purchase or sales invoice objects, finding
 * each field by its header text instead of a fixed column position. BuildHeaderMap turns row 1
 * into a map from normalized header text to column number. Each reader then walks rows 2 through
 * the last used row and skips blank rows. For each remaining row it fills the fields shared by
 * both invoice kinds through MapCommonFields, then sets its own counterparty-specific fields.
 * Every read opens the workbook in a using block, so the file is released before the list is
 * returned.
 */
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Lantavia.Core.Models.TaxTools;

namespace Lantavia.Business.Services.ExcelCsv
{
    /// <summary>
    /// Reads Sales and Purchase invoices from Excel (.xlsx) worksheets by matching header names.
    /// </summary>
    public static class TaxInvoiceExcelReader
    {
        /// <summary>
        /// Only row 1 is treated as the header row. Each column from 1 to the last used column is
        /// normalized through ExcelCellHelper.NormalizeHeader. Blank keys are dropped. When two
        /// columns normalize to the same key, the leftmost column wins. For example, if columns 3
        /// and 7 both normalize to the same text, the key maps to 3.
        /// </summary>
        private static Dictionary<string, int> BuildHeaderMap(IXLWorksheet worksheet)
        {
            IXLRow headerRow = worksheet.Row(1);
            Dictionary<string, int> map = new Dictionary<string, int>();
            int lastColumn = worksheet.LastColumnUsed().ColumnNumber();
            for (int c = 1; c <= lastColumn; c++)
            {
                string key = ExcelCellHelper.NormalizeHeader(headerRow.Cell(c).GetString());
                // The ContainsKey guard keeps the first occurrence of a header. Without it, a
                // later duplicate column would silently replace the earlier one in the map.
                if (!string.IsNullOrWhiteSpace(key) && !map.ContainsKey(key))
                {
                    map[key] = c;
                }
            }
            return map;
        }

        /// <summary>
        /// Sets the fields that sales and purchase invoices share, reading them from one row
        /// through the header map built for that sheet. Both readers call this before setting their
        /// own fields, so any field a reader sets afterward takes precedence. Text-like values such
        /// as dates and periods are kept as strings, and amounts go through GetCellDecimal.
        /// </summary>
        private static void MapCommonFields(TaxCommonInvoice invoice, IXLRow row, Dictionary<string, int> h)
        {
            invoice.IntyName = ExcelCellHelper.GetCellString(row, h, "نوع صورت‌حساب");
            invoice.InpName = ExcelCellHelper.GetCellString(row, h, "الگو صورت‌حساب");
            invoice.InsName = ExcelCellHelper.GetCellString(row, h, "موضوع صورت‌حساب");
            invoice.Taxid = ExcelCellHelper.GetCellString(row, h, "شماره مالیاتی صورت‌حساب");
            invoice.Tbill = ExcelCellHelper.GetCellDecimal(row, h, "مجموع صورت‌حساب");
            invoice.Tvam = ExcelCellHelper.GetCellDecimal(row, h, "مالیات بر ارزش افزوده");
            invoice.Status = ExcelCellHelper.GetCellString(row, h, "وضعیت صورت‌حساب");
            invoice.SodorDate = ExcelCellHelper.GetCellString(row, h, "تاریخ صدور صورت‌حساب");
            invoice.KarpousheDate = ExcelCellHelper.GetCellString(row, h, "تاریخ درج در کارپوشه");
            invoice.SetmName = ExcelCellHelper.GetCellString(row, h, "روش تسویه");
            invoice.YearPeriod = ExcelCellHelper.GetCellString(row, h, "سال و دوره");
            invoice.RemainingBuyerReactionTime = ExcelCellHelper.GetCellString(row, h, "زمان باقیمانده جهت واکنش خریدار");
            invoice.RemainingMainSupplierReactionTime = ExcelCellHelper.GetCellString(row, h, "زمان باقیمانده جهت واکنش عرضه کننده اصلی کالا و خدمت/ آمر");
            invoice.LimitStatus = ExcelCellHelper.GetCellString(row, h, "وضعیت حد مجاز");
            invoice.TotalWithoutTax = ExcelCellHelper.GetCellDecimal(row, h, "مجموع بهای کالا و خدمات صورت\u200Cحساب بدون مالیات\u200Cها و عوارض (ریال)");
            invoice.Irtaxid = ExcelCellHelper.GetCellString(row, h, "شماره مالیاتی صورت‌حساب مرجع");
            invoice.ResponseDateTime = ExcelCellHelper.GetCellString(row, h, "تاریخ و زمان واکنش به صورت‌حساب");
            invoice.SettlementBalance = ExcelCellHelper.GetCellDecimal(row, h, "مانده تسویه صورت‌حساب");
            invoice.FlightType = ExcelCellHelper.GetCellString(row, h, "نوع پرواز");
            invoice.ContractingNumber = ExcelCellHelper.GetCellString(row, h, "شماره قرارداد پیمانکاری");
            invoice.SubscriptionOrBillId = ExcelCellHelper.GetCellString(row, h, "شماره اشتراک /شناسه قبض");
        }

        /// <summary>
        /// Returns one TaxPurchaseInvoice per non-empty data row, in sheet order. A null sheetName
        /// selects the first worksheet by position, and any other value selects the worksheet with
        /// that name.
        /// </summary>
        public static List<TaxPurchaseInvoice> ReadPurchaseInvoices(string filePath, string sheetName = null)
        {
            List<TaxPurchaseInvoice> list = new List<TaxPurchaseInvoice>();
            using (XLWorkbook workbook = new XLWorkbook(filePath))
            {
                IXLWorksheet worksheet = (sheetName == null) ? workbook.Worksheet(1) : workbook.Worksheet(sheetName);
                // The header map is built once per sheet and reused for every row, so column
                // positions are resolved only one time.
                Dictionary<string, int> h = BuildHeaderMap(worksheet);
                int lastRow = worksheet.LastRowUsed().RowNumber();
                // Data starts at row 2 because row 1 holds the headers used for the map.
                for (int r = 2; r <= lastRow; r++)
                {
                    IXLRow row = worksheet.Row(r);
                    // A row with no content between the header and the last used row is skipped
                    // rather than turned into an empty invoice.
                    if (row.IsEmpty())
                    {
                        continue;
                    }
                    TaxPurchaseInvoice invoice = new TaxPurchaseInvoice();
                    MapCommonFields(invoice, row, h);
                    // The fields from here on describe the purchase side, where the counterparty
                    // is the seller. They are set after the common fields.
                    invoice.TaxpayerRole = ExcelCellHelper.GetCellString(row, h, "نقش مودی (نقش خریدار)");
                    invoice.Tins = ExcelCellHelper.GetCellString(row, h, "شماره اقتصادی فروشنده/ عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.SellerNationalId = ExcelCellHelper.GetCellString(row, h, "شناسه هویتی فروشنده/ عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.SellerBranch = ExcelCellHelper.GetCellString(row, h, "شعبه خریدار");
                    invoice.SellerName = ExcelCellHelper.GetCellString(row, h, "نام فروشنده/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.SellerTradeName = ExcelCellHelper.GetCellString(row, h, "نام تجاری فروشنده/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.TobName = ExcelCellHelper.GetCellString(row, h, "نوع شخص فروشنده/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.ContractNumber = ExcelCellHelper.GetCellString(row, h, "شماره قرارداد معامله از طریق شخص ثالث خریدار");
                    list.Add(invoice);
                }
            }
            return list;
        }

        /// <summary>
        /// Mirrors ReadPurchaseInvoices for sales invoices, using the same sheet selection, header
        /// map and row loop. The counterparty fields describe the buyer, and the method sets three
        /// extra fields that the purchase reader does not.
        /// </summary>
        public static List<TaxSalesInvoice> ReadSalesInvoices(string filePath, string sheetName = null)
        {
            List<TaxSalesInvoice> list = new List<TaxSalesInvoice>();
            using (XLWorkbook workbook = new XLWorkbook(filePath))
            {
                IXLWorksheet worksheet = (sheetName == null) ? workbook.Worksheet(1) : workbook.Worksheet(sheetName);
                Dictionary<string, int> h = BuildHeaderMap(worksheet);
                int lastRow = worksheet.LastRowUsed().RowNumber();
                for (int r = 2; r <= lastRow; r++)
                {
                    IXLRow row = worksheet.Row(r);
                    if (row.IsEmpty())
                    {
                        continue;
                    }
                    TaxSalesInvoice invoice = new TaxSalesInvoice();
                    MapCommonFields(invoice, row, h);
                    invoice.TaxpayerRole = ExcelCellHelper.GetCellString(row, h, "نقش مودی (نقش فروشنده)");
                    invoice.Tinb = ExcelCellHelper.GetCellString(row, h, "شماره اقتصادی خریدار/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.BuyerNationalId = ExcelCellHelper.GetCellString(row, h, "شناسه هویتی خریدار/ عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.BuyerBranch = ExcelCellHelper.GetCellString(row, h, "شعبه فروشنده");
                    invoice.BuyerName = ExcelCellHelper.GetCellString(row, h, "نام خریدار/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.BuyerTradeName = ExcelCellHelper.GetCellString(row, h, "نام تجاری خریدار/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.TobName = ExcelCellHelper.GetCellString(row, h, "نوع شخص خریدار/عرضه کننده واسط کالا و خدمت/ حق‌العملکار");
                    invoice.ContractNumber = ExcelCellHelper.GetCellString(row, h, "شماره قرارداد معامله از طریق شخص ثالث فروشنده");
                    // These last three fields are read only for sales invoices.
                    invoice.EhtesabStatus = ExcelCellHelper.GetCellString(row, h, "وضعیت احتساب");
                    invoice.CancelRefInvoiceDate = ExcelCellHelper.GetCellString(row, h, "تاریخ صدور صورت‌حساب ارجاعی ابطال کننده");
                    invoice.NonEhtesabSetDate = ExcelCellHelper.GetCellString(row, h, "تاریخ تنظیم وضعیت عدم احتساب");
                    list.Add(invoice);
                }
            }
            return list;
        }
    }
}
