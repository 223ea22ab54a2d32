using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.UI;

namespace Lantavia.Business.Services.UI
{
    /// <summary>
    /// سرویس تولید خلاصه اسناد فعال برای نمایش در UI
    /// </summary>
    public interface ISanadSummaryService
    {
        /// <summary>
        /// خلاصه اسناد فعال در بازه زمانی معین را می‌سازد
        /// </summary>
        Task<List<SanadSummaryDto>> BuildSummarySanadsAsync(
            int companyId,
            int financialYearId,
            long fromDate,
            long toDate);
    }
    public interface ISanadSummaryServiceNew
    {
        /// <summary>
        /// خلاصه اسناد فعال در بازه زمانی معین را می‌سازد
        /// </summary>
        Task<List<SanadSummaryDto>> BuildSummarySanadsAsync(
            int companyId,
            int financialYearId,
            long fromDate,
            long toDate);
    }


}
