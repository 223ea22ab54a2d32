/*
 * A help category with a title, an icon string and an observable list of help items that starts
 * empty.
 */
using System.Collections.ObjectModel;

namespace Lantavia.Core.Models.UI.Help
{
    public class HelpCategory
    {
        public string Title { get; set; }                 // عنوان دسته
        public string Icon { get; set; }                 // آیکون دسته
        public ObservableCollection<HelpItem> Items { get; set; } = new();
    }
}
