/*
 * Manages the chart of accounts (Hesab rows) through a unit of work: it reads, creates, updates
 * and deletes accounts, and checks posting rules against SanadItems. Each account keeps a
 * slash-separated FullPath and a numeric LevelDepth, both rebuilt from its parent whenever it is
 * added or updated. Updates also rewrite the FullPath of every descendant. Two repair routines
 * walk all accounts of a company and financial year, parents first, and normalise Mahiyat and
 * CanPost; the first also fills in AccountGroupId. A caller-supplied callback decides the one
 * ambiguous CanPost case.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Interfaces.Validation;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Services
{
    public class HesabService : IHesabService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IHesabValidator _validator;

        /// <summary>
        /// Both dependencies are required, and a null one fails at construction rather than at
        /// first use.
        /// </summary>
        public HesabService(IUnitOfWork unitOfWork, IHesabValidator validator)
        {
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _validator = validator ?? throw new ArgumentNullException(nameof(validator));
        }

        #region CRUD Operations

        /// <summary>
        /// Read-only lookup with no change tracking, so the returned entity must not be passed back
        /// expecting its edits to be saved; returns null when no account has that id.
        /// </summary>
        public async Task<Hesab> GetByIdAsync(int hesabId)
        {
            return await _unitOfWork.Hesabs
                .Query()
                .AsNoTracking()
                .FirstOrDefaultAsync(h => h.Id == hesabId);
        }

        /// <summary>
        /// Returns every account of one company in one financial year, in no guaranteed order.
        /// </summary>
        public async Task<IEnumerable<Hesab>> GetAllAsync(int companyId, int financialYearId)
        {
            return await _unitOfWork.Hesabs
                .Query()
                .AsNoTracking()
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                .ToListAsync();
        }

        /// <summary>
        /// Sorting by FullPath places a parent before its descendants because its path is a prefix
        /// of theirs, e.g. "Assets" sorts before "Assets/Cash" and "Assets/Cash/Box".
        /// </summary>
        public async Task<IEnumerable<Hesab>> GetTreeStructureAsync(int companyId, int financialYearId)
        {
            return await _unitOfWork.Hesabs
                .Query()
                .AsNoTracking()
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                .OrderBy(h => h.FullPath)
                .ToListAsync();
        }

        /// <summary>
        /// Validation runs first, then FullPath and LevelDepth are derived from the parent, so an
        /// unknown ParentId throws before anything is added.
        /// </summary>
        public async Task<int> AddAsync(Hesab hesab, string userName)
        {
            if (hesab == null)
                throw new ArgumentNullException(nameof(hesab));

            await _validator.ValidateForCreateOrUpdateAsync(hesab);
            await SetFullPathAndLevelAsync(hesab);
            hesab.CreatedBy = userName;
            hesab.CreatedDate = DateTime.UtcNow;

            await _unitOfWork.Hesabs.AddAsync(hesab);
            await _unitOfWork.CompleteAsync();
            // The Id is read after CompleteAsync so that a value assigned on save is returned.
            return hesab.Id;
        }

        /// <summary>
        /// Loads the stored account, checks the change against posting and tree rules, recomputes
        /// path data on the incoming object, copies the editable fields onto the stored one, then
        /// rewrites descendant paths before one final CompleteAsync call.
        /// </summary>
        public async Task UpdateAsync(Hesab hesab, string userName)
        {
            if (hesab == null)
                throw new ArgumentNullException(nameof(hesab));

            // Loaded with tracking, unlike GetByIdAsync, because this instance is the one modified
            // and saved.
            var original = await _unitOfWork.Hesabs
                .Query()
                .FirstOrDefaultAsync(h => h.Id == hesab.Id);

            if (original == null)
                throw new InvalidOperationException("حساب یافت نشد.");

            // Once the account appears on a sanad in the Nahaee state, its parent and its
            // HesabLevel are frozen; other fields may still change.
            if (await HasPostedSanadAsync(hesab.Id))
            {
                if (original.ParentId != hesab.ParentId)
                    throw new InvalidOperationException("به دلیل وجود سند قطعی، تغییر والد مجاز نیست.");

                if (original.Level != hesab.Level)
                    throw new InvalidOperationException("به دلیل وجود سند قطعی، تغییر سطح حساب مجاز نیست.");
            }

            // Moving an account that has children is refused, so subtree moves never happen here;
            // descendant paths change only through a parent's new Title or path.
            if (original.ParentId != hesab.ParentId)
            {
                if (await HasChildrenAsync(hesab.Id))
                    throw new InvalidOperationException("حساب دارای فرزند است؛ ابتدا فرزندان را منتقل یا حذف کنید.");
            }

            await _validator.ValidateForCreateOrUpdateAsync(hesab);
            // FullPath and LevelDepth are computed on the incoming object and copied onto the
            // stored one in the assignments below.
            await SetFullPathAndLevelAsync(hesab);

            original.Code = hesab.Code;
            original.Title = hesab.Title;
            original.ParentId = hesab.ParentId;
            original.Level = hesab.Level;
            original.CanPost = hesab.CanPost;
            original.IsActive = hesab.IsActive;
            original.TafsilFloatingRequirement = hesab.TafsilFloatingRequirement;
            original.Mahiyat = hesab.Mahiyat;
            original.AccountGroupId = hesab.AccountGroupId;
            original.FullPath = hesab.FullPath;
            original.LevelDepth = hesab.LevelDepth;
            original.ModifiedBy = userName;
            original.ModifiedDate = DateTime.UtcNow;

            _unitOfWork.Hesabs.Update(original);
            // Must run after original.FullPath is assigned, since children build their paths from
            // it; e.g. renaming "Cash" under "Assets" gives child "Box" the path
            // "Assets/Cash-New/Box" if the new title is "Cash-New".
            await UpdateDescendantsFullPathAsync(original);
            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Both guards run before the account is loaded, so a missing id passes them and then
        /// returns quietly.
        /// </summary>
        public async Task DeleteAsync(int hesabId, string userName)
        {
            if (await HasChildrenAsync(hesabId))
                throw new InvalidOperationException("حساب دارای فرزند است و نمی‌توان آن را حذف کرد.");

            if (await HasPostedSanadAsync(hesabId))
                throw new InvalidOperationException("حساب دارای سند ثبت شده است و نمی‌توان آن را حذف کرد.");

            var hesab = await _unitOfWork.Hesabs
                .Query()
                .FirstOrDefaultAsync(h => h.Id == hesabId);

            // Deleting an id that does not exist is a silent no-op, not an error.
            if (hesab == null) return;

            _unitOfWork.Hesabs.Remove(hesab);
            await _unitOfWork.CompleteAsync();
        }

        #endregion

        #region Business Rules

        /// <summary>
        /// An unknown id reports false instead of throwing.
        /// </summary>
        public async Task<bool> CanPostAsync(int hesabId)
        {
            var hesab = await GetByIdAsync(hesabId);
            return hesab?.CanPost ?? false;
        }

        public async Task<bool> HasChildrenAsync(int hesabId)
        {
            return await _unitOfWork.Hesabs
                .Query()
                .AnyAsync(h => h.ParentId == hesabId);
        }

        /// <summary>
        /// Only sanad items whose parent sanad has VaziatSanad equal to Nahaee count; items on
        /// sanads in any other state do not block edits or deletion.
        /// </summary>
        public async Task<bool> HasPostedSanadAsync(int hesabId)
        {
            return await _unitOfWork.SanadItems
                .Query()
                .AnyAsync(s => s.HesabId == hesabId && s.Sanad.VaziatSanad == Core.Enums.VaziatSanadEnum.Nahaee);
        }



        #endregion

        #region Helper

        /// <summary>
        /// Depth-first walk that reloads each level's children by ParentId and rebuilds each path
        /// from the parent's current FullPath; changes are only marked here and are saved by the
        /// caller's CompleteAsync.
        /// </summary>
        private async Task UpdateDescendantsFullPathAsync(Hesab parent)
        {
            var children = await _unitOfWork.Hesabs
                .Query()
                .Where(h => h.ParentId == parent.Id)
                .ToListAsync();

            foreach (var child in children)
            {
                // A parent with an empty path makes the child's path just its own title, with no
                // leading slash.
                child.FullPath = string.IsNullOrEmpty(parent.FullPath) ? child.Title : $"{parent.FullPath}/{child.Title}";
                _unitOfWork.Hesabs.Update(child);
                await UpdateDescendantsFullPathAsync(child);
            }
        }

        /// <summary>
        /// Sets FullPath and LevelDepth only; the HesabLevel field is left as given. Example:
        /// parent path "Assets/Cash" at depth 2 with title "Box" yields "Assets/Cash/Box" at depth
        /// 3, and a root account gets its title at depth 1.
        /// </summary>
        private async Task SetFullPathAndLevelAsync(Hesab hesab)
        {
            if (hesab.ParentId != null)
            {
                var parent = await _unitOfWork.Hesabs
                    .Query()
                    .FirstOrDefaultAsync(h => h.Id == hesab.ParentId.Value);

                // A ParentId pointing to no row fails here instead of saving a dangling reference.
                if (parent == null)
                    throw new InvalidOperationException("والد مشخص شده یافت نشد.");

                hesab.FullPath = string.IsNullOrEmpty(parent.FullPath) ? hesab.Title : $"{parent.FullPath}/{hesab.Title}";
                hesab.LevelDepth = parent.LevelDepth + 1;
            }
            else
            {
                hesab.FullPath = hesab.Title;
                hesab.LevelDepth = 1;
            }
        }

        #endregion
        /// <summary>
        /// Repairs every account of one company and year in three steps per account: Mahiyat,
        /// AccountGroupId, then CanPost. Any exception thrown in the loop skips the final
        /// CompleteAsync.
        /// </summary>
        public async Task FixAccountsAsync(int companyId, int financialYearId, Func<string, Task<bool>> askUserAsync)
        {
            // 1. واکشی حساب‌ها از سال مالی جاری با Include پدر و گروه
            var hesabs = await _unitOfWork.Hesabs
                .Query()
                .Include(h => h.Children)
                .Include(h => h.ParentAccount)
                .Include(h => h.AccountGroup)
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                .OrderBy(h => h.LevelDepth)
                .ToListAsync();

            var groups = await _unitOfWork.AccountGroups.Query().ToListAsync();
            var groupsById = groups.ToDictionary(g => g.Id);

            // Rows are ordered by LevelDepth, so a parent is handled before its children and its
            // fixed values can feed them.
            foreach (var hesab in hesabs)
            {
                // 0️⃣ تعیین ماهیت
                if (hesab.AccountGroup != null && hesab.AccountGroup.IsSystemGroup)
                {
                    // For system groups the group's DefaultMahiyat always overrides the account's
                    // own value, and a system group without one stops the whole run.
                    var grp = hesab.AccountGroup;
                    if (grp.DefaultMahiyat == MahiyatHesab.None)
                        throw new Exception($"گروه سیستمی '{grp.Name}' ماهیت پیش‌فرض ندارد.");
                    hesab.Mahiyat = grp.DefaultMahiyat;

                }
                else if (hesab.Mahiyat == null || hesab.Mahiyat == MahiyatHesab.None)
                {
                    // Only an unset Mahiyat is filled: first from a group default other than None,
                    // otherwise from the parent's MahiyatEffective; a root account whose group has
                    // no default throws.
                    MahiyatHesab? determined = null;
                    if (hesab.AccountGroup != null && hesab.AccountGroup.DefaultMahiyat != MahiyatHesab.None)
                    {
                        determined = hesab.AccountGroup.DefaultMahiyat;
                    }
                    else if (hesab.ParentAccount != null)
                    {
                        determined = hesab.ParentAccount.MahiyatEffective; // گرفته شده از والد
                    }

                    if (determined == null)
                    {
                        throw new Exception($"ماهیت حساب '{hesab.Title}' قابل تعیین نیست.");
                    }

                    hesab.Mahiyat = determined.Value;

                }

                // 1️⃣ مدیریت گروه
                if (!hesab.AccountGroupId.HasValue)
                {
                    // A missing group is inherited from the parent; only Kol accounts may stay
                    // without a group.
                    if (hesab.ParentAccount?.AccountGroupId != null)
                    {
                        hesab.AccountGroupId = hesab.ParentAccount.AccountGroupId;
                    }
                    else if (hesab.Level != HesabLevel.Kol)
                    {
                        throw new Exception($"گروه حساب برای '{hesab.Title}' مشخص نیست و از والد قابل تشخیص نیست.");
                    }
                }



                // 3️⃣ CanPost بر اساس سطح حساب
                if (hesab.Level == HesabLevel.Kol)
                {
                    // Kol is never postable and Tafsili always is, whatever the stored value.
                    hesab.CanPost = false;
                }
                else if (hesab.Level == HesabLevel.Tafsili)
                {
                    hesab.CanPost = true;
                }
                else if (hesab.Level == HesabLevel.Moein)
                {
                    // A Moein account with children is forced to non-postable; a leaf Moein is
                    // only ever switched on, never off.
                    bool hasChildren = hesab.Children != null && hesab.Children.Any();

                    if (!hasChildren)
                    {
                        // معین بدون تفصیلی 👈 سؤال از کاربر فقط وقتی واقعاً می‌خوایم تغییر بدیم
                        if (!hesab.CanPost)
                        {
                            string msg = $"حساب معین '{hesab.Title}' فاقد تفصیلی است.\nآیا می‌خواهید قابلیت ثبت سند برای این حساب فعال شود؟";
                            // The callback is awaited once for each leaf Moein that cannot post
                            // yet; a false answer leaves CanPost unchanged.
                            bool confirm = await askUserAsync(msg);

                            if (confirm)
                                hesab.CanPost = true;
                        }
                    }
                    else // معین با فرزند
                    {
                        hesab.CanPost = false;
                    }
                }

            }

            // All modified tracked accounts go through one CompleteAsync call after the loop.
            await _unitOfWork.CompleteAsync();
        }
        /// <summary>
        /// Applies the same Mahiyat and CanPost rules as FixAccountsAsync, without the
        /// AccountGroupId step, and returns a log line for each decision. If an exception is
        /// thrown, the log list is not returned.
        /// </summary>
        public async Task<List<string>> FixAccountsWithLogAsync(int companyId, int financialYearId, Func<string, Task<bool>> askUserAsync)
        {
            List<string> logs = new List<string>();

            var hesabs = await _unitOfWork.Hesabs
                .Query()
                .Include(h => h.Children)
                .Include(h => h.ParentAccount)
                .Include(h => h.AccountGroup)
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                .OrderBy(h => h.LevelDepth)
                .ToListAsync();

            var groups = await _unitOfWork.AccountGroups.Query().ToListAsync();

            foreach (var hesab in hesabs)
            {
                // Each account starts a log block with its title and HesabLevel, so the following
                // lines can be matched to it.
                logs.Add($"🔍 بررسی حساب: {hesab.Title} (Level={hesab.Level})");

                // ⚡ ماهیت حساب‌های سیستمی = قطعی
                bool isSystemAccount = hesab.AccountGroup != null && hesab.AccountGroup.IsSystemGroup;

                if (isSystemAccount)
                {
                    var grp = hesab.AccountGroup;

                    if (grp.DefaultMahiyat == MahiyatHesab.None)
                    {
                        logs.Add($"❗ گروه سیستمی '{grp.Name}' ماهیت ندارد! عملیات متوقف شد.");
                        throw new Exception($"گروه سیستمی '{grp.Name}' ماهیت ندارد.");
                    }

                    // A system account whose stored Mahiyat differs from its group default is
                    // logged as overridden before being reset.
                    if (hesab.Mahiyat != grp.DefaultMahiyat)
                    {
                        logs.Add($"⚠ اوورراید ماهیت حساب سیستمی '{hesab.Title}' → {grp.DefaultMahiyat}");
                    }

                    hesab.Mahiyat = grp.DefaultMahiyat;
                }
                else
                {
                    // 🔄 فقط ماهیت None، تعیین شود
                    if (hesab.Mahiyat == null || hesab.Mahiyat == MahiyatHesab.None)
                    {
                        MahiyatHesab? determined = null;

                        if (hesab.AccountGroup != null && hesab.AccountGroup.DefaultMahiyat != MahiyatHesab.None)
                        {
                            determined = hesab.AccountGroup.DefaultMahiyat;
                            logs.Add($"📌 ماهیت از گروه '{hesab.AccountGroup.Name}' تعیین شد → {determined}");
                        }
                        else if (hesab.ParentAccount != null)
                        {
                            determined = hesab.ParentAccount.MahiyatEffective;
                            logs.Add($"📥 ماهیت از والد '{hesab.ParentAccount.Title}' به ارث رسید → {determined}");
                        }

                        if (determined == null)
                            throw new Exception($"ماهیت حساب '{hesab.Title}' قابل تعیین نیست.");

                        hesab.Mahiyat = determined.Value;
                    }
                    else
                    {
                        // An existing Mahiyat on a non-system account is kept and only logged.
                        logs.Add($"✔ ماهیت حساب قبلاً تنظیم شده بود → {hesab.Mahiyat}");
                    }
                }

                // 3️⃣ CanPost بر اساس سطح
                if (hesab.Level == HesabLevel.Kol)
                {
                    hesab.CanPost = false;
                    logs.Add("🚫 حساب کل است → CanPost همیشه = false");
                }
                else if (hesab.Level == HesabLevel.Tafsili)
                {
                    if (!hesab.CanPost)
                        logs.Add("🔓 حساب تفصیلی → CanPost = true");

                    hesab.CanPost = true; // ✅ همیشه true
                }
                else if (hesab.Level == HesabLevel.Moein)
                {
                    // Children is read without a null check here, unlike in FixAccountsAsync.
                    bool hasChildren = hesab.Children.Any();

                    if (!hasChildren)
                    {
                        if (!hesab.CanPost)
                        {
                            string msg = $"حساب معین '{hesab.Title}' بدون تفصیلی است. آیا قابلیت ثبت سند فعال شود؟";
                            logs.Add($"❔ سؤال از کاربر: {msg}");
                            bool confirm = await askUserAsync(msg);
                            logs.Add($"🧾 پاسخ کاربر: {(confirm ? "فعال شود" : "رد شد")}");

                            if (confirm)
                            {
                                hesab.CanPost = true;
                                logs.Add("🔓 CanPost فعال شد.");
                            }
                        }
                    }
                    else
                    {
                        if (hesab.CanPost)
                            logs.Add("❗ حساب معین دارای فرزند است → CanPost باید false شود.");

                        hesab.CanPost = false; // ✅ همیشه false
                    }
                }
            }
            // The success line is added only after saving, so a returned list always ends with it.
            await _unitOfWork.CompleteAsync();

            logs.Add("✅ عملیات FixAccounts با موفقیت پایان یافت.");
            return logs;
        }


    }


}
