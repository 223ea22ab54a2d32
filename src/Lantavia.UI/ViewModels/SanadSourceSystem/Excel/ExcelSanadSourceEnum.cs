/*
 * Lists five Excel source kinds; Moadian and Bank each split into sales and purchase.
 */
using Lantavia.Core.Models.Excel;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    public enum ExcelSanadSourceEnum
    {
        MoadianSales,
        MoadianPurchase,
        BankSales,
        BankPurchase,
        OtherSoftware
    }
}
