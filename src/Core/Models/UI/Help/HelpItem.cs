/*
 * One help topic with an id, a title, a category name, an icon and an observable list of sections
 * that starts empty.
 */
using System.Collections.ObjectModel;

namespace Lantavia.Core.Models.UI.Help
{
    public class HelpItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Category { get; set; }

        public string Icon { get; set; }
        public ObservableCollection<HelpSection> Sections { get; set; } = new();
    }
}
