/*
 * One block of a help topic: a header, text, an icon, a section type, an optional image path and
 * video URL, and an IsTable flag next to an observable list of debit/credit table rows that starts
 * empty.
 */
using System.Collections.ObjectModel;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.Reports;

namespace Lantavia.Core.Models.UI.Help
{
    public class HelpSection
    {
        public string Header { get; set; }             
        public string Text { get; set; }
        public string Icon { get; set; }
        public HelpSectionType Type { get; set; }
        public string ImagePath { get; set; }
        public string VideoUrl { get; set; }
        public bool IsTable { get; set; }
        public ObservableCollection<HelpTableRow> TableRows { get; set; } = new();
    }
}
