/*
 * Header of a summarized document: company, year, optional month, type, status, description, and
 * the date both as Unix time and as preformatted Shamsi text, which are set separately and not
 * kept in step here. It also holds a list of per-account rows that starts empty rather than null.
 */
using System.Collections.Generic;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.UI
{
    public class SanadSummaryDto
    {
        public int CompanyId { get; set; }
        public int FinancialYearId { get; set; }
        public int? Mah { get; set; }
        public NoeSanadEnum NoeSanad { get; set; }
        public VaziatSanadEnum VaziatSanad { get; set; }
        public string SharhSanad { get; set; }
        public long TarikhSanadUnix { get; set; }
        public string TarikhSanadShamsi { get; set; }

        // لیست ردیف‌های کامل (بدهکار و بستانکار)
        public List<SanadItemSummaryDto> SanadItems { get; set; } = new List<SanadItemSummaryDto>();
    }
}
