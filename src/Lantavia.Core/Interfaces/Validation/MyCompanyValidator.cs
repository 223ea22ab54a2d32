/*
 * Enforces the rules for storing, editing and deleting companies; it does not save anything
 * itself. Add and update first run the same format checks in ValidateCommonAsync, then query
 * through the unit of work for duplicate names and Tins values. Add also sets IsDefault on the
 * passed company when no stored company is default. The delete checks look up dependent financial
 * years, accounts and documents for the company id. Every failure is an InvalidOperationException
 * with a Persian message for the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Validation
{
    public class MyCompanyValidator
    {
        private readonly IUnitOfWork _unitOfWork;

        public MyCompanyValidator(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// اعتبارسنجی قبل از افزودن شرکت جدید
        /// </summary>
        public async Task ValidateForAddAsync(MyCompany company)
        {
            // Format checks run before any query, so a blank name or missing Tins fails without
            // reaching the database.
            await ValidateCommonAsync(company);

            // بررسی تکراری نبودن نام شرکت
            bool exists = await _unitOfWork.MyCompanies.AnyAsync(x => x.Name == company.Name);
            if (exists)
                throw new InvalidOperationException("نام شرکت قبلاً ثبت شده است.");

            // بررسی تکراری نبودن شماره اقتصادی
            if (!string.IsNullOrWhiteSpace(company.Tins))
            {
                // On add there is no own row to exclude, so any stored company with this Tins
                // blocks it.
                bool tinsExists = await _unitOfWork.MyCompanies.AnyAsync(x => x.Tins == company.Tins);
                if (tinsExists)
                    throw new InvalidOperationException("شماره اقتصادی واردشده قبلاً ثبت شده است.");
            }

            // اگر هیچ شرکت پیش فرضی وجود ندارد این شرکت به صورت پیش فرض تنظیم می‌شود
            bool anyDefault = await _unitOfWork.MyCompanies.AnyAsync(x => x.IsDefault);
            // This changes the caller's object rather than only checking it, so the caller must
            // call this before saving for the flag to be stored; the first company ever added
            // becomes the default.
            if (!anyDefault)
                company.IsDefault = true;
        }

        /// <summary>
        /// اعتبارسنجی قبل از به‌روزرسانی شرکت
        /// </summary>
        public async Task ValidateForUpdateAsync(MyCompany company)
        {
            await ValidateCommonAsync(company);

            // بررسی تکراری نبودن نام شرکت (به جز خود رکورد)
            bool exists = await _unitOfWork.MyCompanies.AnyAsync(x => x.Name == company.Name && x.Id != company.Id);
            // Excluding the company's own Id lets an update keep its current name, while another
            // row with the same name still fails.
            if (exists)
                throw new InvalidOperationException("نام شرکت قبلاً ثبت شده است.");

            // بررسی تکراری نبودن شماره اقتصادی (به جز خود رکورد)
            if (!string.IsNullOrWhiteSpace(company.Tins))
            {
                bool tinsExists = await _unitOfWork.MyCompanies.AnyAsync(x => x.Tins == company.Tins && x.Id != company.Id);
                if (tinsExists)
                    throw new InvalidOperationException("شماره اقتصادی واردشده قبلاً ثبت شده است.");
            }
        }

        /// <summary>
        /// اعتبارسنجی قبل از حذف شرکت
        /// </summary>
        public async Task ValidateForDeleteAsync(int id)
        {
            // A missing company fails here, before the dependency queries run.
            var company = await _unitOfWork.MyCompanies.GetByIdAsync(id);
            if (company == null)
                throw new InvalidOperationException("شرکت مورد نظر یافت نشد.");

            // بررسی وجود سال مالی/درخت حساب/اسناد وابسته قبل از حذف
            var messages = new List<string>();

            // سال‌های مالی مرتبط
            var relatedYears = await _unitOfWork.FinancialYears
                .Query()
                .Where(fy => fy.CompanyId == id)
                .Select(fy => fy.Title)
                .ToListAsync();

            // Years are not capped: every related year title goes into the message.
            if (relatedYears.Any())
            {
                var yearsList = string.Join("، ", relatedYears);
                messages.Add($"سال‌های مالی مرتبط: {yearsList}");
            }

            //  درخت حساب مرتبط
            var relatedAccounts = await _unitOfWork.Hesabs
                .Query()
                .Where(h => h.CompanyId == id)
                .Select(h => h.Code)
                .Take(5)
                .ToListAsync();

            // The count is taken from the at most 5 fetched codes, not from all accounts; with 12
            // accounts the message reports 5.
            if (relatedAccounts.Any())
            {
                var accountsList = string.Join("، ", relatedAccounts);
                messages.Add($"تعدادی حساب مرتبط ({relatedAccounts.Count} عدد) مانند: {accountsList}");
            }

            //  اسناد مرتبط
            var relatedSanads = await _unitOfWork.Sanads
                .Query()
                .Where(s => s.CompanyId == id)
                .Select(s => s.ShomareSanad)
                .Take(5)
                .ToListAsync();

            if (relatedSanads.Any())
            {
                var sanadsList = string.Join("، ", relatedSanads);
                messages.Add($"تعدادی سند حسابداری ({relatedSanads.Count} عدد) مانند: {sanadsList}");
            }

            // All three lookups run before this point, so one exception lists every kind of
            // related data on its own line.
            if (messages.Any())
            {
                var fullMessage = "حذف این شرکت امکان‌پذیر نیست زیرا داده‌های مرتبط زیر وجود دارند:\n" + 
                                 string.Join("\n", messages) + "\n\n" +
                                 "برای حذف شرکت، ابتدا داده‌های مرتبط را حذف یا منتقل کنید.";
                throw new InvalidOperationException(fullMessage);
            }
        }

        /// <summary>
        /// Unlike ValidateForDeleteAsync, this stops at the first kind of related data it finds,
        /// checked in the order years, accounts, documents, and names only that kind.
        /// </summary>
        public async Task ValidateForDeleteAsync1(int id)
        {
            var company = await _unitOfWork.MyCompanies.GetByIdAsync(id);
            if (company == null)
                throw new InvalidOperationException("شرکت موردنظر یافت نشد.");

            // بررسی وجود سال مالی
            bool hasFinancialYears = await _unitOfWork.FinancialYears.AnyAsync(fy => fy.CompanyId == id);
            if (hasFinancialYears)
                throw new InvalidOperationException("این شرکت دارای سال مالی است و نمی‌توان حذف کرد.");

            // بررسی وجود درخت حساب
            bool hasAccounts = await _unitOfWork.Hesabs.AnyAsync(h => h.CompanyId == id);
            if (hasAccounts)
                throw new InvalidOperationException("این شرکت دارای درخت حساب است و امکان حذف آن وجود ندارد.");

            // بررسی وجود اسناد
            bool hasSanads = await _unitOfWork.Sanads.AnyAsync(s => s.CompanyId == id);
            if (hasSanads)
                throw new InvalidOperationException("این شرکت دارای اسناد است و نمی‌توان حذف کرد.");
        }

        /// <summary>
        /// Bounds are inclusive: a 200 character name and a 500 character description pass, while
        /// 201 and 501 fail; a blank description is skipped.
        /// </summary>
        private Task ValidateCommonAsync(MyCompany company)
        {
            if (string.IsNullOrWhiteSpace(company.Name))
                throw new InvalidOperationException("نام شرکت الزامی است.");

            if (company.Name.Length > 200)
                throw new InvalidOperationException("طول نام شرکت نباید بیشتر از 200 کاراکتر باشد.");

            if (!string.IsNullOrWhiteSpace(company.Description) && company.Description.Length > 500)
                throw new InvalidOperationException("طول توضیحات شرکت نباید بیشتر از 500 کاراکتر باشد.");

            if (string.IsNullOrWhiteSpace(company.Tins))
                throw new InvalidOperationException("شماره اقتصادی شرکت الزامی است.");

            return Task.CompletedTask;
        }
    }
}
