/*
 * Members are numbered 0 to 4, and None is 0, so an unset value reads as None. Each member's
 * Display attribute gives its label.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    public enum FinancialStatementType
    {
        [Display(Name = "نامشخص")]
        None = 0,

        [Display(Name = "ترازنامه")]
        BalanceSheet = 1,

        [Display(Name = "صورت سود و زیان")]
        ProfitLoss = 2,

        [Display(Name = "صورت جریان وجوه نقد")]
        CashFlow = 3,

        [Display(Name = "سایر")]
        Other = 4
    }
}
