/*
 * Reads a font embedded in the executing assembly and turns it into an iTextSharp base font with
 * four sized variants for PDF text.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Reflection;

namespace Lantavia.UI.Helper.Pdf
{
    public static class FontManager
    {
        /// <summary>
        /// بارگذاری فونت و ایجاد آبجکت‌های متداول
        /// خروجی: (BaseFont, titleFont, headerFont, normalFont, boldFont)
        /// </summary>
        public static (BaseFont baseFont,
                       Font titleFont,
                       Font headerFont,
                       Font normalFont,
                       Font boldFont) LoadFonts(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            using (Stream fontStream = assembly.GetManifestResourceStream(resourceName))
            {
                // A resource name that does not match an embedded resource gives a null stream, so
                // this throws instead of creating a font.
                if (fontStream == null)
                {
                    throw new Exception($"فایل فونت پیدا نشد: {resourceName}");
                }

                using (var ms = new MemoryStream())
                {
                    // The stream is copied into memory because CreateFont takes the font data as a
                    // byte array.
                    fontStream.CopyTo(ms);
                    byte[] fontBytes = ms.ToArray();

                    // Identity-H encoding with embedding writes the glyphs into the PDF, and the
                    // resource name serves as the font name.
                    var baseFont = BaseFont.CreateFont(resourceName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED, true, fontBytes, null);

                    // All four fonts share one base font and differ only in size and weight.
                    var titleFont = new Font(baseFont, 12, Font.BOLD);
                    var headerFont = new Font(baseFont, 9, Font.BOLD);
                    var normalFont = new Font(baseFont, 7, Font.NORMAL);
                    var boldFont = new Font(baseFont, 7, Font.BOLD);

                    return (baseFont, titleFont, headerFont, normalFont, boldFont);
                }
            }
        }
    }
}
