/*
 * Describes one selectable document source: its enum type, display name, description, Material
 * Design icon kind and color string, and IsEnabled and IsPurchased flags, both false by default.
 */
using MaterialDesignThemes.Wpf;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.UI
{
    public class SanadSourceOption
    {
        public SanadSourceSystemEnum SourceType { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public PackIconKind IconKind { get; set; }
        public string IconColor { get; set; }
        public bool IsEnabled { get; set; } = false;
        public bool IsPurchased { get; set; } = false;
    }
}
