/*
 * Implements ITaxInvoiceReaderService by passing each purchase or sales read straight to the
 * static TaxInvoiceExcelReader with the same file path and optional sheet name.
 */
using System.Collections.Generic;
using Lantavia.Core.Models.TaxTools;

namespace Lantavia.Business.Services.ExcelCsv
{
    public class TaxInvoiceReaderService : ITaxInvoiceReaderService
    {
        public List<TaxPurchaseInvoice> ReadPurchaseInvoices(string filePath, string sheetName = null)
            => TaxInvoiceExcelReader.ReadPurchaseInvoices(filePath, sheetName);

        public List<TaxSalesInvoice> ReadSalesInvoices(string filePath, string sheetName = null)
            => TaxInvoiceExcelReader.ReadSalesInvoices(filePath, sheetName);
    }
}
