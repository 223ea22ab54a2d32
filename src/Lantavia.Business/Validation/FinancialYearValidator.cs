/*
 * Enforces the business rules for adding, updating and deleting financial years before anything is
 * saved, using the unit of work's repositories. Each public method returns nothing on success and
 * throws InvalidOperationException with a user-facing message at the first rule that fails. Add
 * and update share the same title, date-order and overlap checks, then each adds its own checks.
 * Delete refuses to go ahead while documents or accounts still point at the year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Business.Validation;

public class FinancialYearValidator
{
    private readonly IUnitOfWork _unitOfWork;

    public FinancialYearValidator(IUnitOfWork unitOfWork)
    {
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// The shared checks run first, then a query rejects a second year with the same title in the
    /// same company.
    /// </summary>
    public async Task ValidateForAddAsync(FinancialYear fy)
    {
        await ValidateCommonAsync(fy);

        bool exists = await _unitOfWork.FinancialYears.AnyAsync(x =>
            x.CompanyId == fy.CompanyId && x.Title == fy.Title);
        if (exists)
            throw new InvalidOperationException("عنوان سال مالی برای این شرکت قبلاً ثبت شده است. لطفاً عنوان دیگری انتخاب کنید.");
    }

    /// <summary>
    /// The title check leaves out the record's own Id, so keeping the current title is allowed.
    /// After that, every document of this year is loaded and tested against the new range.
    /// </summary>
    public async Task ValidateForUpdateAsync(FinancialYear fy)
    {
        await ValidateCommonAsync(fy);

        bool exists = await _unitOfWork.FinancialYears.AnyAsync(x =>
            x.CompanyId == fy.CompanyId && x.Title == fy.Title && x.Id != fy.Id);
        if (exists)
            throw new InvalidOperationException("عنوان سال مالی برای این شرکت قبلاً ثبت شده است. لطفاً عنوان دیگری انتخاب کنید.");

        // بررسی تداخل تاریخی اسناد با بازه جدید سال مالی
        var relatedSanads = await _unitOfWork.Sanads.Query()
            .Where(s => s.FinancialYearId == fy.Id)
            .ToListAsync();

        var invalidSanads = new List<string>();
        foreach (var sanad in relatedSanads)
        {
            // Both bounds are inclusive. With a range of 100–200, documents dated 100 or 200 stay
            // valid and one dated 201 is collected.
            if (sanad.TarikhSanadUnix < fy.StartDateUnix || sanad.TarikhSanadUnix > fy.EndDateUnix)
            {
                invalidSanads.Add(sanad.ShomareSanad);
            }
        }

        if (invalidSanads.Any())
        {
            int count = invalidSanads.Count;
            // The message gives the full count but lists at most five numbers. For example, 12
            // documents out of range are reported as 12 with the first five shown.
            string sampleList = string.Join("، ", invalidSanads.Take(5));
            string message = $"تغییر بازه تاریخی سال مالی باعث می‌شود {count} سند در این بازه قرار نگیرند. " +
                             $"لیست نمونه: {sampleList}\n" +
                             "لطفاً ابتدا این اسناد را منتقل یا حذف کنید یا بازه تاریخی مناسبی انتخاب کنید.";
            throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// A missing year throws at once. Otherwise documents and accounts are checked separately, and
    /// any findings are joined into one exception.
    /// </summary>
    public async Task ValidateForDeleteAsync(int id)
    {
        var year = await _unitOfWork.FinancialYears.GetByIdAsync(id);
        if (year == null)
            throw new InvalidOperationException("سال مالی موردنظر یافت نشد.");

        var messages = new List<string>();

        // بررسی اسناد مرتبط
        var relatedSanads = await _unitOfWork.Sanads.Query()
            .Where(s => s.FinancialYearId == id)
            .Select(s => s.ShomareSanad)
            .Take(5)
            .ToListAsync();

        // The query stops at five rows, so the count in the message is at most 5, even when more
        // documents exist. The same holds for accounts below.
        if (relatedSanads.Any())
        {
            var sanadsList = string.Join("، ", relatedSanads);
            messages.Add($"تعدادی سند حسابداری ({relatedSanads.Count} عدد) مانند: {sanadsList}");
        }

        // بررسی حساب‌های مرتبط
        var relatedAccounts = await _unitOfWork.Hesabs.Query()
            .Where(h => h.FinancialYearId == id)
            .Select(h => h.Code)
            .Take(5)
            .ToListAsync();

        if (relatedAccounts.Any())
        {
            var accountsList = string.Join("، ", relatedAccounts);
            messages.Add($"تعدادی حساب ({relatedAccounts.Count} عدد) مانند: {accountsList}");
        }

        if (messages.Any())
        {
            var fullMessage = $"حذف سال مالی '{year.Title}' امکان‌پذیر نیست زیرا داده‌های مرتبط زیر وجود دارند:\n" +
                              string.Join("\n", messages) +
                              "\n\nبرای حذف سال مالی، ابتدا داده‌های مرتبط را حذف یا منتقل کنید.";
            throw new InvalidOperationException(fullMessage);
        }
    }

    private async Task ValidateCommonAsync(FinancialYear fy)
    {
        if (string.IsNullOrWhiteSpace(fy.Title))
            throw new InvalidOperationException("عنوان سال مالی الزامی است.");
        // The whitespace check comes first, so Length is never read on a null title.
        if (fy.Title.Length > 50)
            throw new InvalidOperationException("طول عنوان سال مالی نباید بیشتر از 50 کاراکتر باشد.");

        // Equal start and end values are rejected as well, so a year spans at least two distinct
        // timestamps.
        if (fy.StartDateUnix >= fy.EndDateUnix)
            throw new InvalidOperationException("تاریخ شروع باید قبل از تاریخ پایان باشد.");

        // This compares the year against the company's other years, leaving out the one with the
        // same Id. It matches when the new start or end falls inside an existing range, or when
        // the new range encloses one. Bounds are inclusive: with 100–200 stored, a new 200–300
        // overlaps, so adjacent years must not share a boundary value.
        bool overlapping = await _unitOfWork.FinancialYears.AnyAsync(x =>
            x.CompanyId == fy.CompanyId &&
            x.Id != fy.Id &&
            (
                (fy.StartDateUnix >= x.StartDateUnix && fy.StartDateUnix <= x.EndDateUnix) ||
                (fy.EndDateUnix >= x.StartDateUnix && fy.EndDateUnix <= x.EndDateUnix) ||
                (fy.StartDateUnix <= x.StartDateUnix && fy.EndDateUnix >= x.EndDateUnix)
            ));

        if (overlapping)
            throw new InvalidOperationException("سال مالی با سال‌های مالی موجود همپوشانی دارد. لطفاً بازه زمانی دیگری انتخاب کنید.");
    }
}
