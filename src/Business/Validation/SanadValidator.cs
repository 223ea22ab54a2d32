/*
 * Validates a Sanad before it is added, updated or deleted, and throws InvalidOperationException
 * with a message at the first rule that fails. Add and update run the same chain in the same
 * order: field and row checks, number uniqueness within the company and FinancialYear, equality of
 * the stored totals, loading the FinancialYear, the date range, and then a Hesab lookup for each
 * row. Update differs only in first requiring the stored record to exist and in excluding its own
 * Id from the uniqueness queries. Delete loads the record with its SanadItems and refuses when a
 * final number is set, the FinancialYear is missing or closed, or rows remain. All data comes from
 * the injected IUnitOfWork, and nothing is written.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Validation
{
    /// <summary>
    /// اعتبارسنج سند حسابداری برای عملیات افزودن و ویرایش
    /// </summary>
    public class SanadValidator
    {
        /// <summary>
        /// The only state the validator holds; every repository read in the validation steps goes
        /// through it.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;

        public SanadValidator(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// اعتبارسنجی سند قبل از افزودن (Add)
        /// </summary>
        public async Task ValidateForAddAsync(Sanad sanad)
        {
            // Rejects null before any step reads a field of the Sanad.
            if (sanad == null) throw new ArgumentNullException(nameof(sanad));

            // Runs first so that later steps can rely on a non-blank ShomareSanad and a non-empty
            // SanadItems; ValidateSanadItemsAccountsAsync enumerates SanadItems without its own
            // null check.
            await ValidateSanadBasicIntegrityAsync(sanad);
            await ValidateSanadUniquenessAsync(sanad, isUpdate: false);
            // Compares only the totals carried on the Sanad itself; the row amounts are not added
            // up in this step.
            ValidateSanadBalance(sanad);
            // The FinancialYear is loaded once here and handed to the date check, so it is not
            // fetched a second time.
            var financialYear = await ValidateAndLoadFinancialYearAsync(sanad.FinancialYearId, sanad.CompanyId);
            await ValidateSanadDateWithinFinancialYearAsync(sanad, financialYear);
            await ValidateSanadItemsAccountsAsync(sanad);
        }
        /// <summary>
        /// اعتبارسنجی سند قبل از ویرایش (Update)
        /// </summary>
        public async Task ValidateForUpdateAsync(Sanad sanad)
        {
            if (sanad == null) throw new ArgumentNullException(nameof(sanad));

            // Serves only as an existence check; the stored values are not compared with the
            // incoming ones.
            var existingSanad = await _unitOfWork.Sanads.GetByIdAsync(sanad.Id, false);
            if (existingSanad == null)
                throw new InvalidOperationException("سند موردنظر برای ویرایش یافت نشد.");

            await ValidateSanadBasicIntegrityAsync(sanad);
            // Passing the Id lets a record keep its own number. For example, updating Id 7 with
            // its unchanged ShomareSanad passes, but taking the number of Id 8 in the same company
            // and year fails.
            await ValidateSanadUniquenessAsync(sanad, isUpdate: true, excludeId: sanad.Id);
            ValidateSanadBalance(sanad);
            var financialYear = await ValidateAndLoadFinancialYearAsync(sanad.FinancialYearId, sanad.CompanyId);
            await ValidateSanadDateWithinFinancialYearAsync(sanad, financialYear);
            await ValidateSanadItemsAccountsAsync(sanad);
        }


        /// <summary>
        /// اعتبارسنجی سند قبل از حذف (Delete)
        /// </summary>
        /// <param name="id">شناسه سند برای حذف</param>
        /// <exception cref="InvalidOperationException">در صورت عدم امکان حذف</exception>
        public async Task ValidateForDeleteAsync(int id)
        {
            // SanadItems is included so that the last check can see whether any rows remain.
            var sanad = await _unitOfWork.Sanads.Query(false)
                .Include(s => s.SanadItems)
                .FirstOrDefaultAsync(s => s.Id == id);

            if (sanad == null)
                throw new InvalidOperationException("سند موردنظر یافت نشد.");

            // A set ShomareSanadFinal blocks deletion before any further queries run.
            if (sanad.ShomareSanadFinal != null)
                throw new InvalidOperationException("اسناد قطعی را نمی‌توان حذف کرد.");

            var reversedExists = await _unitOfWork.Sanads.AnyAsync(s =>
            s.IsReversed && s.ShomareSanadFinal == sanad.ShomareSanadFinal);
            if (reversedExists)
                throw new InvalidOperationException("این سند دارای سند برگشتی است و امکان حذف آن وجود ندارد.");


            // Reads the FinancialYear directly instead of through
            // ValidateAndLoadFinancialYearAsync, so no company match is checked here; only
            // existence and IsClosed are checked.
            var financialYear = await _unitOfWork.FinancialYears.GetByIdAsync(sanad.FinancialYearId, false);
            if (financialYear == null)
                throw new InvalidOperationException("سال مالی مرتبط با سند پیدا نشد.");

            if (financialYear.IsClosed)
                throw new InvalidOperationException("سند مربوط به سال مالی بسته شده است و قابل حذف نیست.");

            // اگر ردیف حسابداری داشته باشد حذف مجاز نیست (ایمنی مالی)
            if (sanad.SanadItems?.Any() == true)
                throw new InvalidOperationException("این سند دارای ردیف حسابداری است. ابتدا ردیف‌ها را حذف کنید.");
        }

        #region Private Validation Methods

        /// <summary>
        /// Checks the fields and then each row. A row must have no negative amount and exactly one
        /// positive side. For example, 500/0 passes, 0/0 fails, 500/200 fails, and -1/0 fails at
        /// the first row check.
        /// </summary>
        private async Task ValidateSanadBasicIntegrityAsync(Sanad sanad)
        {
            if (string.IsNullOrWhiteSpace(sanad.ShomareSanad))
                throw new InvalidOperationException("شماره سند الزامی است.");

            // The length is checked only after the blank check, so a null ShomareSanad never
            // reaches Length.
            if (sanad.ShomareSanad.Length > 50)
                throw new InvalidOperationException("طول شماره سند نباید بیشتر از 50 کاراکتر باشد.");

            if (string.IsNullOrWhiteSpace(sanad.TarikhSanadShamsi))
                throw new InvalidOperationException("تاریخ سند الزامی است.");

            if (sanad.TarikhSanadUnix <= 0)
                throw new InvalidOperationException("تاریخ یونیکس معتبر نیست.");

            // A null or empty row collection is rejected, so a Sanad is never accepted without
            // rows.
            if (sanad.SanadItems == null || !sanad.SanadItems.Any())
                throw new InvalidOperationException("هیچ ردیفی برای سند ثبت نشده است.");

            foreach (var item in sanad.SanadItems)
            {
                if (item.MablaghBedehkar < 0 || item.MablaghBestankar < 0)
                    throw new InvalidOperationException("مبالغ منفی مجاز نیستند.");

                if (item.MablaghBedehkar == 0 && item.MablaghBestankar == 0)
                    throw new InvalidOperationException("هر ردیف باید بدهکار یا بستانکار داشته باشد.");

                if (item.MablaghBedehkar > 0 && item.MablaghBestankar > 0)
                    throw new InvalidOperationException("هر ردیف فقط می‌تواند یکی از مقادیر بدهکار یا بستانکار داشته باشد.");
            }
        }

        private async Task ValidateSanadUniquenessAsync(Sanad sanad, bool isUpdate, int? excludeId = null)
        {
            // The scope is one company and one FinancialYear, so the same number may appear again
            // in another year or another company.
            var query = _unitOfWork.Sanads.Query(false)
                .Where(x => x.CompanyId == sanad.CompanyId && x.FinancialYearId == sanad.FinancialYearId);

            if (excludeId.HasValue)
                query = query.Where(x => x.Id != excludeId.Value);

            // The temporary number must be unique within the scope. The comparison is done by the
            // query, so its case rules follow the database.
            bool duplicateTemp = await query.AnyAsync(x => x.ShomareSanad == sanad.ShomareSanad);
            if (duplicateTemp)
                throw new InvalidOperationException("شماره سند واردشده قبلاً برای این شرکت ثبت شده است.");

            // The final number is checked only when it has a value. The check reuses the same
            // filtered query, including any Id exclusion.
            if (sanad.ShomareSanadFinal.HasValue)
            {
                bool duplicateFinal = await query.AnyAsync(x => x.ShomareSanadFinal == sanad.ShomareSanadFinal);
                if (duplicateFinal)
                    throw new InvalidOperationException("شماره قطعی سند واردشده قبلاً ثبت شده است.");
            }
        }

        private static void ValidateSanadBalance(Sanad sanad)
        {
            if (sanad.JamBedehkar != sanad.JamBestankar)
            {
                // Both totals are shown with the N0 format so that the user can see the
                // difference.
                string msg = $"سند تراز نیست. جمع بدهکار ({sanad.JamBedehkar:N0}) و بستانکار ({sanad.JamBestankar:N0}) برابر نیستند.";
                throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Checks run in this order: existence, then IsClosed, then company. A closed year of
        /// another company therefore reports as closed.
        /// </summary>
        private async Task<FinancialYear> ValidateAndLoadFinancialYearAsync(int financialYearId, int companyId)
        {
            var financialYear = await _unitOfWork.FinancialYears.GetByIdAsync(financialYearId, false);
            if (financialYear == null)
                throw new InvalidOperationException("سال مالی مرتبط با سند یافت نشد.");

            if (financialYear.IsClosed)
                throw new InvalidOperationException("سال مالی بسته شده است و امکان ثبت سند وجود ندارد.");

            if (financialYear.CompanyId != companyId)
                throw new InvalidOperationException("سال مالی انتخاب‌شده متعلق به شرکت سند نیست.");

            return financialYear;
        }

        private async Task ValidateSanadDateWithinFinancialYearAsync(Sanad sanad, FinancialYear financialYear)
        {
            // Both bounds are inclusive. With a StartDateUnix of 1000 and an EndDateUnix of 2000,
            // the values 1000 and 2000 pass and 2001 fails. The Shamsi strings are used only to
            // build the message.
            if (sanad.TarikhSanadUnix < financialYear.StartDateUnix ||
                sanad.TarikhSanadUnix > financialYear.EndDateUnix)
            {
                string start = financialYear.StartDateShamsi;
                string end = financialYear.EndDateShamsi;
                throw new InvalidOperationException($"تاریخ سند ({sanad.TarikhSanadShamsi}) خارج از بازه سال مالی ({start} تا {end}) است.");
            }
        }


        /// <summary>
        /// Each row costs one GetByIdAsync, plus one AnyAsync for a Moein account, so n rows lead
        /// to at least n lookups. Checking stops at the first row that fails.
        /// </summary>
        private async Task ValidateSanadItemsAccountsAsync(Sanad sanad)
        {
            foreach (var item in sanad.SanadItems)
            {
                // A non-positive HesabId is rejected before any query is made.
                if (item.HesabId <= 0)
                    throw new InvalidOperationException("ردیف سند فاقد شناسه حساب معتبر است.");

                var hesab = await _unitOfWork.Hesabs.GetByIdAsync(item.HesabId, false);
                if (hesab == null)
                    throw new InvalidOperationException($"حساب با شناسه {item.HesabId} یافت نشد.");

                // بررسی تطبیق با شرکت و سال مالی در سند
                if (hesab.CompanyId != sanad.CompanyId)
                    throw new InvalidOperationException($"حساب '{hesab.Code} - {hesab.Title}' متعلق به شرکت سند نیست.");
                // The Hesab must belong to the same FinancialYear as the Sanad as well as the same
                // company.
                if (hesab.FinancialYearId != sanad.FinancialYearId)
                    throw new InvalidOperationException($"حساب '{hesab.Code} - {hesab.Title}' مربوط به سال مالی دیگری است.");

                // بررسی سطح حساب و قابل ثبت بودن
                switch (hesab.Level)
                {
                    // A Tafsili account is accepted only when CanPost is set.
                    case HesabLevel.Tafsili:
                        // حساب تفصیلی باید قابل ثبت باشد
                        if (!hesab.CanPost)
                        {
                            throw new InvalidOperationException(
                                $"حساب «{hesab.Code} - {hesab.Title}» از نوع «تفصیلی» است، اما قابلیت ثبت سند برای آن فعال نشده است. {Environment.NewLine}" +
                                "برای ثبت سند روی این حساب، لطفاً در بخش مدیریت حساب‌ها، گزینهٔ «قابلیت ثبت سند» را فعال کنید.");
                        }
                        break;

                    // The child check runs before CanPost, so a Moein account with any child whose
                    // ParentId points to it is rejected even when CanPost is set.
                    case HesabLevel.Moein:
                        // حساب معین نباید زیرمجموعه داشته باشد
                        bool hasChildren = await _unitOfWork.Hesabs.AnyAsync(h => h.ParentId == hesab.Id);
                        if (hasChildren)
                        {
                            throw new InvalidOperationException(
                                $"حساب «{hesab.Code} - {hesab.Title}» از نوع «حساب معین» است و دارای زیرحساب (تفصیلی) می‌باشد. {Environment.NewLine}" +
                                "در این حالت، ثبت سند مستقیم روی این حساب مجاز نیست. " +
                                $"{Environment.NewLine}لطفاً سند را روی یکی از حساب‌های تفصیلی زیرمجموعهٔ آن ثبت نمایید.");
                        }

                        // اگر حساب معین بدون زیرحساب باشد، قابل استفاده است (در صورت فعال بودن CanPost)
                        if (!hesab.CanPost)
                        {
                            // This point is reached only for a Moein account without children
                            // whose CanPost is false.
                            throw new InvalidOperationException(
                                $"حساب «{hesab.Code} - {hesab.Title}» از نوع «حساب معین» و بدون زیرحساب است. {Environment.NewLine}" +
                                "برای ثبت سند روی این حساب، باید در بخش مدیریت حساب‌ها، گزینهٔ «قابلیت ثبت سند» را فعال کنید.");
                        }
                        break;

                    // A Kol account is always rejected, whatever its CanPost value.
                    case HesabLevel.Kol:
                        throw new InvalidOperationException(
                            $"حساب «{hesab.Code} - {hesab.Title}» از نوع «حساب کل» است. {Environment.NewLine}" +
                            "ثبت سند مستقیم روی حساب‌های کل مجاز نیست. " +
                            $"{Environment.NewLine}لطفاً از حساب‌های معین یا تفصیلی مرتبط استفاده کنید.");

                    // None and any enum value not listed above are rejected, so only the Tafsili
                    // and Moein branches can let a row pass.
                    case HesabLevel.None:
                    default:
                        throw new InvalidOperationException(
                            $"سطح حساب «{hesab.Code} - {hesab.Title}» نامشخص است. {Environment.NewLine}" +
                            "لطفاً سطح حساب را در بخش مدیریت حساب‌ها تعیین کنید.");
                }
            }
        }


        #endregion
    }
}
