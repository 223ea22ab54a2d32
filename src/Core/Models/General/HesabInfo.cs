namespace Lantavia.Core.Models.General
{
    /// <summary>
    /// برای Hierarchy نمایش داده شده در UI استفاده می‌شود
    /// </summary>
    public class HesabInfo
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        public Enums.MahiyatHesab? Mahiyat { get; set; }
        public int? AccountGroupId { get; set; }
    }
}
