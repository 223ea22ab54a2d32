/*
 * Members are numbered 1 to 5 with no zero member, so a default-initialized value of 0 matches
 * none of them. Each member carries a Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    public enum AccountGroupType
    {
        [Display(Name = "دارایی‌ها")]
        Daraeeha = 1,        // دارایی‌ها

        [Display(Name = "بدهی‌ها")]
        Bedehi = 2,          // بدهی‌ها

        [Display(Name = "حقوق صاحبان سهام")]
        HoghooghSahebanSaham = 3, // حقوق صاحبان سهام

        [Display(Name = "درآمد")]
        Daramad = 4,         // درآمد

        [Display(Name = "هزینه")]
        Hazineh = 5,         // هزینه
    }
}
