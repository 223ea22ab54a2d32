/*
 * Bundles the settings an import uses besides its rows: the debit and credit accounts, a VAT
 * account, a vat value kept as a double, the financial year, and a file type that may be left
 * null.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Models.Excel
{
    public class ExcelHesabInfo2col
    {
        public Hesab hesabBedehkar { get; set; }//(Dr)
        public Hesab hesabBestankar { get; set; }//(Cr)
        public Hesab hesabVat { get; set; }

        public double vat { get; set; }
        public FinancialYear FinancialYear { get; set; }
        public ImportFileType? FileType { get; set; }
    }
}
