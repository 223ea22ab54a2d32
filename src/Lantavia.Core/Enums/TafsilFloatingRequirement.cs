/*
 * Three-level enum: None (0, the default), Optional (1) and Required (2), each with a Persian
 * Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    public enum TafsilFloatingRequirement
    {
        [Display(Name = "نیازی نیست")]
        None = 0,

        [Display(Name = "اختیاری")]
        Optional = 1,

        [Display(Name = "الزامی")]
        Required = 2
    }

}
