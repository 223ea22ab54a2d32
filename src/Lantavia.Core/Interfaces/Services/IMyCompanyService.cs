/*
 * Declares data operations on the user's own companies, with optional untracked reads and a single
 * default company that can be looked up or changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IMyCompanyService
    {
        Task<MyCompany?> GetByIdAsync(int id, bool asNoTracking = false);
        Task<IEnumerable<MyCompany>> GetAllAsync(bool asNoTracking = false);
        Task AddAsync(MyCompany company);
        Task UpdateAsync(MyCompany company);
        Task DeleteAsync(int id);
        /// <summary>
        /// Takes no id and may return null, so callers must handle the case of no default company.
        /// </summary>
        Task<MyCompany?> GetDefaultAsync();
        Task SetDefaultAsync(int id);
        Task<bool> HasDefaultCompanyAsync();
    }
}
