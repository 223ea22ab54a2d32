/*
 * Stores which spreadsheet column holds the issue date, the total amount and the document
 * description.
 */
namespace Lantavia.Core.Models.Excel
{
    public class ExcelColumnMapping2col
    {
        public string TarikhSodorColumn { get; set; }
        public string MablaghKolColumn { get; set; }
        public string SharhSanadColumn { get; set; }
    }
}
