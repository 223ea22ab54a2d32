using System;

namespace Lantavia.Core.Models.Reports
{
    public class TrialBalance6Col
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Level { get; set; }

        public decimal OpeningBedehkar { get; set; } // مانده افتتاحیه بدهکار
        public decimal OpeningBestankar { get; set; } // مانده افتتاحیه بستانکار
        public decimal CurrentPeriodBedehkar { get; set; } // گردش دوره بدهکار
        public decimal CurrentPeriodBestankar { get; set; } // گردش دوره بستانکار

        // جمع خودکار پایان دوره
        public decimal NetBalance => OpeningBedehkar + CurrentPeriodBedehkar - (OpeningBestankar + CurrentPeriodBestankar);

        public decimal ClosingBedehkar => NetBalance > 0 ? NetBalance : 0;
        public decimal ClosingBestankar => NetBalance < 0 ? Math.Abs(NetBalance) : 0;
    }
}
