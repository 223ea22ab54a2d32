/*
 * Exports accounting data to PDF files at a path the user picks in a save dialog. Every public
 * method runs the same sequence: show the dialog, stop quietly on cancel, refuse a path that
 * FilePath.IsFileLocked reports as locked, build a document object from the inputs, write it on a
 * thread-pool thread, then either open the file with the shell or show a success message. The
 * methods share no state and can be called in any order. They differ only in dialog texts, the
 * default file name, the document type and the values forwarded to its GeneratePdf. Exceptions
 * raised from document construction onward are shown in a message box rather than rethrown.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Reports;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper.Pdf.TrialBalance;

namespace Lantavia.UI.Helper.Pdf;

/// <summary>
/// سرویس تولید PDF
/// </summary>
public class PdfService
{
    /// <summary>
    /// ایجاد PDF برای سند حسابداری واحد
    /// </summary>
    /// <param name="sanad">سند</param>
    /// <param name="openAfterCreate">باز کردن فایل بعد از ایجاد</param>
    public static async Task CreateSanadPdfAsync(
        Sanad sanad,
        bool openAfterCreate = false)
    {
        // The dialog only proposes a name built from the document number, so ShomareSanad 125
        // suggests "سند-125.pdf". The user can still pick any name or folder.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF سند حسابداری",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"سند-{sanad.ShomareSanad}.pdf",
            DefaultExt = "pdf"
        };

        // ShowDialog returns a nullable bool, so comparing with true treats both false and null as
        // a cancel. Nothing is written and no message is shown in that case.
        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        // The check runs before any work so that a file already open in a viewer gets a warning
        // instead of a failed write. It sits outside the try block, so an exception from the check
        // itself reaches the caller.
        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

            return;
        }

        try
        {
            // The dialog runs before the first await, on the caller's thread. Only the
            // construction and generation that follow are covered by the catch below.
            var document = new SanadPdfDocument(sanad);

            // Generation runs through Task.Run so the calling thread, typically the UI thread,
            // stays responsive while the file is written. The await rethrows any generation error
            // into the catch below.
            await Task.Run(() => document.GeneratePdf(filePath));

            // Opening relies on UseShellExecute, which hands the path to whatever program the
            // system associates with .pdf files.
            if (openAfterCreate)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF سند حسابداری با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // The message contains ex.ToString(), so the user sees the exception type, message and
            // stack trace. A failure of Process.Start also lands here, even though the PDF was
            // already written.
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// ایجاد PDF برای لیست اسناد
    /// </summary>
    /// <param name="sanads">لیست اسناد</param>
    /// <param name="currentCompany">شرکت جاری</param>
    /// <param name="currentFinancialYear">سال مالی جاری</param>
    /// <param name="season">فصل</param>
    /// <param name="openAfterCreate">باز کردن فایل بعد از ایجاد</param>
    public static async Task CreateSanadListPdfAsync(
        List<SanadDisplay> sanads,
        MyCompany currentCompany,
        FinancialYear currentFinancialYear,
        string season,
        bool openAfterCreate = false)
    {
        // The default name carries today's date from DateTime.Now, so two exports on the same day
        // propose the same name and the dialog handles any overwrite prompt.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF لیست اسناد حسابداری",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"لیست-اسناد-{DateTime.Now:yyyy-MM-dd}.pdf",
            DefaultExt = "pdf"
        };

        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);

            return;
        }

        try
        {
            // The list document receives only the rows. Company, financial year and season are
            // passed at generation time, as shown on the next call.
            var document = new SanadListPdfDocument(sanads);

            // The season string is forwarded as given. This method does not validate it or the
            // other header values.
            await Task.Run(() => document.GeneratePdf(filePath, currentCompany, currentFinancialYear, season));

            if (openAfterCreate)
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF لیست اسناد حسابداری با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// ایجاد PDF برای تراز آزمایشی دو ستونی
    /// </summary>
    public static async Task CreateTrialBalance2ColPdfAsync(
        List<TrialBalance2Col> items,
        decimal totalBedehkar,
        decimal totalBestankar,
        long fromDateUnix,
        long toDateUnix,
        string levelFilter,
        MyCompany currentCompany,
        FinancialYear currentFinancialYear,
        bool openAfterCreate = false)
    {
        // Same flow as the document list export. Only the titles and the date-stamped default name
        // differ.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF تراز آزمایشی دو ستونی",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"تراز-آزمایشی-{DateTime.Now:yyyy-MM-dd}.pdf",
            DefaultExt = "pdf"
        };

        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        try
        {
            var document = new TrialBalance2ColPdfDocument(items);
            // The totals are forwarded exactly as the caller computed them. Nothing here checks
            // that they match the sums of the items, so a mismatch would print as supplied.
            await Task.Run(() => document.GeneratePdf(filePath, totalBedehkar, totalBestankar, fromDateUnix, toDateUnix, levelFilter, currentCompany, currentFinancialYear));

            if (openAfterCreate)
            {
                Process.Start(new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF تراز آزمایشی با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// ایجاد PDF برای تراز آزمایشی چهار ستونی
    /// </summary>
    public static async Task CreateTrialBalance4ColPdfAsync(
        List<TrialBalance4Col> items,
        decimal totalCurrentBedehkar,
        decimal totalCurrentBestankar,
        decimal totalOpeningBedehkar,
        decimal totalOpeningBestankar,
        long fromDateUnix,
        long toDateUnix,
        string levelFilter,
        MyCompany currentCompany,
        FinancialYear currentFinancialYear,
        bool openAfterCreate = false)
    {
        // The default file name differs from the two-column export, so both reports can be saved
        // on the same day without proposing the same name.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF تراز آزمایشی چهار ستونی",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"تراز-چهار-ستونی-{DateTime.Now:yyyy-MM-dd}.pdf",
            DefaultExt = "pdf"
        };

        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        try
        {
            var document = new TrialBalance4ColPdfDocument(items);
            // Argument order matters because every total is a decimal and every date is a long:
            // current debit and credit come before opening debit and credit here. Swapping them
            // would compile and print the wrong figures.
            await Task.Run(() => document.GeneratePdf(filePath, totalCurrentBedehkar, totalCurrentBestankar, totalOpeningBedehkar, totalOpeningBestankar, fromDateUnix, toDateUnix, levelFilter, currentCompany, currentFinancialYear));

            if (openAfterCreate)
            {
                Process.Start(new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF تراز آزمایشی چهار ستونی با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// ایجاد PDF برای تراز آزمایشی شش ستونی
    /// </summary>
    public static async Task CreateTrialBalance6ColPdfAsync(
        List<TrialBalance6Col> items,
        decimal totalOpeningBedehkar,
        decimal totalOpeningBestankar,
        decimal totalCurrentBedehkar,
        decimal totalCurrentBestankar,
        decimal totalClosingBedehkar,
        decimal totalClosingBestankar,
        long fromDateUnix,
        long toDateUnix,
        string levelFilter,
        MyCompany currentCompany,
        FinancialYear currentFinancialYear,
        bool openAfterCreate = false)
    {
        // Same flow as the four-column export, with a third pair of totals for the closing
        // balances.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF تراز آزمایشی شش ستونی",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"تراز-شش-ستونی-{DateTime.Now:yyyy-MM-dd}.pdf",
            DefaultExt = "pdf"
        };

        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        try
        {
            var document = new TrialBalance6ColPdfDocument(items);
            // The order here is opening, current, then closing, which differs from the four-column
            // call where current precedes opening. Because all totals share the decimal type, the
            // compiler cannot catch a mix-up.
            await Task.Run(() => document.GeneratePdf(filePath, totalOpeningBedehkar, totalOpeningBestankar, totalCurrentBedehkar, totalCurrentBestankar, totalClosingBedehkar, totalClosingBestankar, fromDateUnix, toDateUnix, levelFilter, currentCompany, currentFinancialYear));

            if (openAfterCreate)
            {
                Process.Start(new ProcessStartInfo { FileName = filePath, UseShellExecute = true });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF تراز آزمایشی شش ستونی با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Exports the account groups, with no company or date header values passed to the document.
    /// </summary>
    public static async Task CreateAccountTreePdfAsync(
        List<AccountGroup> groups,
        bool openAfterCreate = false)
    {
        // This default name has no date, so every export proposes the same file name.
        var saveFileDialog = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF درخت حساب",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = "درخت-حساب.pdf",
            DefaultExt = "pdf"
        };

        if (saveFileDialog.ShowDialog() != true)
        {
            return;
        }

        var filePath = saveFileDialog.FileName;

        if (FilePath.IsFileLocked(filePath))
        {
            System.Windows.MessageBox.Show("فایل مقصد باز است یا در حال استفاده است.",
                "هشدار", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        try
        {
            // The second constructor argument is a fixed false, so this method offers callers no
            // way to change that setting of the document.
            var document = new AccountTreePdfDocumentV2(groups, false);
            // Writes the file on a thread-pool thread, as in the other exports.
            await Task.Run(() => document.GeneratePdf(filePath));

            if (openAfterCreate)
            {
                // Uses fully qualified names, but it is the same shell-open call as in the other
                // methods.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                });
            }
            else
            {
                System.Windows.MessageBox.Show("PDF درخت حساب با موفقیت تولید شد",
                    "موفق", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // As in every method, both construction and generation errors end here, and the
            // awaited task still completes without an exception.
            System.Windows.MessageBox.Show($"خطا در تولید PDF\n{ex}",
                "خطا", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }
}
