/*
 * Manages companies' financial years through the unit of work: reads, per-company lists, add,
 * update and delete. Each write is validated first and saved with CompleteAsync. Add and delete
 * both end by looking for a default year and, when none is found, calling SetDefaultAsync, which
 * rewrites IsDefault on every year of the company inside a transaction.
 * EnsureDateInFinancialYearAsync checks a Unix time against one year's bounds and throws with
 * Shamsi dates when it falls outside.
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
using Lantavia.UI.Helper;

namespace Lantavia.Business.Services
{
    public class FinancialYearService : IFinancialYearService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly FinancialYearValidator _validator;

        public FinancialYearService(IUnitOfWork unitOfWork, FinancialYearValidator validator)
        {
            _unitOfWork = unitOfWork;
            _validator = validator;
        }

        /// <summary>
        /// دریافت یک سال مالی بر اساس شناسه.
        /// </summary>
        public async Task<FinancialYear?> GetByIdAsync(int id, bool asNoTracking = false)
        {
            return await _unitOfWork.FinancialYears.GetByIdAsync(id, asNoTracking);
        }

        /// <summary>
        /// دریافت تمام سال‌های مالی همه شرکت‌ها.
        /// </summary>
        public async Task<IEnumerable<FinancialYear>> GetAllForAllCompanyAsync(bool asNoTracking = false)
        {
            return await _unitOfWork.FinancialYears.GetAllAsync(asNoTracking);
        }

        /// <summary>
        /// دریافت تمام سال‌های مالی یک شرکت خاص.
        /// </summary>
        public async Task<IEnumerable<FinancialYear>> GetAllAsync(int companyId, bool asNoTracking = false)
        {
            // The company filter is applied to the query, so only that company's rows are loaded;
            // AsNoTracking is added only when asked for.
            var query = _unitOfWork.FinancialYears
                .Query()
                .Where(fy => fy.CompanyId == companyId);

            if (asNoTracking)
                query = query.AsNoTracking();

            return await query.ToListAsync();
        }

        /// <summary>
        /// افزودن سال مالی جدید.
        /// </summary>
        public async Task AddAsync(FinancialYear financialYear)
        {
            // Validation runs before anything is added, so a rejected year leaves the unit of work
            // untouched.
            await _validator.ValidateForAddAsync(financialYear);

            await _unitOfWork.FinancialYears.AddAsync(financialYear);
            await _unitOfWork.CompleteAsync();

            // The year is saved first, then the default check runs, and SetDefaultAsync receives
            // the Id the entity carries after that save; the first year added for a company thus
            // becomes its default.
            var defaultYear = await GetDefaultAsync(financialYear.CompanyId);
            if (defaultYear == null)
            {
                // اگر سال پیش‌فرضی وجود ندارد، این سال را پیش‌فرض کن
                await SetDefaultAsync(financialYear.Id, financialYear.CompanyId);
            }
        }

        /// <summary>
        /// به‌روزرسانی سال مالی موجود.
        /// </summary>
        public async Task UpdateAsync(FinancialYear financialYear)
        {
            await _validator.ValidateForUpdateAsync(financialYear);

            _unitOfWork.FinancialYears.Update(financialYear);
            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// حذف سال مالی بر اساس شناسه.
        /// </summary>
        public async Task DeleteAsync(int id)
        {
            // A missing id throws here, before the validator's delete check is reached.
            var entity = await _unitOfWork.FinancialYears.GetByIdAsync(id);
            if (entity == null)
                throw new InvalidOperationException("سال مالی موردنظر یافت نشد.");

            await _validator.ValidateForDeleteAsync(id);

            _unitOfWork.FinancialYears.Remove(entity);
            await _unitOfWork.CompleteAsync();

            // The removal is already committed when this runs, so deleting the default year leaves
            // the company with no default until the block below picks one.
            var defaultYear = await GetDefaultAsync(entity.CompanyId);
            if (defaultYear == null) // بررسی اینکه آیا سال پیش‌فرض وجود ندارد
            {
                // Whichever year FindAsync returns first becomes the default; if the company has
                // no years left, nothing is set.
                var nextYear = (await _unitOfWork.FinancialYears
                    .FindAsync(fy => fy.CompanyId == entity.CompanyId))
                    .FirstOrDefault();

                if (nextYear != null)
                    await SetDefaultAsync(nextYear.Id, entity.CompanyId); // انتصاب خودکار به سال مالی بعدی
            }
        }

        /// <summary>
        /// دریافت سال مالی پیش‌فرض به‌صورت AsNoTracking.
        /// </summary>
        public async Task<FinancialYear?> GetDefaultAsync(int companyId)
        {
            // Returns an untracked entity, so changing it does not mark it for saving; if several
            // years are flagged default, it returns only one of them.
            return await _unitOfWork.FinancialYears
                .Query()
                .AsNoTracking()
                .FirstOrDefaultAsync(fy => fy.CompanyId == companyId && fy.IsDefault);
        }

        /// <summary>
        /// تنظیم سال مالی پیش‌فرض برای یک شرکت.
        /// </summary>
        public async Task SetDefaultAsync(int id, int companyId)
        {
            // The transaction makes clearing the old flags and setting the new one a single
            // change, so a failure cannot leave a company with two defaults or none.
            _unitOfWork.BeginTransaction(); // آغاز تراکنش
            try
            {
                // ابتدا تمام سال‌های مالی آن شرکت را بگیر
                var years = await _unitOfWork.FinancialYears.FindAsync(fy => fy.CompanyId == companyId);
                if (years == null || !years.Any())
                    throw new InvalidOperationException("هیچ سال مالی‌ای برای این شرکت یافت نشد.");

                foreach (var year in years)
                {
                    // Each year's flag is set from an id comparison. Example: for years 3, 5 and 7
                    // with id 5, only year 5 gets true. An id outside the company's years clears
                    // every flag.
                    year.IsDefault = year.Id == id;
                    _unitOfWork.FinancialYears.Update(year);
                }

                await _unitOfWork.CompleteAsync();
                _unitOfWork.CommitTransaction(); // تأیید تراکنش
            }
            catch
            {
                // Any failure, including the empty-company check above, is rolled back and
                // rethrown as the same generic exception, so the original message is not passed
                // on.
                _unitOfWork.RollbackTransaction();
                throw new InvalidOperationException("خطا در تنظیم سال مالی پیش‌فرض. عملیات لغو شد.");
            }
        }

        /// <summary>
        /// بررسی وجود حداقل یک سال مالی برای یک شرکت.
        /// </summary>
        public async Task<bool> HasAnyYearAsync(int companyId)
        {
            return await _unitOfWork.FinancialYears
                .Query()
                .AnyAsync(fy => fy.CompanyId == companyId);
        }

        public async Task EnsureDateInFinancialYearAsync(long unixTime, int financialYearId)
        {
            var financialYear = await _unitOfWork.FinancialYears.Query().FirstOrDefaultAsync(fy => fy.Id == financialYearId);

            if (financialYear == null)
                throw new InvalidOperationException("سال مالی مورد نظر یافت نشد.");

            // Both bounds are inclusive. Example: with start 100 and end 200, time 200 passes
            // while 201 throws.
            if (unixTime < financialYear.StartDateUnix || unixTime > financialYear.EndDateUnix)
            {
                var selectedDate = DateConverter.ConvertUnixToPersianDate(unixTime);
                string startDate = financialYear.StartDateShamsi;
                string endDate = financialYear.EndDateShamsi;

                throw new InvalidOperationException(
                    $"تاریخ انتخاب شده ({selectedDate}) در بازه سال مالی قرار ندارد.\nبازه سال مالی: {startDate} تا {endDate}"
                );
            }
        }
    }
}
