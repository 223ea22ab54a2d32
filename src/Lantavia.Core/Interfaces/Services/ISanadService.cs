/*
 * Declares document operations. These cover listing per company and financial year, with or
 * without items, plus numbering, approval with a final number, reversal and a balance check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface ISanadService
    {
        Task<Sanad> AddAsync(Sanad sanad);
        Task UpdateAsync(Sanad sanad);
        Task DeleteAsync(int sanadId);
        Task<Sanad> GetByIdAsync(int id, bool asNoTracking = false);
        Task<IEnumerable<Sanad>> GetAllAsync(int companyId, int FinancialYearId, bool asNoTracking = false);
        Task<IEnumerable<Sanad>> GetAllWithItemsAsync(int companyId, int FinancialYearId, bool asNoTracking = false);
        /// <summary>
        /// The next number comes back as a string, scoped to one company and financial year.
        /// </summary>
        Task<string> GenerateNextSanadNumberAsync(int companyId, int financialYearId);
        Task ApproveSanadAsync(int sanadId, int sanadFinalNumber);
        Task<Sanad> ReverseSanadAsync(int sanadId);
        /// <summary>
        /// The only synchronous member; it takes a whole Sanad rather than an id.
        /// </summary>
        bool IsBalanced(Sanad sanad);
    }
}
