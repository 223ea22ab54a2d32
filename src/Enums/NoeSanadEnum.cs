/*
 * Lists the allowed document types, each with a Persian display name set through the Display
 * attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    /// <summary>
    /// مقادیر مجاز برای نوع سند
    /// </summary>
    public enum NoeSanadEnum
    {
        /// <summary>
        /// Zero is the default value of any enum field, so an unset document type reads as None.
        /// </summary>
        [Display(Name = "نامشخص")]
        None = 0,
        [Display(Name = "عادی")]
        Normal = 1,
        [Display(Name = "افتتاحیه")]
        Opening = 2,
        [Display(Name = "اختتامیه")]
        Closing = 3,
        [Display(Name = "اصلاحیه")]
        Adjustment = 4
    }
}
