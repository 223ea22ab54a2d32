/*
 * Declares account operations. Adds, updates and deletes carry a user name, lists are scoped by
 * company and financial year, and a repair pass can ask the user questions through a callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IHesabService
    {
        Task<int> AddAsync(Hesab hesab, string userName);
        Task UpdateAsync(Hesab hesab, string userName);
        Task<Hesab?> GetByIdAsync(int hesabId);
        Task<IEnumerable<Hesab>> GetAllAsync(int companyId, int financialYearId);
        Task<IEnumerable<Hesab>> GetTreeStructureAsync(int companyId, int financialYearId);
        Task DeleteAsync(int hesabId, string userName);
        Task FixAccountsAsync(int companyId, int financialYearId, Func<string, Task<bool>> askUserAsync);
        /// <summary>
        /// Unlike FixAccountsAsync, the question callback here may be null, and the call returns a
        /// list of strings.
        /// </summary>
        Task<List<string>> FixAccountsWithLogAsync(int companyId, int financialYearId, Func<string, Task<bool>>? askUserAsync);
    }
}
