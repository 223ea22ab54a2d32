/*
 * Holds fixed product details that callers read through static methods: a version string, an
 * expiry DateTime and a next-update label, all hard-coded and unchanged at run time.
 * BuyerInfoModel is a separate plain holder of buyer and service text fields with no logic.
 */
using System;

namespace Lantavia.Business
{
    public class BuyerInfo
    {
        private static readonly string _currentVersion = "1.01.04.19";

        /// <summary>
        /// Builds a new DateTime of unspecified kind on each call, so comparing it with local or
        /// UTC time is left to the caller.
        /// </summary>
        public static DateTime GetExpireTime()
        {
            return new DateTime(2026, 12, 16);
        }

        public static string GetCurrentVersion() => _currentVersion;

        public static string nextUpdate()
        {
            return "آذر ماه 1405";
        }
    }

    public class BuyerInfoModel
    {
        public string AghtesadiNum { get; set; }
        public string CoName { get; set; }
        public string BuName { get; set; }
        public string Mobile { get; set; }
        public string BuyDate { get; set; }
        public string ServiceDeadTime { get; set; }
        public string Service { get; set; }
        public string ServiceDate { get; set; }
        public string ChangeDate { get; set; }
        public string Describe { get; set; }
    }
}
