/*
 * Renders account groups and their accounts into a right-to-left A4 PDF. The output has a title, a
 * four-column table (group, Kol, Moein, Tafsili) in which each row spells out one path through the
 * account tree, a summary of counts per level, and a "page N of total" footer. GeneratePdf drives
 * everything: it loads the fonts, attaches each account to its group and links nodes by ParentId.
 * It then walks each group's root accounts depth-first through AddRowsForNode and
 * AddRowsForNodeRecursive. FillCellForLevel picks each account's column from its level, not from
 * its depth in the tree.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Enums;

namespace Lantavia.UI.Helper.Pdf
{
    /// <summary>
    /// ارتقا یافته AccountTreePdfDocument با سلسله‌مراتبی‌سازی حساب‌ها
    /// </summary>
    public class AccountTreePdfDocumentV2
    {
        /// <summary>
        /// Input groups; a null Hesabs list on a group is treated as empty.
        /// </summary>
        private readonly List<AccountGroup> _groups;
        private readonly bool _isLandscape;
        /// <summary>
        /// The font fields stay null until InitializeFonts runs, so every cell must be built after
        /// GeneratePdf has called it.
        /// </summary>
        private BaseFont vazirFont;
        private Font titleFont;
        private Font headerFont;
        private Font normalFont;
        private Font boldFont;

        public AccountTreePdfDocumentV2(List<AccountGroup> groups, bool isLandscape = false)
        {
            _groups = groups ?? throw new ArgumentNullException(nameof(groups));
            _isLandscape = isLandscape;
        }

        public void GeneratePdf(string filePath)
        {
            InitializeFonts();

            // Rotate turns A4 into landscape; all four margins are 30 points.
            Rectangle pageSize = _isLandscape ? PageSize.A4.Rotate() : PageSize.A4;

            // FileMode.Create overwrites any existing file at this path, and FileShare.None keeps
            // other handles out until the PDF is finished.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var document = new Document(pageSize, 30f, 30f, 30f, 30f))
            {
                var writer = PdfWriter.GetInstance(document, fs);
                writer.RunDirection = PdfWriter.RUN_DIRECTION_RTL;
                // The page event has to be attached before document.Open, otherwise its
                // OnOpenDocument never runs and the page-total template is never created.
                writer.PageEvent = new FooterEvent(vazirFont);

                document.Open();

                // ---------- عنوان ----------
                AddTitle(document);

                // ---------- جمع‌آوری حساب‌ها ----------
                var allHesabs = _groups
                    .SelectMany(g => (g.Hesabs ?? new List<Hesab>()).Select(h =>
                    {
                        // This mutates the caller's models. The group filter below matches
                        // accounts by AccountGroup.Id, so it depends on this assignment.
                        h.AccountGroup = g; // متصل کردن گروه برای استفاده بعدی
                        return h;
                    }))
                    .ToList();

                // ---------- ساخت درخت سلسله‌مراتبی حساب‌ها ----------
                var lookup = allHesabs.ToDictionary(h => h.Id, h => new PdfHesabNode(h));

                // اتصال پدر و فرزندها
                foreach (var node in lookup.Values)
                {
                    // Parents are looked up across all groups, so a node's Children can include
                    // accounts that belong to another group.
                    if (node.Model.ParentId.HasValue && lookup.TryGetValue(node.Model.ParentId.Value, out var parentNode))
                    {
                        parentNode.Children.Add(node);
                        node.Parent = parentNode;
                    }
                }

                // ---------- ستون‌های سطوح ----------
                var levelColumns = new List<string> { "گروه", "کل", "معین" };
                // The fourth column sits at index 3, which is where FillCellForLevel puts Tafsili
                // accounts.
                levelColumns.Add("تفصیلی");

                var table = new PdfPTable(levelColumns.Count)
                {
                    RunDirection = PdfWriter.RUN_DIRECTION_RTL,
                    WidthPercentage = 100
                };
                // All four columns get equal relative widths.
                var widths = Enumerable.Repeat(1f, levelColumns.Count).ToArray();
                table.SetWidths(widths);

                // ---------- سرستون ----------
                foreach (var c in levelColumns) table.AddCell(CreateCell(c, boldFont, BaseColor.LightGray, align: Element.ALIGN_CENTER));

                // ---------- محتوای درخت ----------
                foreach (var group in _groups.OrderBy(g => g.IsSystemGroup ? 0 : 1).ThenBy(g => g.Order))
                {
                    var groupHesabs = allHesabs.Where(h => h.AccountGroup != null && h.AccountGroup.Id == group.Id).ToList();
                    // A group with no accounts still gets one row: its name followed by three
                    // blank cells.
                    if (!groupHesabs.Any())
                    {
                        // هیچ حساب فعلی در این گروه
                        table.AddCell(CreateCell(group.Name, normalFont));
                        // Every row must add exactly totalColumns cells; PdfPTable wraps cells
                        // into rows by count, so a short row would shift every later cell.
                        for (int i = 1; i < levelColumns.Count; i++) table.AddCell(CreateCell("", normalFont));
                        continue;
                    }

                    // ترتیب حساب‌ها در گروه بر اساس کد
                    var roots = groupHesabs.Where(h => !h.ParentId.HasValue || (h.ParentId.HasValue && !groupHesabs.Any(x => x.Id == h.ParentId.Value)))
                                           .OrderBy(h => h.Code).ToList();

                    // چون درخت سلسله‌مراتبی است، باید پیمایش DFS انجام شود تا چینش اصولی باقی بماند
                    foreach (var root in roots)
                    {
                        // Roots are accounts with no parent, or whose parent is outside this
                        // group, in Code order. A root that has children gets no row of its own
                        // and appears only inside its descendants' rows.
                        AddRowsForNode(table, root, group, lookup, levelColumns.Count, normalFont);
                    }
                }

                document.Add(table);

                // ---------- خلاصه ----------
                AddSummary(document, allHesabs);

                // Closing the document fires OnCloseDocument, which writes the page total. This
                // must happen before the FileStream is disposed.
                document.Close();
            }
        }

        private void AddTitle(Document document)
        {
            var titleTable = new PdfPTable(1) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 100 };
            var titleCell = new PdfPCell(new Phrase("درخت حساب‌ها", titleFont))
            {
                HorizontalAlignment = Element.ALIGN_CENTER,
                Border = Rectangle.NO_BORDER,
                PaddingBottom = 10
            };
            titleTable.AddCell(titleCell);
            document.Add(titleTable);
        }

        // تابع بازگشتی برای نوشتن سطرها
        private void AddRowsForNode(
                PdfPTable table,
                Hesab root,
                AccountGroup group,
                Dictionary<int, PdfHesabNode> lookup,
                int totalColumns,
                Font font)
        {
            // root همیشه یک Hesab است
            var rootNode = lookup[root.Id];

            // Leaf
            if (rootNode.Children == null || rootNode.Children.Count == 0)
            {
                // A leaf root gives one row: the group name plus the account in its level column,
                // with every other cell blank.
                var rowArr = new string[totalColumns];
                rowArr[0] = group.Name;

                FillCellForLevel(rowArr, rootNode.Model);

                foreach (var c in rowArr)
                    table.AddCell(CreateCell(c ?? "", font));

                return;
            }

            foreach (var child in rootNode.Children.OrderBy(c => c.Model.Code))
            {
                // اگر child خودش فرزند دارد، DFS ادامه بده
                if (child.Children != null && child.Children.Count > 0)
                {
                    // For a chain Kol K, Moein M, Tafsili T, this call writes the single row
                    // [group, K, M, T], because the recursive method fills in K through
                    // FillAncestors.
                    AddRowsForNodeRecursive(table, rootNode, child, group, totalColumns, normalFont);
                }
                else
                {
                    // A leaf child gives a row holding both the root and the child, e.g. Kol K
                    // with leaf Moein M2 gives [group, K, M2, ""].
                    var rowArr = new string[totalColumns];
                    rowArr[0] = group.Name;

                    // قرار دادن parent و child در سطوح مناسب
                    FillCellForLevel(rowArr, rootNode.Model);
                    FillCellForLevel(rowArr, child.Model);

                    foreach (var c in rowArr)
                        table.AddCell(CreateCell(c ?? "", font));
                }
            }
        }

        /// <summary>
        /// پیمایش بازگشتی فقط برای حساب‌هایی که فرزند دارند.
        /// </summary>
        private void AddRowsForNodeRecursive(
            PdfPTable table,
            PdfHesabNode parent,
            PdfHesabNode child,
            AccountGroup group,
            int totalColumns,
            Font font)
        {
            // اگر child Leaf است: ما سطری می‌سازیم با parent و child و group
            if (child.Children == null || child.Children.Count == 0)
            {
                var rowArr = new string[totalColumns];
                rowArr[0] = group.Name;
                FillCellForLevel(rowArr, parent.Model);
                FillCellForLevel(rowArr, child.Model);

                foreach (var c in rowArr)
                    table.AddCell(CreateCell(c ?? "", font));
                return;
            }

            // child خودش فرزند دارد -> برای هر نوه یک سطر با parent و child و نوه
            foreach (var grand in child.Children.OrderBy(c => c.Model.Code))
            {
                // One row per grandchild, built from the parent's in-group ancestor chain, the
                // child and the grandchild; sibling order follows Code.
                var rowArr = new string[totalColumns];
                rowArr[0] = group.Name;
                FillAncestors(rowArr, parent, group);
                FillCellForLevel(rowArr, child.Model);
                FillCellForLevel(rowArr, grand.Model);

                foreach (var c in rowArr)
                    table.AddCell(CreateCell(c ?? "", font));

                // اگر grand خودش فرزند دارد، ادامه بده
                if (grand.Children != null && grand.Children.Count > 0)
                {
                    // The grandchild's own row is already written here; the recursive call adds
                    // rows for its children, with the current child passed in as their parent.
                    AddRowsForNodeRecursive(table, child, grand, group, totalColumns, font);
                }
            }
        }


        /// <summary>
        /// Fills the columns for the node and its ancestors, root first, and stops at the first
        /// ancestor whose group differs from the current group.
        /// </summary>
        private void FillAncestors(string[] row, PdfHesabNode node, AccountGroup group)
        {
            if (node == null || node.Model.AccountGroup?.Id != group.Id) return;
            FillAncestors(row, node.Parent, group);
            FillCellForLevel(row, node.Model);
        }

        /// <summary>
        /// Writes "Code - Title" into the column for the account's level. If two accounts share a
        /// level, the one written later overwrites the earlier.
        /// </summary>
        private void FillCellForLevel(string[] row, Hesab h)
        {
            if (h == null) return;
            // Kol maps to column 1, Moein to 2, Tafsili to 3, and any other level falls back to 1,
            // the Kol column.
            int idx = h.Level switch
            {
                HesabLevel.Kol => 1,
                HesabLevel.Moein => 2,
                HesabLevel.Tafsili => 3,
                _ => 1,
            };
            // Clamps the index to the last column, in case the row is narrower than the index.
            if (idx >= row.Length) idx = row.Length - 1;
            row[idx] = $"{h.Code} - {h.Title}";
        }

        /// <summary>
        /// The default align of 0 is Element.ALIGN_LEFT; null text becomes an empty phrase.
        /// </summary>
        private PdfPCell CreateCell(string text, Font font, BaseColor bg = null, int align = 0)
        {
            var cell = new PdfPCell(new Phrase(text ?? "", font))
            {
                HorizontalAlignment = align,
                VerticalAlignment = PdfPCell.ALIGN_MIDDLE,
                Padding = 4
            };
            if (bg != null) cell.BackgroundColor = bg;
            return cell;
        }

        /// <summary>
        /// Counts cover the accounts of every group, not only those that were written as table
        /// rows.
        /// </summary>
        private void AddSummary(Document doc, List<Hesab> allHesabs)
        {
            // نمایش یک جدول خلاصه — تعداد حساب‌ها در سطوح
            var kolCount = allHesabs.Count(h => h.Level == HesabLevel.Kol);
            var moeinCount = allHesabs.Count(h => h.Level == HesabLevel.Moein);
            // Any level at or above Tafsili in enum order is counted here, which is why the label
            // says the total.
            var tafsiliCount = allHesabs.Count(h => h.Level >= HesabLevel.Tafsili);

            // Half-page width with 20 points of space above, so the summary sits apart from the
            // account table.
            var summary = new PdfPTable(2) { RunDirection = PdfWriter.RUN_DIRECTION_RTL, WidthPercentage = 50, SpacingBefore = 20 };
            summary.AddCell(CreateCell("تعداد حساب‌های کل:", boldFont));
            summary.AddCell(CreateCell(kolCount.ToString(), normalFont));
            summary.AddCell(CreateCell("تعداد حساب‌های معین:", boldFont));
            summary.AddCell(CreateCell(moeinCount.ToString(), normalFont));
            summary.AddCell(CreateCell("تعداد حساب‌های تفصیلی (جمع):", boldFont));
            summary.AddCell(CreateCell(tafsiliCount.ToString(), normalFont));
            doc.Add(summary);
        }

        private void InitializeFonts()
        {
            // LoadFonts returns five values from the embedded font resource; headerFont is stored
            // but not used by the shown drawing code.
            var (vf, title, header, normal, bold) = FontManager.LoadFonts("Lantavia.UI.Resources.Fonts.Vazir.ttf");
            vazirFont = vf;
            titleFont = title;
            headerFont = header;
            normalFont = normal;
            boldFont = bold;
        }

        /// <summary>
        /// Draws "page N of " on each page and stamps a shared template beside it. That template is
        /// filled only when the document closes, so every page shows the final page count.
        /// </summary>
        private class FooterEvent : PdfPageEventHelper
        {
            private readonly BaseFont font;
            private readonly Font footerFont;
            /// <summary>
            /// One template is reused on all pages; anything written into it appears on each of
            /// them.
            /// </summary>
            private PdfTemplate totalTemplate;

            public FooterEvent(BaseFont f)
            {
                font = f;
                footerFont = new Font(font, 7);
            }

            public override void OnOpenDocument(PdfWriter writer, Document document)
            {
                totalTemplate = writer.DirectContent.CreateTemplate(50, 50);
            }

            public override void OnEndPage(PdfWriter writer, Document document)
            {
                PdfContentByte cb = writer.DirectContent;
                // The footer baseline sits 10 points below the content area's bottom edge.
                float y = document.Bottom - 10;
                string label = $"صفحه {writer.PageNumber} از ";
                ColumnText.ShowTextAligned(cb, Element.ALIGN_CENTER, new Phrase(label, footerFont), document.PageSize.Width / 2, y, 0, PdfWriter.RUN_DIRECTION_RTL, 0);
                // The template is placed right of centre, offset by the font size, to sit next to
                // the centred label.
                cb.AddTemplate(totalTemplate, document.PageSize.Width / 2 + footerFont.Size, y);
            }

            public override void OnCloseDocument(PdfWriter writer, Document document)
            {
                totalTemplate.BeginText();
                totalTemplate.SetFontAndSize(font, 7);
                // When the document closes, the writer's page number is one past the last page,
                // hence the subtraction.
                totalTemplate.ShowText($"{writer.PageNumber - 1}");
                totalTemplate.EndText();
            }
        }

        // کلاس داخلی برای درخت پدر/فرزند
        private class PdfHesabNode
        {
            /// <summary>
            /// Wraps an account with the links built in GeneratePdf; Children starts empty, so a
            /// leaf is a node whose list is still empty.
            /// </summary>
            public Hesab Model { get; }
            public PdfHesabNode Parent { get; set; }
            public List<PdfHesabNode> Children { get; } = new List<PdfHesabNode>();

            public PdfHesabNode(Hesab model)
            {
                Model = model;
            }
        }
    }
}
