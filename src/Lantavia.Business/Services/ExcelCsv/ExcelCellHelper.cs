/*
 * Reads text and numbers out of ClosedXML worksheet rows by header name, smoothing over Persian
 * and Arabic script differences. Callers build a header map keyed by NormalizeHeader output.
 * GetCellString normalizes the requested header the same way, finds its column and returns trimmed
 * text or null. The decimal getters pass that text to ParseDecimalOrNull, which rewrites Persian
 * and Arabic digits and separators before parsing.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Lantavia.Business.Services.ExcelCsv
{
    public static class ExcelCellHelper
    {
        /// <summary>
        /// Maps the Arabic yeh and kaf forms to their Persian forms, turns zero-width non-joiners
        /// into spaces and drops direction marks. It then collapses whitespace runs and removes
        /// spaces around slashes, so '  Unit   Price / VAT ' becomes 'Unit Price/VAT'. Null or
        /// blank input gives an empty string.
        /// </summary>
        public static string NormalizeHeader(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            string normalized = value
                .Trim()
                .Replace("ي", "ی")
                .Replace("ى", "ی")
                .Replace("ك", "ک")
                .Replace("\u200C", " ")   // نیم‌فاصله
                .Replace("\u200F", "")    // RTL mark
                .Replace("\u200E", "");   // LTR mark

            // حذف فاصله‌های اضافی
            normalized = Regex.Replace(normalized, @"\s+", " ");

            // حذف فاصله‌های اطراف /
            normalized = Regex.Replace(normalized, @"\s*/\s*", "/");

            return normalized.Trim();
        }


        /// <summary>
        /// Returns null when the row or map is null, the header is not in the map, or the cell is
        /// blank or a lone dash, so callers can treat all of these as an absent value. The map must
        /// be keyed by NormalizeHeader results and hold column numbers that row.Cell accepts.
        /// </summary>
        public static string? GetCellString(IXLRow row,
            Dictionary<string, int> headerMap,
            string headerName)
        {
            if (row == null || headerMap == null)
                return null;

            string normalizedHeader = NormalizeHeader(headerName);

            if (!headerMap.TryGetValue(normalizedHeader, out int columnIndex))
                return null;

            string? value = row.Cell(columnIndex).GetString();

            if (string.IsNullOrWhiteSpace(value))
                return null;

            value = value.Trim();

            // اگر خط تیره بود
            if (value == "-")
                return null;

            return value;
        }

        public static decimal? GetCellDecimal(IXLRow row,
            Dictionary<string, int> headerMap,
            string headerName)
        {
            string? value = GetCellString(row, headerMap, headerName);

            if (string.IsNullOrWhiteSpace(value))
                return null;

            return ParseDecimalOrNull(value);
        }

        /// <summary>
        /// Text that does not parse also comes back as 0 here, not only missing or empty cells.
        /// </summary>
        public static decimal GetCellDecimalOrZero(IXLRow row,
            Dictionary<string, int> headerMap,
            string headerName)
        {
            return GetCellDecimal(row, headerMap, headerName) ?? 0;
        }

        /// <summary>
        /// The invariant culture is tried first, so a dot always works as the decimal point, and
        /// the current culture is tried only if that fails. For example, '۱٬۲۳۴٫۵' normalizes to
        /// '1234.5' and parses as 1234.5.
        /// </summary>
        public static decimal? ParseDecimalOrNull(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var normalized = NormalizeNumber(value);

            if (string.IsNullOrWhiteSpace(normalized))
                return null;

            // ابتدا با InvariantCulture
            if (decimal.TryParse(
                normalized,
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out var decInvariant))
            {
                return decInvariant;
            }

            // سپس با CurrentCulture
            if (decimal.TryParse(
                normalized,
                NumberStyles.Number,
                CultureInfo.CurrentCulture,
                out var decCurrent))
            {
                return decCurrent;
            }

            return null;
        }

        private static string NormalizeNumber(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            var normalized = value.Trim();

            // فارسی
            normalized = normalized.Replace('۰', '0')
                                   .Replace('۱', '1')
                                   .Replace('۲', '2')
                                   .Replace('۳', '3')
                                   .Replace('۴', '4')
                                   .Replace('۵', '5')
                                   .Replace('۶', '6')
                                   .Replace('۷', '7')
                                   .Replace('۸', '8')
                                   .Replace('۹', '9');

            // عربی
            normalized = normalized.Replace('٠', '0')
                                   .Replace('١', '1')
                                   .Replace('٢', '2')
                                   .Replace('٣', '3')
                                   .Replace('٤', '4')
                                   .Replace('٥', '5')
                                   .Replace('٦', '6')
                                   .Replace('٧', '7')
                                   .Replace('٨', '8')
                                   .Replace('٩', '9');

            // Group separators and plain spaces are removed before parsing, so '1,234 567' becomes
            // '1234567'. As a result, a comma is never read as a decimal point.
            normalized = normalized.Replace(",", "")
                                   .Replace("٬", "")
                                   .Replace(" ", "");
            // جداکننده اعشاری عربی → لاتین
            normalized = normalized.Replace("٫", ".");

            return normalized;
        }
    }
}
