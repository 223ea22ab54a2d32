using System;
using Lantavia.UI.Helper;

namespace Lantavia.Business.Security
{
    public class DateCheckResult
    {
        public bool IsMatch { get; set; }           // تاریخ سیستم با اینترنت یکسان است؟
        public DateTime SystemDate { get; set; }    // تاریخ سیستم
        public DateTime NtpDate { get; set; }       // تاریخ اینترنت
        public bool CanMakeReport { get; set; }     // آیا مجازی در محدوده مجاز گزارش گیری است؟
        public DateTime ExpireDate { get; set; }    // تاریخ انقضی 30 روزه

    }
    public static class DateChecker
    {
        /// <summary>
        /// چک کنه تاریخ شمسی سیستم با تاریخ شمسی NTP تطابق دارد و بین دو تاریخ فاصله 30 روز است
        /// از نسخه 2.01 به بعد
        /// </summary>
        /// <returns>نتیجه بررسی تاریخ</returns>
        public static DateCheckResult CheckSystemDate()
        {
            // تاریخ انقضاء
            DateTime expireDate = new DateTime(2025, 4, 27);
            // چک کردن تطبیق بالا
            DateTime ntpTime = NtpHelper.GetIranLocalTime();

            // تاریخ انقضاء باید با تاریخ شمسی ntp که به میلادی تبدیل کردیم یکسان باشد
            bool isMatch = expireDate.Date == ntpTime.Date;
            // گزارش فقط زمانی مجاز است که فاصله تاریخ شبکه با تاریخ انتضاء حداکثر 30 روز باشد
            bool canMakeReport = ntpTime >= expireDate.Date && ntpTime <= expireDate.Date.AddDays(30);

            return new DateCheckResult
            {
                SystemDate = expireDate,
                NtpDate = ntpTime,
                IsMatch = isMatch,
                CanMakeReport = canMakeReport
            };
        }
    }
    public static class DateCheckerUseInternetJustFirst
    {
        public static DateCheckResult CheckSystemDate()
        {
            DateTime expireDate = BuyerInfo.GetExpireTime();
            // سعی در دریافت زمان معتبر
            if (!TrustedTimeProvider.TryGetCurrentTrustedTime(out DateTime trustedTime))
            {
                // اگر ساعت اینترنت load نشده، اجازه تهیه گزارش داده نمی‌شود
                return new DateCheckResult()
                {
                    IsMatch = false,
                    CanMakeReport = false,
                    NtpDate = DateTime.MinValue,
                    ExpireDate = expireDate,
                    SystemDate = DateTime.Now // این هم فقط داخل گزارش
                };
            }

            bool isMatch = DateTime.Now.Date == trustedTime.Date;
            bool canMakeReport = trustedTime <= expireDate.Date;

            return new DateCheckResult
            {
                SystemDate = DateTime.Now, // فقط داخل فاکتور
                NtpDate = trustedTime,
                IsMatch = isMatch,
                CanMakeReport = canMakeReport,
                ExpireDate = expireDate
            };
        }

    }
}
