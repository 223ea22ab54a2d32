/*
 * Reads, creates, changes and deletes Sanad records and their SanadItems through IUnitOfWork, and
 * moves a Sanad between the Movaghat and Nahaee states. Every write goes through a repository on
 * the unit of work and is saved by CompleteAsync. CreateDraftAsync, PostAsync and UnpostAsync also
 * wrap their work in BeginTransaction, CommitTransaction and RollbackTransaction, so an exception
 * inside them rolls back. Before a draft is saved or a Sanad is posted, the code requires Ekhtelaf
 * to be zero and every referenced Hesab to have CanPost, then copies each Hesab's code and title
 * onto its item. Posting assigns the next final number for the company and financial year, and
 * unposting clears it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Business.Validation;
using Lantavia.Core.Enums;

namespace Lantavia.Business.Services
{
    /// <summary>
    /// Holds no state beyond the injected unit of work and validator, so every read and write goes
    /// through that one unit of work.
    /// </summary>
    public class SanadService : ISanadService
    {
        /// <summary>
        /// Supplies the Sanads, SanadItems and Hesabs repositories, as well as CompleteAsync and
        /// the transaction calls used by the methods below.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Only AddAsync and UpdateAsync use the validator; the draft, post and validate paths do
        /// their own checks inline.
        /// </summary>
        private readonly SanadValidator _validator;

        public SanadService(IUnitOfWork unitOfWork, SanadValidator validator)
        {
            _unitOfWork = unitOfWork;
            _validator = validator;
        }

        /// <summary>
        /// Validation runs first, so a Sanad that fails it is never added; the returned object is
        /// the same instance that was passed in and saved.
        /// </summary>
        public async Task<Sanad> AddAsync(Sanad sanad)
        {
            await _validator.ValidateForAddAsync(sanad);

            await _unitOfWork.Sanads.AddAsync(sanad);
            await _unitOfWork.CompleteAsync();
            return sanad;
        }

        /// <summary>
        /// If validation throws, nothing is marked modified and nothing is saved.
        /// </summary>
        public async Task UpdateAsync(Sanad sanad)
        {
            await _validator.ValidateForUpdateAsync(sanad);
            _unitOfWork.Sanads.Update(sanad);
            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// A missing id does nothing and raises no error. No status is checked here, unlike
        /// DeleteDraftAsync, so a Nahaee Sanad can also be removed this way.
        /// </summary>
        public async Task DeleteAsync(int sanadId)
        {
            var sanad = await _unitOfWork.Sanads.GetByIdAsync(sanadId);
            if (sanad != null)
            {
                _unitOfWork.Sanads.Remove(sanad);
                await _unitOfWork.CompleteAsync();
            }
        }

        /// <summary>
        /// Returns null when no Sanad has the id. With asNoTracking true the entity is not tracked,
        /// so later changes to it are not saved by CompleteAsync unless it is attached again, for
        /// example through Update.
        /// </summary>
        public async Task<Sanad> GetByIdAsync(int id, bool asNoTracking = false)
        {
            IQueryable<Sanad> query = _unitOfWork.Sanads.Query();

            // ThenInclude loads each item's Hesab, so callers can read Hesab data without further
            // queries.
            query = query.Include(s => s.SanadItems)
                         .ThenInclude(i => i.Hesab);

            if (asNoTracking)
            {
                query = query.AsNoTracking();
            }

            return await query.FirstOrDefaultAsync(s => s.Id == id);
        }


        /// <summary>
        /// Returns the Sanad rows of one company and financial year without their items.
        /// </summary>
        public async Task<IEnumerable<Sanad>> GetAllAsync(int companyId, int financialYearId, bool asNoTracking = false)
        {
            var query = _unitOfWork.Sanads.Query()
                                          .Where(s => s.CompanyId == companyId &&
                                                      s.FinancialYearId == financialYearId);
            if (asNoTracking) query = query.AsNoTracking();
            return await query.ToListAsync();
        }

        public async Task<IEnumerable<Sanad>> GetAllWithItemsAsync(int companyId, int financialYearId, bool asNoTracking = false)
        {
            var query = _unitOfWork.Sanads.Query()
                                          .Where(s => s.CompanyId == companyId &&
                                                      s.FinancialYearId == financialYearId);

            // Calling AsNoTracking before Include gives the same result as calling it after; the
            // order does not change the query.
            if (asNoTracking) query = query.AsNoTracking();
            query = query.Include(s => s.SanadItems);
            return await query.ToListAsync();
        }

        /// <summary>
        /// شماره سند بعدی را برای شرکت و سال مالی مشخص تولید می‌کند
        /// شماره‌ها 6 رقمی تولید می‌شوند (مثال: 000001, 000002, 000123)
        /// </summary>
        public async Task<string> GenerateNextSanadNumberAsync(int companyId, int financialYearId)
        {
            // بازیابی همه شماره اسناد موجود
            var sanadNumbers = await _unitOfWork.Sanads.Query()
                .Where(s => s.CompanyId == companyId &&
                           s.FinancialYearId == financialYearId)
                .Select(s => s.ShomareSanad)
                .AsNoTracking()
                .ToListAsync();

            // تبدیل شماره‌های عددی
            var nextNumber = sanadNumbers
                .Select(n => int.TryParse(n, out int value) ? value : 0)
                .DefaultIfEmpty(0)
                .Max() + 1;

            // تولید شماره با فرمت 6 رقمی
            return nextNumber.ToString("D6"); // مثال: 000007
        }

        /// <summary>
        /// بازیابی همه اسناد همراه با آیتم‌هایشان
        /// </summary>
        public async Task<IEnumerable<Sanad>> GetAllWithItemsAsync3(int companyId, int financialYearId, bool asNoTracking = false)
        {
            // Returns the same result as GetAllWithItemsAsync with the same arguments, written as
            // two complete query branches instead of adding AsNoTracking conditionally.
            var query = _unitOfWork.Sanads.Query();

            if (asNoTracking)
                return await query.Where(s => s.CompanyId == companyId &&
                                              s.FinancialYearId == financialYearId)
                                  .Include(s => s.SanadItems)
                                  .AsNoTracking()
                                  .ToListAsync();

            return await query.Where(s => s.CompanyId == companyId &&
                                          s.FinancialYearId == financialYearId)
                              .Include(s => s.SanadItems)
                              .ToListAsync();
        }

        /// <summary>
        /// Takes the final number from the caller rather than computing it as PostAsync does, and
        /// runs no balance or CanPost check. A missing id throws a plain Exception.
        /// </summary>
        public async Task ApproveSanadAsync(int sanadId, int sanadFinalNumber)
        {
            var sanad = await _unitOfWork.Sanads.GetByIdAsync(sanadId);
            if (sanad == null)
                throw new Exception("سند مورد نظر یافت نشد.");

            sanad.ShomareSanadFinal = sanadFinalNumber;
            sanad.VaziatSanad = VaziatSanadEnum.Nahaee; // وضعیت نهایی شده
            sanad.ModifiedDate = DateTime.Now;

            _unitOfWork.Sanads.Update(sanad);
            await _unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Builds and saves a new Nahaee Sanad that mirrors the source; the source Sanad itself is
        /// not changed here.
        /// </summary>
        public async Task<Sanad> ReverseSanadAsync(int sanadId)
        {
            var sanad = await _unitOfWork.Sanads.GetByIdAsync(sanadId)
                        ?? throw new Exception("سند یافت نشد.");

            // The number "REV-" plus the source number is not numeric, so
            // GenerateNextSanadNumberAsync parses it as 0 and it never raises the next generated
            // number.
            var reversedSanad = new Sanad
            {
                ShomareSanad = "REV-" + sanad.ShomareSanad,
                TarikhSanadUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                TarikhSanadShamsi = sanad.TarikhSanadShamsi,
                SharhSanad = "سند معکوس برای سند شماره " + sanad.ShomareSanad,
                VaziatSanad = VaziatSanadEnum.Nahaee,
                NoeSanad = sanad.NoeSanad,
                FinancialYearId = sanad.FinancialYearId,
                CompanyId = sanad.CompanyId,
                CreatedBy = "System",
                CreatedDate = DateTime.Now,
                IsReversed = true
            };

            // Example: an item with MablaghBedehkar 500 and MablaghBestankar 0 becomes a new item
            // with 0 and 500. Over all items, the two totals of the new Sanad are the source's
            // totals exchanged.
            foreach (var item in sanad.SanadItems)
            {
                reversedSanad.SanadItems.Add(new SanadItem
                {
                    HesabId = item.HesabId,
                    MablaghBedehkar = item.MablaghBestankar, // Switch debit to credit
                    MablaghBestankar = item.MablaghBedehkar   // Switch credit to debit
                });
            }
            // Only one CompleteAsync runs, so the new Sanad and the items added to its collection
            // are saved in the same call.
            await _unitOfWork.Sanads.AddAsync(reversedSanad);
            await _unitOfWork.CompleteAsync();

            return reversedSanad;
        }

        /// <summary>
        /// Works purely in memory, with no database call; the result depends only on the two total
        /// properties of the instance passed in.
        /// </summary>
        public bool IsBalanced(Sanad sanad)
        {
            return sanad.JamBedehkar == sanad.JamBestankar;
        }

       
        /// <summary>
        /// Loads every Sanad of every company and year with its items; no filter is applied.
        /// </summary>
        public async Task<IEnumerable<Sanad>> GetAllWithItemsAsync(bool asNoTracking = false)
        {
            var query = _unitOfWork.Sanads.Query(); // دسترسی از طریق UnitOfWork
            if (asNoTracking)
                return await query.AsNoTracking()
                                  .Include(s => s.SanadItems)
                                  .ToListAsync();

            return await query.Include(s => s.SanadItems)
                              .ToListAsync();
        }

        /// <summary>
        /// The null and empty-items checks run before BeginTransaction, so those failures open no
        /// transaction, while every later failure is rolled back.
        /// </summary>
        public async Task<int> CreateDraftAsync(Sanad sanad, string userName)
        {
            // ------------------ 1️⃣ Validation اولیه ------------------
            if (sanad == null || sanad.SanadItems == null || !sanad.SanadItems.Any())
                throw new InvalidOperationException("سند نمی‌تواند خالی باشد.");
            // From here on, any exception reaches the catch and rolls back, including a
            // KeyNotFoundException from the dictionary when an item's HesabId has no Hesab row.
            _unitOfWork.BeginTransaction();
            try
            {
                // ------------------ 2️⃣ بالانس ------------------
                if (sanad.Ekhtelaf != 0)
                    throw new InvalidOperationException("سند تراز نیست و نمی‌تواند ذخیره شود.");

                // ------------------ 3️⃣ بررسی CanPost حساب‌ها ------------------
                var hesabIds = sanad.SanadItems.Select(i => i.HesabId).Distinct().ToList();
                // One query fetches every referenced Hesab keyed by Id; Distinct keeps each id
                // once, so several items on the same Hesab need no extra lookups.
                var hesabs = await _unitOfWork.Hesabs
                                               .Query()
                                               .Where(h => hesabIds.Contains(h.Id))
                                               .ToDictionaryAsync(h => h.Id);

                foreach (var item in sanad.SanadItems)
                {
                    // The first item whose Hesab has CanPost false aborts the whole save; items
                    // already stamped earlier in this loop stay changed in memory but are never
                    // saved.
                    if (!hesabs[item.HesabId].CanPost)
                        throw new InvalidOperationException($"حساب {hesabs[item.HesabId].Title} قابلیت ثبت ندارد.");

                    // ------------------ 4️⃣ Snapshot حساب ------------------
                    var hesab = hesabs[item.HesabId];
                    // Copying the code and title lets the item keep the values its Hesab had at
                    // save time, even if the Hesab changes later.
                    item.HesabCodeSnapshot = hesab.Code;
                    item.HesabTitleSnapshot = hesab.Title;

                    // ------------------ 5️⃣ Audit ------------------
                    item.CreatedBy = userName;
                    item.CreatedDate = DateTime.UtcNow;
                }

                // ------------------ 6️⃣ Audit سند ------------------
                sanad.VaziatSanad = VaziatSanadEnum.Movaghat;
                sanad.CreatedBy = userName;
                sanad.CreatedDate = DateTime.UtcNow;

                // ------------------ 7️⃣ ذخیره در دیتابیس ------------------
                await _unitOfWork.Sanads.AddAsync(sanad);
                await _unitOfWork.CompleteAsync();
                // Commit runs only after CompleteAsync succeeds; if saving throws, control goes to
                // the catch instead.
                _unitOfWork.CommitTransaction();

                // Id is read after CompleteAsync, when the saved row's generated key has been set
                // on the entity.
                return sanad.Id;
            }
            catch
            {
                // A rollback followed by a bare throw lets the caller receive the original
                // exception with its stack trace.
                _unitOfWork.RollbackTransaction();
                throw;
            }
        }


        /// <summary>
        /// Posts a Sanad in one transaction: it loads the Sanad with its items, rejects one that is
        /// already Nahaee, unbalanced, or uses a Hesab without CanPost, then refreshes the item
        /// snapshots, assigns the next final number and saves.
        /// </summary>
        public async Task PostAsync(int sanadId, string userName)
        {
            _unitOfWork.BeginTransaction();

            try
            {
                // 1️⃣ دریافت سند همراه آیتم‌ها
                var sanad = await _unitOfWork.Sanads
                    .Query()
                    .Include(s => s.SanadItems)
                    .FirstOrDefaultAsync(s => s.Id == sanadId);

                if (sanad == null)
                    throw new InvalidOperationException("سند یافت نشد.");

                // 2️⃣ بررسی وضعیت
                if (sanad.VaziatSanad == VaziatSanadEnum.Nahaee)
                    throw new InvalidOperationException("این سند قبلاً قطعی شده است.");

                // 3️⃣ بررسی بالانس
                if (sanad.Ekhtelaf != 0)
                    throw new InvalidOperationException("سند تراز نیست و نمی‌تواند قطعی شود.");

                // 4️⃣ بررسی CanPost حساب‌ها
                var hesabIds = sanad.SanadItems.Select(i => i.HesabId).Distinct().ToList();
                var hesabs = await _unitOfWork.Hesabs
                    .Query()
                    .Where(h => hesabIds.Contains(h.Id))
                    .ToDictionaryAsync(h => h.Id);

                // All items are checked before any item is changed, so a rejected post leaves
                // every item untouched.
                foreach (var item in sanad.SanadItems)
                {
                    if (!hesabs[item.HesabId].CanPost)
                        throw new InvalidOperationException($"حساب {hesabs[item.HesabId].Title} قابلیت ثبت ندارد.");
                }

                // 5️⃣ Snapshot حساب در آیتم‌ها
                foreach (var item in sanad.SanadItems)
                {
                    var hesab = hesabs[item.HesabId];
                    item.HesabCodeSnapshot = hesab.Code;
                    item.HesabTitleSnapshot = hesab.Title;
                    item.ModifiedBy = userName;
                    item.ModifiedDate = DateTime.UtcNow;

                    // Each item is marked modified explicitly, alongside the Update on the parent
                    // Sanad below.
                    _unitOfWork.SanadItems.Update(item);
                }

                // 6️⃣ تخصیص شماره نهایی سند
                var maxSeq = await _unitOfWork.Sanads
                             .Query()
                             .Where(s => s.CompanyId == sanad.CompanyId &&
                                         s.FinancialYearId == sanad.FinancialYearId &&
                                         s.ShomareSanadFinal.HasValue)
                             .MaxAsync(s => s.ShomareSanadFinal) ?? 0;
                // The next final number is the largest ShomareSanadFinal for the same company and
                // year plus one. MaxAsync returns null when no such number exists, so the ?? 0
                // makes the first posted number 1; for example, existing finals 1, 2 and 5 give 6.
                sanad.ShomareSanadFinal = maxSeq + 1;

                // 7️⃣ تغییر وضعیت سند
                sanad.VaziatSanad = VaziatSanadEnum.Nahaee;
                sanad.ModifiedBy = userName;
                sanad.ModifiedDate = DateTime.UtcNow;

                _unitOfWork.Sanads.Update(sanad);

                // 8️⃣ ذخیره تغییرات
                await _unitOfWork.CompleteAsync();

                // Committing after CompleteAsync makes the item snapshots, the new number and the
                // status change take effect together.
                _unitOfWork.CommitTransaction();
            }
            catch
            {
                _unitOfWork.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Works like GetByIdAsync but without loading Hesab and always with tracking; returns null
        /// for a missing id.
        /// </summary>
        public async Task<Sanad> GetSanadByIdAsync(int sanadId)
        {
            return await _unitOfWork.Sanads
                .Query()
                .Include(s => s.SanadItems)
                .FirstOrDefaultAsync(s => s.Id == sanadId);
        }

        /// <summary>
        /// Returns a tracked list of one company's Sanad rows for one financial year, with their
        /// items.
        /// </summary>
        public async Task<IEnumerable<Sanad>> GetSanadsAsync(int companyId, int financialYearId)
        {
            return await _unitOfWork.Sanads
                .Query()
                .Where(s => s.CompanyId == companyId && s.FinancialYearId == financialYearId)
                .Include(s => s.SanadItems)
                .ToListAsync();
        }

        /// <summary>
        /// Unlike DeleteAsync, a missing id throws, and only a Movaghat Sanad can be removed. The
        /// delete is saved by a single CompleteAsync with no explicit transaction.
        /// </summary>
        public async Task DeleteDraftAsync(int sanadId)
        {
            var sanad = await _unitOfWork.Sanads
                .GetByIdAsync(sanadId);

            if (sanad == null)
                throw new InvalidOperationException("سند یافت نشد.");

            if (sanad.VaziatSanad != VaziatSanadEnum.Movaghat)
                throw new InvalidOperationException("فقط سند پیش‌نویس قابل حذف است.");

            _unitOfWork.Sanads.Remove(sanad);
            await _unitOfWork.CompleteAsync();
        }

        public async Task<bool> IsBalancedAsync(int sanadId)
        {
            var sanad = await GetSanadByIdAsync(sanadId);
            // For a missing Sanad, sanad?.Ekhtelaf is null and null == 0 is false, so the result
            // is false rather than an exception.
            return sanad?.Ekhtelaf == 0;
        }

        /// <summary>
        /// Undoes the state change made by PostAsync: only a Nahaee Sanad is accepted, and it goes
        /// back to Movaghat while the item snapshots are left as they are.
        /// </summary>
        public async Task UnpostAsync(int sanadId, string userName)
        {
            _unitOfWork.BeginTransaction();
            try
            {
                // 1️⃣ دریافت سند همراه آیتم‌ها
                var sanad = await _unitOfWork.Sanads
                    .Query()
                    .Include(s => s.SanadItems)
                    .FirstOrDefaultAsync(s => s.Id == sanadId);

                if (sanad == null)
                    throw new InvalidOperationException("سند یافت نشد.");

                // 2️⃣ بررسی وضعیت
                if (sanad.VaziatSanad != VaziatSanadEnum.Nahaee)
                    throw new InvalidOperationException("فقط سند قطعی شده قابل لغو است.");

                // 3️⃣ تغییر وضعیت سند به موقت
                sanad.VaziatSanad = VaziatSanadEnum.Movaghat;
                // Clearing the number removes it from the maximum that PostAsync computes. Posting
                // again takes the current maximum plus one, so a Sanad that had 5 gets 7 if 6 was
                // posted in the meantime.
                sanad.ShomareSanadFinal = null;
                sanad.ModifiedDate = DateTime.UtcNow;
                sanad.ModifiedBy = userName;

                _unitOfWork.Sanads.Update(sanad);

                // 4️⃣ ذخیره تغییرات
                await _unitOfWork.CompleteAsync();

                _unitOfWork.CommitTransaction();
            }
            catch
            {
                _unitOfWork.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Runs the same balance and CanPost checks as PostAsync but skips the Nahaee check and
        /// changes or saves nothing. It returns normally when every check passes and throws on the
        /// first failure.
        /// </summary>
        public async Task ValidateForPostAsync(int sanadId)
        {
            var sanad = await _unitOfWork.Sanads.Query()
                .Include(s => s.SanadItems)
                .FirstOrDefaultAsync(s => s.Id == sanadId);

            if (sanad == null)
                throw new InvalidOperationException("سند یافت نشد.");

            if (sanad.Ekhtelaf != 0)
                throw new InvalidOperationException("سند تراز نیست.");

            var hesabIds = sanad.SanadItems.Select(i => i.HesabId).Distinct().ToList();
            var hesabs = await _unitOfWork.Hesabs.Query()
                        .Where(h => hesabIds.Contains(h.Id))
                        .ToDictionaryAsync(h => h.Id);

            foreach (var item in sanad.SanadItems)
            {
                // A HesabId with no matching Hesab row makes the indexer throw
                // KeyNotFoundException rather than the InvalidOperationException below.
                if (!hesabs[item.HesabId].CanPost)
                    throw new InvalidOperationException($"حساب {hesabs[item.HesabId].Title} قابلیت ثبت ندارد.");
            }
        }

    }
}
