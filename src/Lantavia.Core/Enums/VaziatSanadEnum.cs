using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    /// <summary>
    /// مقادیر مجاز برای وضعیت سند - در گزارشات نمایشی باید فقط سند قطعی لحاظ شوند. زیرا در سیستم می توانیم سند های موقت تعریف کنیم که قابول ویرایش می باشند. در نهایت می توانیم سند را به تایید نهایی برسانیم که دیگر امکان تغییر در آن نباشد، در واقع قطعی شده است.
    /// </summary>
    public enum VaziatSanadEnum
    {
        /// <summary>
        /// None is 0; a status left unset reads as None, neither Movaghat nor Nahaee.
        /// </summary>
        [Display(Name = "نامشخص")]
        None = 0,
        [Display(Name = "موقت")]
        Movaghat = 1,
        [Display(Name = "نهایی")]
        Nahaee = 2,
        /// <summary>
        /// Numbers are explicit, so stored statuses keep their meaning if members are reordered.
        /// </summary>
        [Display(Name = "بایگانی شده")]
        BargozariShode = 3
    }
}
