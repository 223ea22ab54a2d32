/*
 * Defines two report row types. DafaterElectronic is a ledger line with a document number, Kol and
 * Moein code and title, debit and credit amounts, a Shamsi date already formatted as text, and a
 * description. ProfitAndLoss is a row with income, expense and a derived net, plus a flag marking
 * total rows.
 */
namespace Lantavia.Core.Models.Reports
{
    public class DafaterElectronic
    {
        public string ShomareSanad { get; set; }
        public string CodeKol { get; set; }

        public string TitleKol { get; set; }

        public string CodeMoein { get; set; }

        public string TitleMoein { get; set; }
        public decimal MablaghBedehkar { get; set; }
        public decimal MablaghBestankar { get; set; }

        public string TarikhSanadShamsi { get; set; }
        public string SharhSanad { get; set; }


        /// <summary>
        /// Leaves every property at its default value, so callers can use an object initializer
        /// instead.
        /// </summary>
        public DafaterElectronic() { }
        /// <summary>
        /// Copies each argument into its matching property, with no validation or trimming.
        /// </summary>
        public DafaterElectronic(
            string shomareSanad,
            string codeKol,
            string titleKol,
            string codeMoein,
            string titleMoein,
            decimal mablaghBedehkar,
            decimal mablaghBestankar,
            string tarikhSanadShamsi,
            string sharhSanad)
        {
            ShomareSanad = shomareSanad;
            CodeKol = codeKol;
            TitleKol = titleKol;
            CodeMoein = codeMoein;
            TitleMoein = titleMoein;
            MablaghBedehkar = mablaghBedehkar;
            MablaghBestankar = mablaghBestankar;
            TarikhSanadShamsi = tarikhSanadShamsi;
            SharhSanad = sharhSanad;
        }

    }




        /// <summary>
        /// ProfitAndLoss is a separate top-level class in this namespace; every string starts empty
        /// except Level, which starts as the Moein label.
        /// </summary>
        public class ProfitAndLoss
        {
            public string Code { get; set; } = string.Empty;
            public string Title { get; set; } = string.Empty;
            public string FullPath { get; set; } = string.Empty;
            public string Level { get; set; } = "معین";
            /// <summary>
            /// Net has no setter and is recomputed on each read as Income minus Expense; for
            /// example, 500 income and 800 expense give -300.
            /// </summary>
            public decimal Income { get; set; }
            public decimal Expense { get; set; }
            // حساب نهایی (درآمد - هزینه)
            public decimal Net => Income - Expense;

        // فلگ برای ردیف‌های جمع (برای رنگ یا فونت متفاوت در XAML)
        public bool IsTotalRow { get; set; } = false;
        /// <summary>
        /// KolCode and KolTitle hold the Kol code and title for the row and start empty.
        /// </summary>
        public string KolCode { get; set; } = string.Empty;
        public string KolTitle { get; set; } = string.Empty;
    }
}
