/*
 * Reads purchase or sales tax invoices from a spreadsheet at a path. The sheetName parameter
 * defaults to null, which leaves the choice of sheet to the implementation.
 */
using System.Collections.Generic;
using ClosedXML.Excel;
using Lantavia.Core.Models.TaxTools;
using Lantavia.Core.Enums;

namespace Lantavia.Business.Services.ExcelCsv
{
    public interface ITaxInvoiceReaderService
    {
        List<TaxPurchaseInvoice> ReadPurchaseInvoices(string filePath, string sheetName = null);
        List<TaxSalesInvoice> ReadSalesInvoices(string filePath, string sheetName = null);
    }
}
