/*
 * Turns lists of accounting report rows into PDF exports by describing each report as data and
 * passing that description to PdfBuilder. Each method fills a PdfDocumentSettings with a file name
 * and a SummaryPairsPerRow value. It then defines a list of PdfTableColumn entries, each pairing a
 * header text with a selector that reads one field from a row. Some methods also build a
 * dictionary of totals computed over the rows. The rows, the header info, the columns, the totals
 * and the settings all go to a new PdfBuilder, and Build(true) is called on it; the methods share
 * no state.
 */
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text;
using Lantavia.Core.Models;
using Lantavia.Core.Models.pdf;
using Lantavia.Core.Models.Reports;

namespace Lantavia.UI.Helper.PdfNew
{
    /// <summary>
    /// Holds only static methods, so callers use it without creating an instance and no call
    /// depends on an earlier one.
    /// </summary>
    public class PdfServices
    {

        /// <summary>
        /// When includOppositeHesab is false, the two columns for the opposite account are left out
        /// and the table has seven columns instead of nine.
        /// </summary>
        public static void CreateGardashHasabPdf(List<Core.Models.UI.GardashHasabDisplay> items, PdfReportHeaderInfo headerInfo, bool includOppositeHesab = true)
        {
            // SummaryPairsPerRow is set to 3 here even though the builder below gets no summary
            // totals.
            var settings = new PdfDocumentSettings { FileName = "گردش-حساب", SummaryPairsPerRow = 3 };

            // Built as a List rather than an array so the optional columns can be appended later;
            // the optional columns always come after the seven fixed ones.
            var columns = new List<PdfTableColumn<Core.Models.UI.GardashHasabDisplay>>
                {
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("شماره سند", x => x.ShomareSanad) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("تاریخ سند", x => x.TarikhSanadShamsi) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("شرح سند", x => x.SharhSanad) { Width = 2.0f, Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>(" بدهکار", x => x.MablaghBedehkar) { Width = 1.2f, IsNumeric = true },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>(" بستانکار", x => x.MablaghBestankar) { Width = 1.2f, IsNumeric = true },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("مانده", x => x.Balance) { Width = 1.2f, IsNumeric = true },
                    new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("نوع مانده", x => x.BalanceType) { Width = 1.2f, IsNumeric = true },
                };
            // Optional columns: the parameter defaults to true, so a caller that omits it gets all
            // nine columns.
            if (includOppositeHesab)
            {
                columns.Add(new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("کد مقابل", x => x.OppositeHesabCode) { Alignment = Element.ALIGN_CENTER });
                columns.Add(new PdfTableColumn<Core.Models.UI.GardashHasabDisplay>("عنوان مقابل", x => x.OppositeHesabTitle) { Width = 1.6f, Alignment = Element.ALIGN_CENTER });
            }
            // summaryTotals is passed as null because this report has no totals dictionary;
            // ToArray copies the final column list into the array the builder expects.
            var builder = new PdfBuilder<Core.Models.UI.GardashHasabDisplay>(
                items,
                headerInfo,
                columns.ToArray(),
                summaryTotals: null,
                documentSettings: settings);
            // The same Build(true) call ends every method in this class.
            builder.Build(true);

        }

        /// <summary>
        /// Unlike the account movement report, this report adds a totals block: the debit and
        /// credit columns are each summed over all rows.
        /// </summary>
        public static void CreateAccountBalancesPdf(List<Core.Models.AccountBalanceItem> items, PdfReportHeaderInfo headerInfo)
        {
            // The file name here contains a space, while the other reports join the words with
            // hyphens.
            var settings = new PdfDocumentSettings { FileName = "مانده نامه", SummaryPairsPerRow = 3 };
            // Each total is a LINQ Sum over items, so an empty list gives totals of zero, and a
            // null list throws ArgumentNullException. Keys must be unique because the collection
            // initializer calls Add, which throws on a duplicate key.
            var summary = new Dictionary<string, object>
            {
                { "جمع  بدهکار",  items.Sum(r => r.Bedehkar) },
                { "جمع  بستانکار",  items.Sum(r => r.Bestankar) },

            };
            // The Bedehkar and Bestankar columns read the same fields that are summed above, so
            // the totals match the values shown in those columns.
            var columns = new[]
                        {
                    new PdfTableColumn<Core.Models.AccountBalanceItem>("کد حساب", x => x.Code) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.AccountBalanceItem>("عنوان حساب", x => x.Title) { Width = 2.4f, Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.AccountBalanceItem>(" بدهکار", x => x.Bedehkar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.AccountBalanceItem>(" بستانکار", x => x.Bestankar) { IsNumeric = true },
                };

            // The settings and summary are passed by position here, while the other methods name
            // these arguments.
            var builder = new PdfBuilder<Core.Models.AccountBalanceItem>(
                items,
                headerInfo,
                columns,
                summary,
                settings);

            builder.Build(true);
        }
        /// <summary>
        /// This report builds no totals; its rows already carry the Income, Expense and Net values
        /// that the columns read directly.
        /// </summary>
        public static void CreateProfitAndLossPdf(List<Core.Models.Reports.ProfitAndLoss> items, PdfReportHeaderInfo headerInfo)
        {
            // SummaryPairsPerRow is 0, matching the null summary this report passes.
            var settings = new PdfDocumentSettings { FileName = "سود-زیان", SummaryPairsPerRow = 0 };
            var columns = new[]
            {
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("کد حساب", x => x.Code) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("مسیر کامل حساب", x => x.FullPath) { Width = 2.4f, Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("سطح", x => x.Level) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("درآمد", x => x.Income) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("هزینه", x => x.Expense) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.ProfitAndLoss>("سود / زیان", x => x.Net) { IsNumeric = true },
                };
            var builder = new PdfBuilder<Core.Models.Reports.ProfitAndLoss>(
                items,
                headerInfo,
                columns,
                summaryTotals: null,
                documentSettings: settings);
            builder.Build(true);
        }
        /// <summary>
        /// This method and the next two all take TrialBalance6Col rows and differ only in which
        /// fields they show and total. This one uses only the closing debit and closing credit
        /// amounts.
        /// </summary>
        public static void CreateTrialBalance2ColPdf(List<Core.Models.Reports.TrialBalance6Col> items, PdfReportHeaderInfo headerInfo)
        {
            // SummaryPairsPerRow tracks the number of totals across the three trial balance
            // methods: 1 here for two totals, 2 for four totals and 3 for six totals.
            var settings = new PdfDocumentSettings { FileName = "تراز-دو-ستونی", SummaryPairsPerRow = 1 };
            // Each total sums the same field that one of the numeric columns below displays.
            var summary = new Dictionary<string, object>
            {
                { "جمع مانده پایان بدهکار", items.Sum(r => r.ClosingBedehkar) },
                { "جمع مانده پایان بستانکار", items.Sum(r => r.ClosingBestankar) },
            };
            var columns = new[]
            {
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("کد حساب", x => x.Code) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("عنوان حساب", x => x.Title) { Width = 2.4f, Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("سطح", x => x.Level) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده پایان بدهکار", x => x.ClosingBedehkar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده پایان بستانکار", x => x.ClosingBestankar) { IsNumeric = true }
                };
            var builder = new PdfBuilder<Core.Models.Reports.TrialBalance6Col>(
                items,
                headerInfo,
                columns,
                summaryTotals: summary,
                documentSettings: settings);
            builder.Build(true);
        }
        /// <summary>
        /// Shows the opening and current-period amounts and leaves out the closing ones. For
        /// example, rows with OpeningBedehkar 100 and 50 give a first total of 150.
        /// </summary>
        public static void CreateTrialBalance4ColPdf(List<Core.Models.Reports.TrialBalance6Col> items, PdfReportHeaderInfo headerInfo)
        {
            var settings = new PdfDocumentSettings { FileName = "تراز-چهار-ستونی", SummaryPairsPerRow = 2 };
            // Four totals follow the column order: opening debit, opening credit, period debit and
            // period credit.
            var summary = new Dictionary<string, object>
            {
                { "جمع مانده ابتدای بدهکار", items.Sum(r => r.OpeningBedehkar) },
                { "جمع مانده ابتدای بستانکار", items.Sum(r => r.OpeningBestankar) },
                { "جمع گردش بدهکار", items.Sum(x => x.CurrentPeriodBedehkar) },
                { "جمع گردش بستانکار", items.Sum(x => x.CurrentPeriodBestankar) },
            };
            var columns = new[]
            {
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("کد حساب", x => x.Code) { Alignment = Element.ALIGN_CENTER },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("عنوان حساب", x => x.Title) { Width = 2.4f, Alignment = Element.ALIGN_CENTER },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("سطح", x => x.Level) { Alignment = Element.ALIGN_CENTER },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده ابتدای بدهکار", x => x.OpeningBedehkar) { IsNumeric = true },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده ابتدای بستانکار", x => x.OpeningBestankar) { IsNumeric = true },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("گردش بدهکار", x => x.CurrentPeriodBedehkar) { IsNumeric = true },
                new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("گردش بستانکار", x => x.CurrentPeriodBestankar) { IsNumeric = true }
            };
            var builder = new PdfBuilder<Core.Models.Reports.TrialBalance6Col>(
                items,
                headerInfo,
                columns,
                summaryTotals: summary,
                documentSettings: settings);
            builder.Build(true);
        }

        /// <summary>
        /// Combines the fields of the two previous methods, so every amount column of
        /// TrialBalance6Col is both shown and totalled.
        /// </summary>
        public static void CreateTrialBalance6ColPdf(List<Core.Models.Reports.TrialBalance6Col> items, PdfReportHeaderInfo headerInfo)
        {
            var settings = new PdfDocumentSettings { FileName = "تراز-شش-ستونی", SummaryPairsPerRow = 3 };
            // Six totals, one for each numeric column, in the same order as the columns below; key
            // texts repeat those of the four-column method where the fields match.
            var summary = new Dictionary<string, object>
            {
                { "جمع مانده ابتدای بدهکار", items.Sum(r => r.OpeningBedehkar) },
                { "جمع مانده ابتدای بستانکار", items.Sum(r => r.OpeningBestankar) },
                { "جمع گردش بدهکار", items.Sum(x => x.CurrentPeriodBedehkar) },
                { "جمع گردش بستانکار", items.Sum(x => x.CurrentPeriodBestankar) },
                { "جمع مانده پایان بدهکار", items.Sum(r => r.ClosingBedehkar) },
                { "جمع مانده پایان بستانکار", items.Sum(r => r.ClosingBestankar) },
            };
            // Nine columns: the three identifying columns (code, title, level) followed by the six
            // amount columns that are totalled above.
            var columns = new[]
            {
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("کد حساب", x => x.Code) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("عنوان حساب", x => x.Title) { Width = 2.4f, Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("سطح", x => x.Level) { Alignment = Element.ALIGN_CENTER },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده ابتدای بدهکار", x => x.OpeningBedehkar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده ابتدای بستانکار", x => x.OpeningBestankar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("گردش بدهکار", x => x.CurrentPeriodBedehkar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("گردش بستانکار", x => x.CurrentPeriodBestankar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده پایان بدهکار", x => x.ClosingBedehkar) { IsNumeric = true },
                    new PdfTableColumn<Core.Models.Reports.TrialBalance6Col>("مانده پایان بستانکار", x => x.ClosingBestankar) { IsNumeric = true }
                };
            // Passes the full summary, so the builder receives all six totals for this report.
            var builder = new PdfBuilder<Core.Models.Reports.TrialBalance6Col>(
                items,
                headerInfo,
                columns,
                summaryTotals: summary,
                documentSettings: settings);
            builder.Build(true);
        }

    }
}
