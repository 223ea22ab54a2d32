/*
 * Enum of account kinds whose Display attributes give Persian labels for the UI; None (0) is also
 * the default value of an unset field.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    /// <summary>
    /// تعریف ماهیت حساب ها
    /// </summary>
    public enum MahiyatHesab
    {
        [Display(Name = "نامشخص")]
        None = 0,  

        [Display(Name = "بدهکار")]
        Bedehkar = 1,

        [Display(Name = "بستانکار")]
        Bestankar = 2,

        [Display(Name = "دوماهیتی")]
        Dual = 3,
    }
}
