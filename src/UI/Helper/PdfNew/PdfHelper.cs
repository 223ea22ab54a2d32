/*
 * Builds a PDF report from a list of items of any type. Build asks the user for a target path and
 * stops if the file is reported as locked. GeneratePdf then writes the document, and Build either
 * opens it or shows a success message. GeneratePdf loads the fonts first and attaches a page event
 * that draws the header from the header info. It then adds a spacer, the item table built from the
 * column definitions, another spacer, and a summary table when totals exist.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.pdf;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.Helper.Pdf;

namespace Lantavia.UI.Helper.PdfNew;

public class PdfBuilder<T>
{
    private readonly PdfReportHeaderInfo _headerInfo;
    private readonly List<T> _items;
    private readonly PdfTableColumn<T>[] _columns;
    private readonly IDictionary<string, object> _summaryTotals;
    private readonly PdfDocumentSettings _documentSettings;

    /// <summary>
    /// Target path set by Build just before GeneratePdf runs; GeneratePdf reads only this field,
    /// not the dialog.
    /// </summary>
    private string _FilePath;

    /// <summary>
    /// These fonts are filled by InitializeFonts at the start of each generation and stay null
    /// until then.
    /// </summary>
    private BaseFont baseFont;
    private iTextSharp.text.Font titleFont;
    private iTextSharp.text.Font headerFont;
    private iTextSharp.text.Font normalFont;
    private iTextSharp.text.Font boldFont;

    public PdfBuilder(List<T> items,
        PdfReportHeaderInfo headerInfo,
        PdfTableColumn<T>[] columns,
        IDictionary<string, object> summaryTotals,
        PdfDocumentSettings documentSettings)
    {
        _headerInfo = headerInfo;
        _items = items;
        _columns = columns;
        _summaryTotals = summaryTotals;
        _documentSettings = documentSettings;
    }


    /// <summary>
    /// دیالوگ ذخیره‌سازی فایل و تولید پی دی اف
    /// </summary>
    public void Build(bool openAfterCreate = false)
    {

        // The suggested name is the settings' FileName, a hyphen and today's date as
        // year-month-day, followed by the .pdf extension.
        var dlg = new SaveFileDialog
        {
            Title = "ذخیره فایل PDF",
            Filter = "PDF Files (*.pdf)|*.pdf",
            FileName = $"{_documentSettings.FileName}-{DateTime.Now:yyyy-MM-dd}.pdf",
            DefaultExt = "pdf"
        };

        // ShowDialog returns a nullable bool, so only an explicit true goes on; cancelling or
        // closing the dialog does nothing.
        if (dlg.ShowDialog() == true)
        {
            string filePath = dlg.FileName;

            // When the chosen file is reported as locked, a warning is shown and nothing is
            // written.
            if (FilePath.IsFileLocked(filePath))
            {
                CMessageBox.Show(
                    "فایل مقصد باز است یا در حال استفاده است.",
                    "هشدار",
                    CMessageBoxButton.OK,
                    "W",
                    null);
                return;
            }

            // Any exception from generation or from opening the file is caught and shown in full
            // in an error box, so Build does not throw for these.
            try
            {
                _FilePath = filePath;
                GeneratePdf();

                // With shell execution the system's default handler opens the PDF; otherwise only
                // a success message appears.
                if (openAfterCreate)
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = filePath,
                        UseShellExecute = true
                    });
                }
                else
                {
                    MessageBox.Show("PDF با موفقیت تولید شد", "موفق", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"خطا در تولید PDF\n{ex}", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private void GeneratePdf()
    {
        InitializeFonts();
        Document document = new Document(_documentSettings.Pagesize, _documentSettings.MarginLeft, _documentSettings.MarginRight,
            _documentSettings.MarginTop,
            _documentSettings.MarginBottom);
        // FileMode.Create overwrites an existing file; the writer is created before Open so the
        // page event is attached from the first page.
        PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(_FilePath, FileMode.Create));

        // The page event needs the base font and header font, which is why InitializeFonts runs
        // first.
        writer.PageEvent = new PdfHeaderFooter(baseFont)

        {
            Title = _headerInfo.Title,
            CurrentCompany = _headerInfo.Company,
            CurrentFinancialYear = _headerInfo.FinancialYear,
            Season = _headerInfo.Season,
            FromDateUnix = _headerInfo.FromDate,
            ToDateUnix = _headerInfo.ToDate,
            LevelFilter = _headerInfo.LevelFilter,
            HeaderFont = headerFont
        };


        document.Open();

        // فاصله بین عنوان و جدول
        document.Add(new Paragraph("\n", normalFont));

        // جدول اصلی داده‌ها
        PdfPTable table = PdfTableBuilder.BuildTable(_items, normalFont, headerFont, _columns);
        document.Add(table);

        // فاصله بین جدول و جمع‌بندی
        document.Add(new Paragraph("\n", normalFont));

        // جدول جمع‌بندی — اگر دیکشنری جمع‌ها پر باشد
        if (_summaryTotals != null && _summaryTotals.Any())
        {
            // The number of pairs per row and the direction both come from the document settings.
            var summaryTable = PdfSummaryBuilder.BuildSummaryTable(
                _summaryTotals,
                boldFont,
                normalFont,
            _documentSettings.SummaryPairsPerRow, 
              _documentSettings.Rtl

            );

            document.Add(summaryTable);
        }

        // Closing finishes the PDF, so everything must be added before this call.
        document.Close();
    }


    private void InitializeFonts()
    {
        (baseFont, titleFont, headerFont, normalFont, boldFont) =
            FontManager.LoadFonts("Lantavia.UI.Resources.Fonts.Vazir.ttf");
    }
}
