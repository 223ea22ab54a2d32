using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Validation
{
    /// <summary>
    /// Checks account (Hesab) rows against the Kol, Moein and Tafsili hierarchy. Each rule throws
    /// InvalidOperationException as soon as it fails, so a caller sees only the first broken rule.
    /// </summary>
    public class HesabValidator : IHesabValidator
    {
        private readonly IUnitOfWork _unitOfWork;

        public HesabValidator(IUnitOfWork unitOfWork)
        {
            // The unit of work is required here, so the later queries can use it without a null
            // check.
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }

        /// <summary>
        /// اعتبارسنجی قبل از ایجاد یا ویرایش حساب
        /// </summary>
        public async Task ValidateForCreateOrUpdateAsync(Hesab hesab)
        {
            if (hesab == null)
                throw new ArgumentNullException(nameof(hesab));

            // 1️⃣ کد حساب تکراری در یک شرکت + سال مالی نباید وجود داشته باشد
            bool exists = await _unitOfWork.Hesabs.Query().AnyAsync(
                h => h.CompanyId == hesab.CompanyId 
                    && h.FinancialYearId == hesab.FinancialYearId
                    && h.Code == hesab.Code 
                    && h.Id != hesab.Id
            );

            // Codes only need to be unique within one company and financial year. The row with the
            // account's own Id is left out, so re-saving an existing account with its unchanged
            // code still passes.
            if (exists)
                throw new InvalidOperationException("کد حساب تکراری است. این کد قبلا در نرم افزار تعریف شده");

            // 2️⃣ اگر والد وجود دارد، آن را بررسی می‌کنیم
            if (hesab.ParentId.HasValue)
            {
                // خواندن والد بدون ردیابی
                var parent = await _unitOfWork.Hesabs.Query().AsNoTracking().FirstOrDefaultAsync(h => h.Id == hesab.ParentId.Value);
                // The parent is found by Id alone. Its company and financial year are not compared
                // with the account's.
                if (parent == null)
                    throw new InvalidOperationException("والد مشخص‌شده یافت نشد.");

                // بررسی حلقه در سلسله‌مراتب: جلوگیری از خودارجاع Self-Parent
                if (!string.IsNullOrEmpty(parent.FullPath))
                {
                    // FullPath holds ancestor codes separated by '/'. For example, "1/101" gives
                    // ["1", "101"], and these are compared with hesab.Code below.
                    var ancestorCodes = parent.FullPath.Split('/').ToList();
                    // The self-parent and loop checks run only when the parent's LevelDepth is not
                    // lower than the account's. They are skipped entirely when FullPath is null or
                    // empty.
                    if (parent.LevelDepth >= hesab.LevelDepth)
                    {
                        if (parent.Id == hesab.Id)
                            throw new InvalidOperationException("والد نمی‌تواند خود حساب باشد.");
                        
                        // Only an account that already exists (Id > 0) can appear on a parent's
                        // path. The match is by Code, not by Id.
                        if (hesab.Id > 0)
                        {
                            if (ancestorCodes.Contains(hesab.Code))
                                throw new InvalidOperationException("انتخاب این والد باعث ایجاد حلقه در ساختار حساب‌ها می‌شود.");
                        }
                    }
                }

                // تعیین سطح والد مستقیم مورد انتظار
                HesabLevel expectedParentLevel;
                // Each level has exactly one allowed parent level: Moein sits under Kol and
                // Tafsili under Moein. Kol must never have a parent, and any other level value is
                // rejected.
                switch (hesab.Level)
                {
                    case HesabLevel.Kol:
                        throw new InvalidOperationException("حساب 'کل' نباید والد داشته باشد.");
                    case HesabLevel.Moein:
                        expectedParentLevel = HesabLevel.Kol;
                        break;
                    case HesabLevel.Tafsili:
                        expectedParentLevel = HesabLevel.Moein;
                        break;
                    default:
                        throw new InvalidOperationException($"سطح حساب نامعتبر است: {hesab.Level}");
                }

                // سطح والد باید دقیقاً سطح مورد انتظار باشد
                if (parent.Level != expectedParentLevel)
                {
                    throw new InvalidOperationException(
                        $"حساب سطح '{hesab.Level}' باید فرزند مستقیم سطح '{expectedParentLevel}' باشد. والد فعلی دارای سطح '{parent.Level}' است.");
                }

                // 3️⃣ قوانین CanPost بر اساس سطح
                bool isTafsili = hesab.Level == HesabLevel.Tafsili;
                if (!isTafsili && hesab.CanPost)
                {
                    // فقط تفصیلی یا معین بدون فرزند می‌توانند سند قبول کنند
                    if (hesab.Level == HesabLevel.Moein)
                    {
                        // Children are counted from stored rows by ParentId. Children that are
                        // only held in memory are not seen.
                        bool hasChildren = await _unitOfWork.Hesabs.Query().AnyAsync(h => h.ParentId == hesab.Id);
                        if (hasChildren)
                            throw new InvalidOperationException("حساب معین دارای زیرحساب است و نمی‌تواند قابلیت ثبت سند داشته باشد.");
                    }
                    else
                    {
                        throw new InvalidOperationException("فقط حساب‌های تفصیلی یا معینِ بدون فرزند می‌توانند قابلیت ثبت سند داشته باشند.");
                    }
                }

                if (isTafsili)
                {
                    // حساب تفصیلی دارای فرزند نباید قابل ثبت باشد
                    bool hasChildren = await _unitOfWork.Hesabs.Query().AnyAsync(h => h.ParentId == hesab.Id);
                    // A Tafsili account may only have CanPost set while no stored row uses it as
                    // its parent.
                    if (hasChildren && hesab.CanPost)
                        throw new InvalidOperationException("حساب تفصیلی دارای زیرمجموعه نمی‌تواند قابلیت ثبت سند داشته باشد.");
                }
            }
            else
            {
                // حساب بدون والد باید سطح 'کل' باشد و نباید قابل ثبت باشد
                if (hesab.Level != HesabLevel.Kol)
                    throw new InvalidOperationException("حساب بدون والد باید 'کل' باشد.");
                
                // A root account must be Kol and may never accept postings.
                if (hesab.CanPost)
                    throw new InvalidOperationException("حساب کل قابلیت ثبت سند ندارد.");
            }
        }

        /// <summary>
        /// اعتبارسنجی قبل از حذف حساب
        /// </summary>
        public async Task ValidateBeforeDeleteAsync(int hesabId)
        {
            // The account is loaded only to confirm that it exists and to put its Title in the
            // messages.
            var hesab = await _unitOfWork.Hesabs.Query().AsNoTracking().FirstOrDefaultAsync(h => h.Id == hesabId);
            if (hesab == null)
                throw new InvalidOperationException("حساب مورد نظر یافت نشد.");

            // اگر زیرمجموعه دارد نباید حذف شود
            bool hasChildren = await _unitOfWork.Hesabs.Query().AnyAsync(h => h.ParentId == hesabId);
            // Children are checked before document lines, so when both apply, the child message is
            // the one reported.
            if (hasChildren)
                throw new InvalidOperationException($"امکان حذف حساب '{hesab.Title}' وجود ندارد زیرا دارای زیر حساب است.");

            // اگر در اسناد استفاده شده نباید حذف شود
            bool hasTransactions = await _unitOfWork.SanadItems.Query().AnyAsync(s => s.HesabId == hesabId);
            // Any SanadItem that references the account blocks deletion, whatever its amount.
            if (hasTransactions)
                throw new InvalidOperationException($"امکان حذف حساب '{hesab.Title}' وجود ندارد زیرا در اسناد حسابداری استفاده شده است. در صورت عدم نیاز، حساب را غیرفعال کنید.");
        }

        /// <summary>
        /// اعتبارسنجی ساختار حساب (پدر و فرزند و سطح)
        /// </summary>
        public void ValidateAccountStructure(Hesab hesab, Hesab parent)
        {
            // This variant works purely in memory. It checks the given parent and the loaded
            // Children collection, with no database query.
            if (hesab == null)
                throw new ArgumentNullException(nameof(hesab));

            bool isContainer;
            // A null parent means a root account. A root must be Kol, must carry an AccountGroupId
            // and must not accept postings.
            if (parent == null)
            {
                // حساب‌های بدون پدر باید سطح کل داشته باشند
                if (hesab.Level != HesabLevel.Kol)
                    throw new InvalidOperationException("فقط حساب‌های سطح 'کل' می‌توانند بدون والد باشند.");

                // حساب کل باید گروه داشته باشد
                if (!hesab.AccountGroupId.HasValue)
                    throw new InvalidOperationException("حساب سطح 'کل' باید دارای گروه حساب (AccountGroup) باشد.");

                // حساب کل نباید ثبت سند پذیر باشد
                if (hesab.CanPost)
                    throw new InvalidOperationException("حساب سطح 'کل' نباید قابلیت ثبت سند (CanPost) داشته باشد.");
            }
            else
            {
                // 1. سطح حساب فرزند باید از سطح حساب پدر پایین‌تر باشد (عدد بزرگ‌تر).
                if (hesab.Level <= parent.Level)
                    throw new InvalidOperationException("سطح حساب فرزند باید پایین‌تر از سطح والد باشد.");

                // 2. قانون والدین قابل ثبت: نباید زیرمجموعه یک حساب قابل ثبت باشد.
                if (parent.CanPost)
                    throw new InvalidOperationException("نمی‌توان برای حسابی که قابل ثبت است، زیرمجموعه تعریف کرد.");

                // 3. قانون سلسله‌مراتب سطح:
                // حساب معین باید مستقیماً زیرمجموعه کل باشد
                if (hesab.Level == HesabLevel.Moein && parent.Level != HesabLevel.Kol)
                    throw new InvalidOperationException("حساب معین باید مستقیماً زیرمجموعه حساب سطح 'کل' باشد.");

                // سطح فرزند باید دقیقاً 1 واحد پایین‌تر (عدد بزرگتر) از سطح والد باشد
                if (hesab.Level > HesabLevel.Moein)
                {
                    // This assumes each HesabLevel value is exactly one more than its parent
                    // level's value. The level comparisons also rely on a lower level having the
                    // larger number.
                    var expectedParentLevel = (HesabLevel)((int)hesab.Level - 1);
                    if (parent.Level != expectedParentLevel)
                        throw new InvalidOperationException($"حساب سطح '{hesab.Level}' باید مستقیماً زیرمجموعه سطح '{expectedParentLevel}' باشد.");
                }

                // گروه حساب باید از والد ارث برده شود
                if (hesab.Level != HesabLevel.Kol)
                {
                    // A child may leave AccountGroupId null. Only a group that is set and differs
                    // from the parent's is rejected.
                    if (hesab.AccountGroupId != null && hesab.AccountGroupId != parent?.AccountGroupId)
                    {
                        throw new InvalidOperationException("گروه حساب باید از والد ارث برده شود و نباید متفاوت باشد.");
                    }
                }

                // بررسی می‌کنیم که آیا این حساب در حافظه فعلی فرزند دارد یا خیر
                isContainer = hesab.Children != null && hesab.Children.Any();
                // 4. حساب‌های دارای فرزند نمی‌توانند قابل ثبت باشند
                if (isContainer && hesab.CanPost)
                    throw new InvalidOperationException("حسابی که دارای زیرمجموعه است نمی‌تواند قابل ثبت سند (CanPost = true) باشد.");
            }
        }

        /// <summary>
        /// اعتبارسنجی ساختار حساب همراه با بررسی وجود فرزندان در پایگاه داده به صورت غیرهمزمان
        /// </summary>
        public async Task ValidateAccountStructureAsync(Hesab hesab, Hesab parent)
        {
            if (_unitOfWork == null)
                throw new InvalidOperationException("برای استفاده از ValidateAccountStructureAsync باید IUnitOfWork در HesabValidator تزریق شده باشد.");

            if (hesab == null)
                throw new ArgumentNullException(nameof(hesab));

            // This mirrors ValidateAccountStructure, except that children are looked up in the
            // database instead of in the Children collection.
            if (parent == null)
            {
                //  اگر والد ندارد باید حساب کل باشد
                if (hesab.Level != HesabLevel.Kol)
                    throw new InvalidOperationException("فقط حساب‌های سطح 'کل' می‌توانند بدون والد باشند.");

                if (!hesab.AccountGroupId.HasValue)
                    throw new InvalidOperationException("حساب سطح 'کل' باید دارای گروه حساب (AccountGroup) باشد.");

                if (hesab.CanPost)
                    throw new InvalidOperationException("حساب سطح 'کل' نباید قابلیت ثبت سند (CanPost) داشته باشد.");

                // A root account returns early, so the child lookup below never runs for it.
                return;
            }

            // 1. سطح حساب فرزند باید پایین‌تر از سطح والد باشد (عدد بزرگتر)
            if (hesab.Level <= parent.Level)
                throw new InvalidOperationException("سطح حساب فرزند باید پایین‌تر از سطح والد باشد.");

            // 2. عدم تعریف زیرمجموعه برای حساب قابل ثبت
            if (parent.CanPost)
                throw new InvalidOperationException("نمی‌توان برای حسابی که قابل ثبت است، زیرمجموعه تعریف کرد.");

            // 3. استمرار سلسله‌مراتب سطح
            if (hesab.Level == HesabLevel.Moein && parent.Level != HesabLevel.Kol)
                throw new InvalidOperationException("حساب معین باید مستقیماً زیرمجموعه حساب سطح 'کل' باشد.");

            if (hesab.Level > HesabLevel.Moein)
            {
                // This is the same level arithmetic as the in-memory variant: the expected parent
                // level is one below the account's own value.
                var expectedParentLevel = (HesabLevel)((int)hesab.Level - 1);
                if (parent.Level != expectedParentLevel)
                    throw new InvalidOperationException($"حساب سطح '{hesab.Level}' باید مستقیماً زیرمجموعه سطح '{expectedParentLevel}' باشد.");
            }

            if (hesab.Level != HesabLevel.Kol)
            {
                // A null AccountGroupId on a child passes. Only an explicit mismatch with the
                // parent fails.
                if (hesab.AccountGroupId.HasValue && hesab.AccountGroupId != parent.AccountGroupId)
                    throw new InvalidOperationException("گروه حساب باید از والد ارث برده شود و نباید متفاوت باشد.");
            }

            // 4. بررسی وجود فرزندان در پایگاه داده
            bool hasChildrenInDb = await _unitOfWork.Hesabs.Query().AnyAsync(h => h.ParentId == hesab.Id);
            
            // Only stored children count here; unsaved ones are ignored.
            if (hasChildrenInDb && hesab.CanPost)
                throw new InvalidOperationException("حسابی که دارای زیرمجموعه است نمی‌تواند قابل ثبت سند (CanPost = true) باشد.");
        }
    }
}
