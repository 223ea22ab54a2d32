/*
 * Ten kinds numbered 0 to 9, with None as 0 so that an unset value defaults to it, and Other as 9.
 * Each member's Display attribute holds the label shown for it, and the explicit numbers keep
 * stored integers stable if members are reordered.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    public enum FloatingTafsilType
    {
        [Display(Name = "نامشخص")]
        None = 0,

        [Display(Name = "مشتری")]
        Customer = 1,

        [Display(Name = "فروشنده / تأمین‌کننده")]
        Supplier = 2,

        [Display(Name = "کارمند")]
        Employee = 3,

        [Display(Name = "پروژه")]
        Project = 4,

        [Display(Name = "حساب بانکی")]
        BankAccount = 5,

        [Display(Name = "مرکز هزینه")]
        CostCenter = 6,

        [Display(Name = "مرکز درآمد")]
        RevenueCenter = 7,

        [Display(Name = "وسیله نقلیه")]
        Vehicle = 8,

        [Display(Name = "سایر")]
        Other = 9
    }
}
