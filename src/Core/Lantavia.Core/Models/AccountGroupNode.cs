/*
 * Tree node for an account group, with IsGroup fixed to true and system-group data; ToString puts
 * a bracketed group tag before Title.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;


namespace Lantavia.Core.Models
{
    public class AccountGroupNode : TreeNodeBase
    {
        public int Id { get; set; }
        public bool IsSystemGroup { get; set; }
        public override bool IsGroup => true;
        public MahiyatHesab DefaultMahiyat { get; set; }
        public AccountGroupType? SystemType { get; set; }
        public int Order { get; set; } = 0;

        public override string ToString() => $"[گروه] {Title}";
    }
}
