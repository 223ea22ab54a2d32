/*
 * Tree node for a single account, with IsGroup fixed to false; DisplayCodeTitle joins code and
 * title, so code 1101 with title Cash shows as "1101 - Cash".
 */
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models
{
    public class HesabNode : TreeNodeBase
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public HesabLevel Level { get; set; }
        public bool CanPost { get; set; }
        public bool IsActive { get; set; }
        public MahiyatHesab? Mahiyat { get; set; }
        public int? AccountGroupId { get; set; }
        public override bool IsGroup => false;
        public string DisplayCodeTitle => $"{Code} - {Title}";
    }
}
