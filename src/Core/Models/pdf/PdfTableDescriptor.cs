/*
 * Layout settings for an iTextSharp PDF table whose rows are of type T: the column list,
 * right-to-left direction on by default, a header background defaulting to light gray, header,
 * body and bold fonts left unset, a cell padding of 5, and an alternate row shade of RGB
 * 245,245,245 that is off by default.
 */
using System.Collections.Generic;
using iTextSharp.text;

namespace Lantavia.Core.Models.pdf
{
    public class PdfTableDescriptor<T>
    {
        public IList<PdfTableColumn<T>> Columns { get; set; } = new List<PdfTableColumn<T>>();

        /// <summary>RTL layout of the table and header </summary>
        public bool RunDirectionRtl { get; set; } = true;

        public BaseColor HeaderBackground { get; set; } = BaseColor.LightGray;
        public Font HeaderFont { get; set; }
        public Font BodyFont { get; set; }
        public Font BoldFont { get; set; }

        public float CellPadding { get; set; } = 5f;
        public bool EnableAlternateRowColor { get; set; } = false;
        public BaseColor AlternateRowColor { get; set; } = new BaseColor(245, 245, 245);
    }
}
