using Lantavia.Core.Models.DataBase;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lantavia.Core.Enums
{
    /// <summary>
    /// سطح حساب در درخت: کل، معین، تفصیلی
    /// </summary>
    public enum HesabLevel
    {
        [Display(Name = "نامشخص")]
        None = 0,

        [Display(Name = "کل")]
        Kol = 1,

        [Display(Name = "معین")]
        Moein = 2,

        [Display(Name = "تفصیلی")]
        Tafsili = 3
    }
}
