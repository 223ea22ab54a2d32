/*
 * Checks ledger rows before they are added, updated or deleted, and throws
 * InvalidOperationException on the first rule that fails. Add and update first run the shared
 * checks in ValidateCommonAsync on ids and amounts, then query through the unit of work. Add
 * checks that the referenced document and account exist; update and delete check only that the row
 * itself exists.
 */
using System;
using System.Threading.Tasks;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Validation
{
    public class SanadItemValidator
    {
        private readonly IUnitOfWork _unitOfWork;

        public SanadItemValidator(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// اعتبارسنجی قبل از افزودن ردیف جدید سند
        /// </summary>
        public async Task ValidateForAddAsync(SanadItem item)
        {
            // The field checks run before any query, so a zero or negative id is rejected without
            // touching the database.
            await ValidateCommonAsync(item);

            // بررسی وجود سند مرتبط
            bool sanadExists = await _unitOfWork.Sanads.AnyAsync(s => s.Id == item.SanadId);
            if (!sanadExists)
                throw new InvalidOperationException("سند مرتبط یافت نشد.");

            // بررسی وجود حساب مرتبط
            bool hesabExists = await _unitOfWork.Hesabs.AnyAsync(h => h.Id == item.HesabId);
            if (!hesabExists)
                throw new InvalidOperationException("حساب مرتبط یافت نشد.");
        }

        /// <summary>
        /// اعتبارسنجی قبل از به‌روزرسانی ردیف سند
        /// </summary>
        public async Task ValidateForUpdateAsync(SanadItem item)
        {
            await ValidateCommonAsync(item);

            // Update only confirms the row exists and does not recheck that its document and
            // account exist.
            bool exists = await _unitOfWork.SanadItems.AnyAsync(si => si.Id == item.Id);
            if (!exists)
                throw new InvalidOperationException("ردیف سند مورد نظر یافت نشد.");
        }

        /// <summary>
        /// اعتبارسنجی قبل از حذف ردیف سند
        /// </summary>
        public async Task ValidateForDeleteAsync(int id)
        {
            // Only the row's existence is checked before delete; nothing here looks at the parent
            // document.
            var item = await _unitOfWork.SanadItems.GetByIdAsync(id);
            if (item == null)
                throw new InvalidOperationException("ردیف سند مورد نظر یافت نشد.");
        }

        /// <summary>
        /// اعتبارسنجی مشترک برای عملیات افزودن یا ویرایش ردیف سند
        /// </summary>
        private Task ValidateCommonAsync(SanadItem item)
        {
            // Ids must be positive, and amounts may be zero but not negative, so a row with both
            // amounts at 0 passes.
            if (item.SanadId <= 0)
                throw new InvalidOperationException("شناسه سند الزامی است.");

            if (item.HesabId <= 0)
                throw new InvalidOperationException("حساب مرتبط الزامی است.");

            if (item.MablaghBedehkar < 0)
                throw new InvalidOperationException("مبلغ بدهکار نمی‌تواند منفی باشد.");

            if (item.MablaghBestankar < 0)
                throw new InvalidOperationException("مبلغ بستانکار نمی‌تواند منفی باشد.");

            return Task.CompletedTask;
        }
    }
}
