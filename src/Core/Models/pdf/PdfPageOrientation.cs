/*
 * Enum with two page layouts for PDF models: Portrait (0), the default, and Landscape (1).
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Lantavia.Core.Models.pdf
{
    public enum PdfPageOrientation
    {
        Portrait,
        Landscape
    }
}
