using System.Collections.Generic;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase
{
    public class AccountGroup
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;

        public AccountGroupType? SystemType { get; set; } // null -> custom group در صورت

        // سمت:
        // - Asset / Expense => Debit
        // - Liability / Equity / Revenue => Credit <- تشخیص سمت منطقاً بر عهده خود کاربر است
        public MahiyatHesab DefaultMahiyat { get; set; }


        public int Order { get; set; } = 0;

        // نگاشت به گزارش مالی:
        public FinancialStatementType? FinancialStatementType { get; set; } // BalanceSheet | IncomeStatement | null


        public bool IsSystemGroup => SystemType != null;
        public int? CompanyId { get; set; }
        public int? FinancialYearId { get; set; }



        public ICollection<Hesab> Hesabs { get; set; } = new List<Hesab>();
        public override string ToString() => Name;
    }
}
