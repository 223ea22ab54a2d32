/*
 * Converts between Unix millisecond timestamps and Persian calendar dates, always reading and
 * building times in the machine's local time zone. The formatting methods turn a timestamp into
 * yyyy/MM/dd text, HH:mm, or year and month numbers. Parsing splits the text into numbers and
 * builds the date through ConvertPersianDateToUnixMilliseconds, which turns calendar range errors
 * into DateException. Small helpers give month lengths, month names and today's values.
 */
using System.Globalization;
using Lantavia.UI.Helper.CustomExceptions;

namespace Lantavia.UI.Helper
{
    /// <summary>
    /// تبدیل تاریخ شمسی (مثل 1403/12/01 یا 1403/12/01 00:00:00) به میلی‌ثانیه یونیکس و برعکس، به وقت محلی
    /// </summary>
    public static class DateConverter
    {
        private static readonly PersianCalendar Calendar = new PersianCalendar();

        private static readonly string[] MonthNames =
        {
            "فروردین", "اردیبهشت", "خرداد", "تیر", "مرداد", "شهریور",
            "مهر", "آبان", "آذر", "دی", "بهمن", "اسفند"
        };

        /// <summary>
        /// Unix time counts from UTC, so converting to local time here can put the Persian day on a
        /// different day from UTC near midnight.
        /// </summary>
        private static DateTime ToLocal(long unixMs) => DateTimeOffset.FromUnixTimeMilliseconds(unixMs).LocalDateTime;

        public static string ConvertUnixToPersianDate(long unixMs)
        {
            var date = ToLocal(unixMs);
            // Zero-padded: year 1403, month 3, day 5 gives 1403/03/05.
            return $"{Calendar.GetYear(date):0000}/{Calendar.GetMonth(date):00}/{Calendar.GetDayOfMonth(date):00}";
        }

        public static string ConvertUnixToTime(long unixMs) => ToLocal(unixMs).ToString("HH:mm", CultureInfo.InvariantCulture);

        public static string ConvertUnixToPersianDateAndTimeForiText(long unixMs) => $"{ConvertUnixToPersianDate(unixMs)} {ConvertUnixToTime(unixMs)}";

        public static int ConvertUnixToPersianYear(long unixMs) => Calendar.GetYear(ToLocal(unixMs));

        public static int ConvertUnixMsToPersianMah(long unixMs) => Calendar.GetMonth(ToLocal(unixMs));

        public static long ConvertPersianDateToUnixMilliseconds(int year, int month, int day, int hour, int minute, int second)
        {
            try
            {
                // PersianCalendar throws ArgumentOutOfRangeException for impossible values such as
                // month 13 or day 31 in month 7; that is reported below as DateException.
                var date = Calendar.ToDateTime(year, month, day, hour, minute, second, 0);
                // The date is marked local so DateTimeOffset applies the local offset before
                // converting to UTC milliseconds.
                return new DateTimeOffset(DateTime.SpecifyKind(date, DateTimeKind.Local)).ToUnixTimeMilliseconds();
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new DateException($"تاریخ {year}/{month}/{day} معتبر نیست.");
            }
        }

        /// <summary>
        /// "1403/12/01" یا "1403/12/01 00:00:00" (ساعت و ثانیه اختیاری)
        /// </summary>
        public static long ConvertPersianDateTimeStringToUnixMilliseconds(string persianDateTime)
        {
            // Example: "1403-12-01 08:30" splits into the date parts 1403, 12, 01 and the time
            // parts 08, 30. Padding then adds 0 seconds, giving 1403/12/01 08:30:00 local time.
            // Dashes are accepted as date separators.
            var parts = (persianDateTime ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var date = parts.Length > 0 ? parts[0].Replace('-', '/').Split('/') : Array.Empty<string>();
            var time = parts.Length > 1 ? parts[1].Split(':') : Array.Empty<string>();
            if (parts.Length > 2 || date.Length != 3 || time.Length > 3)
                throw new DateException($"فرمت تاریخ '{persianDateTime}' معتبر نیست.");

            // NumberStyles.None rejects signs, spaces and empty pieces, so "1403//01" or "-5" map
            // to -1 and are rejected below.
            var numbers = date.Concat(time).Select(p => int.TryParse(p, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : -1).ToList();
            if (numbers.Any(n => n < 0))
                throw new DateException($"فرمت تاریخ '{persianDateTime}' معتبر نیست.");
            while (numbers.Count < 6) numbers.Add(0);

            return ConvertPersianDateToUnixMilliseconds(numbers[0], numbers[1], numbers[2], numbers[3], numbers[4], numbers[5]);
        }

        /// <summary>
        /// Month length in the given Persian year; the last month has 29 or 30 days depending on
        /// leap years.
        /// </summary>
        public static int GetLastDayOfMonth(int year, int month) => Calendar.GetDaysInMonth(year, month);

        /// <summary>
        /// Month is 1-based; 0 or 13 falls outside the array and throws.
        /// </summary>
        public static string GetPersianMonthName(int month) => MonthNames[month - 1];

        public static int GetTodayPersianYear() => Calendar.GetYear(DateTime.Now);

        public static int GetTodayPersianMonth() => Calendar.GetMonth(DateTime.Now);

        /// <summary>
        /// The current instant shifted by whole days, in milliseconds since the Unix epoch.
        /// </summary>
        public static long GetTodayUnixMsWithAddDay(int addDays = 0) => DateTimeOffset.Now.AddDays(addDays).ToUnixTimeMilliseconds();
    }
}
