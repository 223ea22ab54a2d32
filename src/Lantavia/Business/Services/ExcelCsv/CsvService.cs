/*
 * Reads a comma-delimited UTF-8 CSV into ExcelRowData2col records, finding each column by its
 * header name from an ExcelColumnMapping2col. GetCsvHeadersAsync returns only the header row, so a
 * caller can list the headers before building a mapping. ReadCsvFile2colWithProgressBar then reads
 * every data row and collects row failures as warnings instead of stopping. A missing required
 * column, or a file with no valid rows, raises ExcelFileException.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Models.Excel;
using Lantavia.UI.Helper.CustomExceptions;

namespace Lantavia.Business.Services.ExcelCsv
{
    public class CsvService
    {
        /// <summary>
        /// خواندن هدرهای فایل CSV - پشتیبانی از فایل‌های بزرگ
        /// </summary>
        public static async Task<List<string>> GetCsvHeadersAsync(string filePath)
        {
            // Task.Run moves the blocking file read off the caller's thread. This reader uses
            // CsvHelper's default configuration, not the comma and trim settings of the row reader
            // below.
            return await Task.Run(() =>
            {
                using var reader = new StreamReader(filePath, System.Text.Encoding.UTF8);
                using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);

                // Read must advance to the first record before ReadHeader can take it as the
                // header.
                csv.Read();
                csv.ReadHeader();
                return csv.HeaderRecord.ToList();
            });
        }


        public static List<ExcelRowData2col> ReadCsvFile2colWithProgressBar(
    string filePath,
    ExcelColumnMapping2col mapping,
    IProgress<(int percent, string message, string? warning, string? error)>? progress = null)
        {
            var data = new List<ExcelRowData2col>();
            var errors = new List<string>();

            // Setting BadDataFound and MissingFieldFound to null stops CsvHelper from throwing on
            // malformed or short rows, and TrimOptions.Trim strips spaces around each field.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = true,
                IgnoreBlankLines = true,
                BadDataFound = null,
                MissingFieldFound = null,
                TrimOptions = TrimOptions.Trim,
                Delimiter = ","
            };

            using var reader = new StreamReader(filePath, System.Text.Encoding.UTF8);
            using var csv = new CsvReader(reader, config);

            csv.Read();
            csv.ReadHeader();

            var headers = csv.HeaderRecord!;

            // Array.IndexOf matches header text exactly and case-sensitively and returns -1 when
            // there is no match, which the checks below turn into an exception.
            int tarikhSodorIndex = Array.IndexOf(headers, mapping.TarikhSodorColumn);
            int mablaghKolIndex = Array.IndexOf(headers, mapping.MablaghKolColumn);

            if (tarikhSodorIndex < 0)
                throw new ExcelFileException($"ستون '{mapping.TarikhSodorColumn}' در CSV پیدا نشد.");

            if (mablaghKolIndex < 0)
                throw new ExcelFileException($"ستون '{mapping.MablaghKolColumn}' در CSV پیدا نشد.");

            // This column is optional: an empty mapping or an unmatched header leaves the index
            // null, so rows get a null SharhSanad instead of failing.
            int? sharhSanadIndex = null;

            if (!string.IsNullOrWhiteSpace(mapping.SharhSanadColumn))
            {
                int index = Array.IndexOf(headers, mapping.SharhSanadColumn);
                if (index >= 0)
                    sharhSanadIndex = index;
            }

            // Starts at 1 for the header, so the first data row is reported as row 2. Blank lines
            // skipped by IgnoreBlankLines are not counted, so reported numbers can drift from
            // physical lines.
            int rowNumber = 1;

            while (csv.Read())
            {
                try
                {
                    rowNumber++;

                    string? tarikhSodor = csv.GetField(tarikhSodorIndex)?.Trim();

                    if (string.IsNullOrWhiteSpace(tarikhSodor))
                        throw new Exception("تاریخ صدور خالی است.");

                    // Strips ASCII and Arabic thousands separators and two spellings of a currency
                    // word, so "1,250,000 ریال" becomes "1250000".
                    string? mablaghKolString =
                        csv.GetField(mablaghKolIndex)?
                            .Replace(",", "")
                            .Replace("٬", "")
                            .Replace("ريال", "")
                            .Replace("ریال", "")
                            .Trim();

                    // NumberStyles.Any with the invariant culture also accepts signs, parentheses
                    // and a dot as decimal point. A null string fails the parse and ends in this
                    // row's catch.
                    if (!decimal.TryParse(
                        mablaghKolString,
                        NumberStyles.Any,
                        CultureInfo.InvariantCulture,
                        out decimal mablaghKol))
                    {
                        throw new Exception($"مبلغ کل معتبر نیست: {mablaghKolString}");
                    }

                    string? sharhSanad = null;

                    if (sharhSanadIndex.HasValue)
                    {
                        string? val = csv.GetField(sharhSanadIndex.Value)?.Trim();

                        sharhSanad = string.IsNullOrWhiteSpace(val)
                            ? null
                            : val;
                    }

                    data.Add(new ExcelRowData2col
                    {
                        TarikhSodor = tarikhSodor,
                        MablaghKol = mablaghKol,
                        SharhSanad = sharhSanad
                    });
                }
                catch (Exception ex)
                {
                    // Any exception in a row, including the ones thrown above, drops only that
                    // row. Its message is kept for the summary and also reported at once, with the
                    // percent field carrying the row number.
                    string rowErrorMessage = $"خطا در ردیف {rowNumber}: {ex.Message}";

                    errors.Add(rowErrorMessage);

                    progress?.Report((
                        percent: rowNumber,
                        message: null,
                        warning: rowErrorMessage,
                        error: null
                    ));
                }
            }

            // Because this check runs after the loop, a file whose rows all failed throws here,
            // and the collected warnings are never reported.
            if (!data.Any())
                throw new ExcelFileException("هیچ داده‌ی معتبری در فایل CSV پیدا نشد.");

            // All row errors are joined with newlines into a single warning.
            progress?.Report((
                percent: 100,
                message: "خواندن CSV با موفقیت پایان یافت.",
                warning: errors.Any()
                    ? string.Join("\n", errors)
                    : null,
                error: null
            ));

            return data;
        }
    }
}
