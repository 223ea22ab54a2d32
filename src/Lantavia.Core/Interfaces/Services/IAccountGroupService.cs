/*
 * Account group contract scoped by company, with create, read, update and delete methods; create
 * and update also take the acting user name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IAccountGroupService
    {
        Task<IEnumerable<AccountGroup>> GetAllAsync(int companyId, int? financialYearId = null);
        /// <summary>
        /// The financial year is required here, whereas GetAllAsync accepts null for it.
        /// </summary>
        Task<IEnumerable<AccountGroup>> GetAllWithAddSystemGroupsAsync(int companyId, int financialYearId, bool includeHesabs = false, bool asNoTracking = false);

        /// <summary>
        /// The nullable return type lets a missing id yield null.
        /// </summary>
        Task<AccountGroup?> GetByIdAsync(int id);
        Task<int> CreateAsync(AccountGroup group, string userName);
        Task UpdateAsync(AccountGroup group, string userName);
        Task DeleteAsync(int id);

    }
}
