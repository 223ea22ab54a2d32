/*
 * One imported row: the date as unparsed text, a decimal total and a description.
 */
namespace Lantavia.Core.Models.Excel
{
    public class ExcelRowData2col
    {
        public string TarikhSodor { get; set; }
        public decimal MablaghKol { get; set; }
        public string SharhSanad { get; set; }
    }
}
