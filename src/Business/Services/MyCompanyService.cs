/*
 * Wraps the unit of work's company repository: reads pass straight through, and each write is
 * awaited through the validator before the change is queued and saved by one CompleteAsync call.
 * Which company is the default is kept as a flag on each entity. SetDefaultAsync rewrites that
 * flag on every company returned by GetAllAsync inside one transaction. GetDefaultAsync and
 * HasDefaultCompanyAsync read the flag back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Business.Validation;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Services
{
    public class MyCompanyService : IMyCompanyService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly MyCompanyValidator _validator;

        public MyCompanyService(IUnitOfWork unitOfWork, MyCompanyValidator validator)
        {
            _unitOfWork = unitOfWork;
            _validator = validator;
        }

        public async Task<MyCompany> GetByIdAsync(int id, bool asNoTracking = false) => await _unitOfWork.MyCompanies.GetByIdAsync(id, asNoTracking);

        public async Task<IEnumerable<MyCompany>> GetAllAsync(bool asNoTracking = false) => await _unitOfWork.MyCompanies.GetAllAsync(asNoTracking);

        public async Task AddAsync(MyCompany company)
        {
            // If validation throws, nothing has been added to the repository or saved.
            await _validator.ValidateForAddAsync(company);
            await _unitOfWork.MyCompanies.AddAsync(company);
            await _unitOfWork.CompleteAsync();
        }

        public async Task UpdateAsync(MyCompany company)
        {
            await _validator.ValidateForUpdateAsync(company);
            _unitOfWork.MyCompanies.Update(company);
            await _unitOfWork.CompleteAsync();
        }

        public async Task DeleteAsync(int id)
        {
            MyCompany entity = await _unitOfWork.MyCompanies.GetByIdAsync(id);
            // An id with no matching company is a silent no-op: no validation runs and nothing is
            // saved.
            if (entity != null)
            {
                await _validator.ValidateForDeleteAsync(id);
                _unitOfWork.MyCompanies.Remove(entity);
                await _unitOfWork.CompleteAsync();
            }
        }

        public async Task<MyCompany> GetDefaultAsync()
        {
            // Returns null when no company is flagged; if several are flagged, the query has no
            // ordering, so which one comes back is not fixed.
            return await _unitOfWork.MyCompanies.Query().AsNoTracking()
                .FirstOrDefaultAsync(c => c.IsDefault);
        }

        public async Task SetDefaultAsync(int id)
        {
            _unitOfWork.BeginTransaction();
            try
            {
                // Loaded with default tracking, so the Update calls below act on tracked entities
                // that CompleteAsync then saves together.
                IEnumerable<MyCompany> companies = await _unitOfWork.MyCompanies.GetAllAsync();
                foreach (MyCompany company in companies)
                {
                    // For id 5 among companies 3, 5 and 7, only 5 ends up true; an id matching
                    // none leaves every company unflagged.
                    company.IsDefault = company.Id == id;
                    _unitOfWork.MyCompanies.Update(company);
                }

                await _unitOfWork.CompleteAsync();
                _unitOfWork.CommitTransaction();
            }
            catch
            {
                // Any failure, including one from CompleteAsync, rolls back all flag changes, and
                // the original exception is replaced, so callers lose its detail.
                _unitOfWork.RollbackTransaction();
                throw new InvalidOperationException("خطا در تنظیم شرکت پیش\u200Cفرض.");
            }
        }

        public async Task<bool> HasDefaultCompanyAsync()
        {
            return await _unitOfWork.MyCompanies.Query().AnyAsync(c => c.IsDefault);
        }
    }
}
