/*
 * One profit-and-loss row holding opening and current-period income and expense, with closing
 * values derived from them. Total income minus total expense goes to ClosingIncome when it is zero
 * or positive; otherwise its absolute value goes to ClosingExpense, so at most one of the two is
 * non-zero.
 */
using System.Collections.Generic;

namespace Lantavia.Core.Models.Reports
{
    public class ProfitAndLoss6Col
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Level { get; set; }

        public decimal OpeningIncome { get; set; }
        public decimal OpeningExpense { get; set; }
        public decimal CurrentPeriodIncome { get; set; }
        public decimal CurrentPeriodExpense { get; set; }

        /// <summary>
        /// Example: opening income 100, current income 50, opening expense 30 and current expense
        /// 40 give 150 - 70 = 80 here and 0 in ClosingExpense.
        /// </summary>
        public decimal ClosingIncome
            => (OpeningIncome + CurrentPeriodIncome) -
               (OpeningExpense + CurrentPeriodExpense) >= 0
                   ? (OpeningIncome + CurrentPeriodIncome) - (OpeningExpense + CurrentPeriodExpense)
                   : 0;

        /// <summary>
        /// Uses a strict greater-than, so when income and expense are equal both closing columns
        /// read 0.
        /// </summary>
        public decimal ClosingExpense
            => (OpeningExpense + CurrentPeriodExpense) -
               (OpeningIncome + CurrentPeriodIncome) > 0
                   ? (OpeningExpense + CurrentPeriodExpense) - (OpeningIncome + CurrentPeriodIncome)
                   : 0;

        // اگر بخوای جزئیات بده/بستان رو نگه داری
        public Dictionary<string, decimal> DebtDetails { get; set; } = new();
    }
}
