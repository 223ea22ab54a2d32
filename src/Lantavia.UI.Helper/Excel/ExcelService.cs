/*
 * Writes a list of report rows to an .xlsx file the user picks in a save dialog, then offers to
 * open it. Each public report method builds an ordered map from header text to a selector on its
 * row type and passes it, with a title, to the generic ExportToExcelAsync. That method checks for
 * data, asks for a path, checks whether the file is in use, fills one worksheet through
 * FillExcelWorksheet and saves on a worker thread. All feedback goes through message boxes, and
 * nothing is returned to the caller.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.Windows;
using Lantavia.Core.Models;
using Lantavia.Core.Models.Reports;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper.Excel;

namespace Lantavia.UI.Helper.Excel
{
    /// <summary>
    /// Every member is static, so each export works only on its own arguments and the workbook it
    /// creates.
    /// </summary>
    public class ExcelService
    {

        /// <summary>
        /// The map's insertion order becomes the column order and its keys become the header row.
        /// The title serves as both the default file name and the sheet name. Header texts must be
        /// unique, because the collection initializer calls Add, which throws on a duplicate key.
        /// </summary>
        public static async Task CreateTrialBalance2ColExcelAsync(List<TrialBalance2Col> trialBalance2ColItems)
        {
            var map = new Dictionary<string, Func<TrialBalance2Col, object>>
            {
                { "کد حساب", x => x.Code },
                { "عنوان حساب", x => x.Title },
                { "مانده نهایی بدهکار", x => x.FinalBedehkar },
                { "مانده نهایی بستانکار", x => x.FinalBestankar },
                { "سطح حساب", x => x.Level }
            };

            await ExportToExcelAsync(trialBalance2ColItems, map, "تراز دو ستونی", "تراز دو ستونی");
        }

        public static async Task CreateTrialBalance4ColExcelAsync(List<TrialBalance4Col> trialBalance4ColItems)
        {
            var map4Col = new Dictionary<string, Func<TrialBalance4Col, object>>
            {
                { "کد حساب", x => x.Code },
                { "عنوان حساب", x => x.Title },
                { "مانده ابتدای دوره - بدهکار", x => x.OpeningBedehkar },
                { "مانده ابتدای دوره - بستانکار", x => x.OpeningBestankar },
                { "گردش طی دوره - بدهکار", x => x.CurrentPeriodBedehkar },
                { "گردش طی دوره - بستانکار", x => x.CurrentPeriodBestankar },
                { "سطح حساب", x => x.Level }
            };

            await ExportToExcelAsync(trialBalance4ColItems, map4Col, "تراز چهار ستونی", "تراز چهار ستونی");
        }

        /// <summary>
        /// Here the level column comes third rather than last. Reordering entries in an initializer
        /// like this one moves the columns in the output.
        /// </summary>
        public static async Task CreateTrialBalance6ColExcelAsync(List<TrialBalance6Col> trialBalance6ColItems)
        {
            var map = new Dictionary<string, Func<TrialBalance6Col, object>>
    {
        { "کد حساب", x => x.Code },
        { "عنوان حساب", x => x.Title },
        { "سطح حساب", x => x.Level },
        { "مانده ابتدای دوره بدهکار", x => x.OpeningBedehkar },
        { "مانده ابتدای دوره بستانکار", x => x.OpeningBestankar },
        { "گردش بدهکار", x => x.CurrentPeriodBedehkar },
        { "گردش بستانکار", x => x.CurrentPeriodBestankar },
        { "مانده پایان دوره بدهکار", x => x.ClosingBedehkar },
        { "مانده پایان دوره بستانکار", x => x.ClosingBestankar }
    };

            await ExportToExcelAsync(trialBalance6ColItems, map, "تراز شش ستونی", "تراز شش ستونی");
        }

        public static async Task CreateAccountTreeFlatExcelAsync(List<AccountTreeFlat> accountTreeItems)
        {
            var map = new Dictionary<string, Func<AccountTreeFlat, object>>
{
    { "گروه", x => x.GroupTitle },
    { "کد کل", x => x.KolCode },
    { "عنوان کل", x => x.KolTitle },
    { "کد معین", x => x.MoeinCode },
    { "عنوان معین", x => x.MoeinTitle },

    { "کد تفصیلی", x => x.TafsiliCode },
    { "عنوان تفصیلی", x => x.TafsiliTitle },

    { "کد تفصیلی ۱", x => x.Tafsili1Code },
    { "عنوان تفصیلی ۱", x => x.Tafsili1Title },

    { "کد تفصیلی ۲", x => x.Tafsili2Code },
    { "عنوان تفصیلی ۲", x => x.Tafsili2Title },

    { "کد تفصیلی ۳", x => x.Tafsili3Code },
    { "عنوان تفصیلی ۳", x => x.Tafsili3Title }
};


            await ExportToExcelAsync(accountTreeItems, map, "درخت حساب‌ها", "درخت حساب‌ها");
        }

        public static async Task CreateProfitAndLossExcelAsync(List<ProfitAndLoss> profitAndLossItems)
        {
            var map = new Dictionary<string, Func<ProfitAndLoss, object>>
    {
        { "کد حساب", x => x.Code },
        { "مسیر کامل حساب", x => x.FullPath },
        { "سطح حساب", x => x.Level },
        { "درآمد", x => x.Income },
        { "هزینه", x => x.Expense },
        { "سود/زیان", x => x.Net }
    };

            await ExportToExcelAsync(profitAndLossItems, map, "صورت سود و زیان", "صورت سود و زیان");
        }

        /// <summary>
        /// The two enum fields are turned into strings here, so they land as text cells holding the
        /// member names. Amount and balance columns stay numeric only if their property types are
        /// among those that FillExcelWorksheet treats as numbers.
        /// </summary>
        public static async Task ExportGardashHasabExcelAsync(List<GardashHasabDisplay> items)
        {
            var map = new Dictionary<string, Func<GardashHasabDisplay, object>>
    {
        { "شماره سند", x => x.ShomareSanad },
        { "تاریخ سند", x => x.TarikhSanadShamsi },
        { "شرح سند", x => x.SharhSanad },
        { "نوع سند", x => x.NoeSanad.ToString() },
        { "وضعیت سند", x => x.VaziatSanad.ToString() },
        { "کد حساب", x => x.HesabCodeSnapshot },
        { "عنوان حساب", x => x.HesabTitleSnapshot },
        { "بدهکار", x => x.MablaghBedehkar },
        { "بستانکار", x => x.MablaghBestankar },
        { "شرح ردیف", x => x.SharhRadif },
        { "کد حساب مقابل", x => x.OppositeHesabCode },
        { "عنوان حساب مقابل", x => x.OppositeHesabTitle },
        { "تفصیلی ۱", x => x.Tafsil1TitleSnapshot },
        { "تفصیلی ۲", x => x.Tafsil2TitleSnapshot },
        { "تفصیلی ۳", x => x.Tafsil3TitleSnapshot },
        { "مانده تجمعی", x => x.Balance }
    };

            await ExportToExcelAsync(items, map, "گردش حساب", "گردش حساب");
        }

        public static async Task CreateAccountBalanceExcelAsync(List<AccountBalanceItem> items)
        {
            var map = new Dictionary<string, Func<AccountBalanceItem, object>>
    {
        { "کد حساب", x => x.Code },
        { "عنوان حساب", x => x.Title },
        { "مانده بدهکار", x => x.Bedehkar },
        { "مانده بستانکار", x => x.Bestankar },
        { "مانده خالص", x => x.Balance }
    };

            await ExportToExcelAsync(items, map, "مانده حساب‌ها", "مانده حساب‌ها");
        }

        #region Core اکسل سرویس

        /// <summary>
        /// The steps run in this order: the empty check comes before any dialog, the lock check
        /// comes before the workbook is built, and the success prompt appears only after the save.
        /// The offered name is the title followed by the current date in yyyy-MM-dd form, as in
        /// T-yyyy-MM-dd.xlsx.
        /// </summary>
        public static async Task ExportToExcelAsync<T>(
    List<T> items,
    Dictionary<string, Func<T, object>> columnMap,
    string defaultFileName,
    string sheetName = "گزارش")
        {
            // Null and empty lists are handled the same way: an information box is shown and the
            // method returns.
            if (items == null || !items.Any())
            {
                MessageBox.Show("هیچ داده‌ای برای خروجی گرفتن وجود ندارد.",
                                "اطلاعات", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "ذخیره فایل Excel",
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"{defaultFileName}-{DateTime.Now:yyyy-MM-dd}.xlsx",
                DefaultExt = "xlsx"
            };

            // ShowDialog returns bool?. Comparing it with true treats both Cancel (false) and null
            // as no choice, so the method ends silently.
            if (saveFileDialog.ShowDialog() == true)
            {
                var filePath = saveFileDialog.FileName;

                // When FilePath.IsFileLocked reports the chosen file as in use, the user is warned
                // and nothing is written.
                if (FilePath.IsFileLocked(filePath))
                {
                    MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                                    "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add(sheetName);
                    FillExcelWorksheet(ws, items, columnMap, sheetName);

                    // The save runs on a thread-pool thread so the UI stays responsive. It is
                    // awaited inside the using block, so the workbook is disposed only after
                    // SaveAs completes.
                    await System.Threading.Tasks.Task.Run(() => wb.SaveAs(filePath));
                }

                var result = MessageBox.Show(
                    "✅ فایل Excel با موفقیت ذخیره شد.\n\nآیا مایلید فایل باز شود؟",
                    "موفقیت", MessageBoxButton.YesNo, MessageBoxImage.Information);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // UseShellExecute lets the shell open the .xlsx with its associated
                        // application. A failure here is reported, but the saved file is kept.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = filePath,
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"❌ فایل ذخیره شد اما باز کردن آن ناموفق بود: {ex.Message}",
                                        "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        private static void FillExcelWorksheet<T>(
    IXLWorksheet ws,
    List<T> items,
    Dictionary<string, Func<T, object>> columnMap,
            string sheetName=null)

        {
            // اگر نام شیت داده شده باشد، روی شیت اعمال می‌شود
            if (!string.IsNullOrEmpty(sheetName))
                ws.Name = sheetName;

            // نوشتن عنوان ستون‌ها
            int col = 1;
            // Headers come from Keys and cell values from Values of the same dictionary, which
            // enumerate in matching order, so header i and data column i stay aligned.
            foreach (var key in columnMap.Keys)
            {
                ws.Cell(1, col).Value = key;
                col++;
            }
            // Styles just the used header cells, from column 1 to the number of map entries; a
            // five-entry map styles A1:E1.
            var headerRange = ws.Range(1, 1, 1, columnMap.Count);
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Fill.BackgroundColor = XLColor.LightGray;
            headerRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            // نوشتن سطرهای داده‌ای
            int row = 2;
            foreach (var item in items)
            {
                col = 1;
                foreach (var funcCell in columnMap.Values)
                {
                    var raw = funcCell(item);
                    // Only these six numeric types are stored as numbers. They are converted to
                    // double so Excel can sum and sort them; a decimal 1250000.50 becomes
                    // 1250000.5. Any other value, such as a date or a byte, is written as ToString
                    // text, and null is written as an empty string.
                    if (raw is decimal || raw is double || raw is float || raw is int || raw is long || raw is short)
                        ws.Cell(row, col).Value = Convert.ToDouble(raw);
                    else
                        ws.Cell(row, col).Value = raw?.ToString() ?? "";
                    col++;
                }
                row++;
            }

            // Runs after all rows are written, so the column widths fit the data as well as the
            // headers.
            ws.Columns().AdjustToContents();
        }

        #endregion
    }
}
