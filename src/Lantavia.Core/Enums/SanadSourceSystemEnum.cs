/*
 * Enum recording which subsystem produced a Sanad, each member carrying a Persian Display name for
 * lists and reports.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Enums
{
    /// <summary>
    /// سیستم مبدا تولید سند
    /// </summary>
    public enum SanadSourceSystemEnum
    {
        /// <summary>
        /// None is 0, so a Sanad whose source was never assigned reads as unspecified rather than
        /// as Manual.
        /// </summary>
        [Display(Name = "نامشخص")]
        None = 0,

        [Display(Name = "دستی")]
        Manual = 1,

        [Display(Name = "فروش")]
        Sales = 2,

        [Display(Name = "خرید")]
        Purchasing = 3,

        [Display(Name = "خزانه‌داری و بانک")]
        Treasury = 4,

        [Display(Name = "انبار و بهای تمام شده")]
        Inventory = 5,

        [Display(Name = "حقوق و دستمزد")]
        Payroll = 6,

        [Display(Name = "افتتاحیه/اختتامیه")]
        Closing = 7,

        [Display(Name = "اکسل سرویس")]
        Excel = 8,

        /// <summary>
        /// Values run contiguously from 0 to 9, so stored integers outside that range match no
        /// member.
        /// </summary>
        [Display(Name = "دیتابیس قبلی")]
        OldDatabase = 9
    }
}
