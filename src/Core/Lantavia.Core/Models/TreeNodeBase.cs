/*
 * Abstract base for tree nodes: subclasses define IsGroup, Title is set through SetProperty,
 * DisplayName mirrors Title, and Children can hold any mix of node types.
 */
using System.Collections.ObjectModel;
using Lantavia.UI.ViewModels;

namespace Lantavia.Core.Models
{
    public abstract class TreeNodeBase : ViewModelBase
    {
        public abstract bool IsGroup { get; }

        private string _title;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string DisplayName => Title;

        public ObservableCollection<TreeNodeBase> Children { get; set; } = new ObservableCollection<TreeNodeBase>();
    }
}
