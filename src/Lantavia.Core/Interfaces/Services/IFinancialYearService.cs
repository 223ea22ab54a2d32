/*
 * Declares data operations on financial years. Reads can optionally skip tracking, years are
 * listed per company or across all companies, and each company keeps its own default year.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IFinancialYearService
    {
        Task<FinancialYear> GetByIdAsync(int id, bool asNoTracking = false);
        Task<IEnumerable<FinancialYear>> GetAllForAllCompanyAsync(bool asNoTracking = false);
        Task<IEnumerable<FinancialYear>> GetAllAsync(int companyId, bool asNoTracking = false);
        Task AddAsync(FinancialYear financialYear);
        Task UpdateAsync(FinancialYear financialYear);
        Task DeleteAsync(int id);
        Task<FinancialYear> GetDefaultAsync(int companyId);
        /// <summary>
        /// Takes the company id along with the year id, so the default is set for that company.
        /// </summary>
        Task SetDefaultAsync(int id, int companyId);
        Task<bool> HasAnyYearAsync(int companyId);
        /// <summary>
        /// The date arrives as a Unix time value and is checked against the year with the given id.
        /// </summary>
        Task EnsureDateInFinancialYearAsync(long unixTime, int financialYearId);
    }
}
