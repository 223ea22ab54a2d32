/*
 * Builds a running-balance ledger for one account together with every descendant account in the
 * same company and financial year. Both public methods follow the same steps. They load the year's
 * accounts as HesabInfo, walk the tree breadth-first, and total debit minus credit before the
 * start date as an opening balance. They then walk the in-range items in date and sanad-id order,
 * adding each one to a cumulative raw balance. CalculateDisplayBalance turns that balance into a
 * non-negative amount and a side label based on the main account's mahiyat. GetLedgerAsync takes a
 * filter and lets errors reach the caller, while GetLedgerItemsAsync takes plain parameters and
 * reports errors in a dialog.
 */
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Interfaces.Data;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels.Reports.Accounts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.General;
using Lantavia.Core.Models.UI;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Reports.Filter;

namespace Lantavia.UI.ViewModels.Reports.Accounts
{
    /// <summary>
    /// Keeps no state between calls other than the injected unit of work, so one instance can serve
    /// repeated report requests.
    /// </summary>
    public class LedgerReportService : ILedgerReportService
    {
        #region Fields
        /// <summary>
        /// All reads in both report methods go through this unit of work's Hesabs and SanadItems
        /// repositories.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        #endregion

        #region Constructor
        public LedgerReportService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns an opening-balance row when that balance is non-zero, then one row per in-range
        /// item that passes the amount filter. filter and filter.MainAccount are dereferenced
        /// without null checks, so both must be set by the caller.
        /// </summary>
        public async Task<List<GardashHasabDisplay>> GetLedgerAsync(LedgerReportFilter filter)
        {
            // Runs before any database access, so a reversed date range fails without issuing a
            // query.
            ValidateFilter(filter);

            try
            {
                // Load all accounts for the financial year
                var allAccounts = await _unitOfWork.Hesabs.Query(false)
                    .Where(h => h.CompanyId == filter.CompanyId && h.FinancialYearId == filter.FinancialYearId)
                    .Select(h => new HesabInfo
                    {
                        Id = h.Id,
                        ParentId = h.ParentId,
                        Code = h.Code,
                        Title = h.Title,
                        Mahiyat = h.MahiyatEffective, // Uses the computed property (includes group mahiyat)
                        AccountGroupId = h.AccountGroupId
                    })
                    .ToListAsync();

                // The search covers only the accounts loaded for the filter's company and year, so
                // an account from another year is treated as not found.
                var mainAccount = allAccounts.FirstOrDefault(a => a.Id == filter.MainAccount.Id)
                    ?? throw new InvalidOperationException("حساب اصلی یافت نشد.");

                // A null effective mahiyat is rejected here because CalculateDisplayBalance has no
                // case for it and every balance row depends on it.
                if (mainAccount.Mahiyat == null)
                    throw new InvalidOperationException("ماهیت حساب اصلی نامشخص است.");

                var mainMahiyat = mainAccount.Mahiyat.Value;

                // The list starts with the main account id, followed by its descendants level by
                // level.
                var allAccountIds = GetAllSubAccountIdsLocal(filter.MainAccount.Id, allAccounts);

                // Validate leaf account mahiyat consistency
                ValidateLeafAccountsMahiyat(allAccountIds, allAccounts, mainMahiyat, filter);

                // Load sanad items with filters
                var sanadItemQuery = BuildSanadItemQuery(filter, allAccountIds);

                // Keeps only sanads that also post to the opposite account. For example, if sanad
                // 7 has a row on a sub-account of the ledger and a row on account 40,
                // OppositeAccountId = 40 keeps sanad 7's ledger rows.
                if (filter.OppositeAccountId.HasValue)
                {
                    var oppositeId = filter.OppositeAccountId.Value;
                    var validSanadIds = await _unitOfWork.SanadItems.Query(false)
                        .Where(x => allAccountIds.Contains(x.HesabId) &&
                                    x.Sanad.SanadItems.Any(si => si.HesabId == oppositeId))
                        .Select(x => x.SanadId)
                        .Distinct()
                        .ToListAsync();
                    sanadItemQuery = sanadItemQuery.Where(x => validSanadIds.Contains(x.SanadId));
                }

                // Items from every date are loaded, and the date split happens in memory. Status,
                // type and opposite filters therefore shape the opening balance as well as the
                // listed rows.
                var allSanadItems = await sanadItemQuery.Include(r => r.Sanad).ToListAsync();

                // Calculate opening balance
                var openingRawBalance = allSanadItems
                    .Where(r => r.Sanad.TarikhSanadUnix < filter.FromDateUnix)
                    .Sum(r => r.MablaghBedehkar - r.MablaghBestankar);

                // The running balance starts from the opening total, so the first in-range row
                // already includes all earlier history.
                var cumulativeRawBalance = openingRawBalance;

                // Filter items in date range
                var sanadItemsInRange = allSanadItems
                    .Where(r => r.Sanad.TarikhSanadUnix >= filter.FromDateUnix &&
                                r.Sanad.TarikhSanadUnix <= filter.ToDateUnix)
                    .OrderBy(r => r.Sanad.TarikhSanadUnix)
                    .ThenBy(r => r.Sanad.Id)
                    .ToList();

                // The amount filter only hides rows. The hash set matches items by reference, and
                // hidden items still change the running balance in the loop below. For example, a
                // hidden 50 debit still raises the balance shown on the next visible row.
                var shownItems = ApplyAdditionalFilters(sanadItemsInRange, filter).ToHashSet();

                // Group by Sanad for opposite account resolution
                var groupSanadIds = allSanadItems.Select(x => x.SanadId).Distinct().ToList();
                // A second query reloads every row of the involved sanads, including rows on
                // accounts outside the ledger, because allSanadItems holds only the ledger's own
                // accounts and cannot reveal the opposite side.
                var sanadGroups = (await _unitOfWork.SanadItems.Query(false)
                        .Where(x => groupSanadIds.Contains(x.SanadId))
                        .ToListAsync())
                    .GroupBy(x => x.SanadId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                var result = new List<GardashHasabDisplay>();

                // Add opening balance row if non-zero
                if (openingRawBalance != 0)
                {
                    // Uses the same mahiyat-based conversion as transaction rows, so the opening
                    // row's side label is consistent with the rows that follow.
                    var display = CalculateDisplayBalance(cumulativeRawBalance, mainMahiyat);
                    result.Add(new GardashHasabDisplay
                    {
                        SharhSanad = "مانده اول دوره",
                        Balance = display.displayValue,
                        BalanceType = display.balanceType,
                        IsTransactionRow = false
                    });
                }

                // Process each sanad item
                foreach (var item in sanadItemsInRange)
                {
                    // The opposite account is worked out before the visibility check, so it is
                    // also computed for rows that end up hidden.
                    var (oppCode, oppTitle) = DetermineOppositeAccount(sanadGroups, item, allAccountIds);

                    cumulativeRawBalance += item.MablaghBedehkar - item.MablaghBestankar;
                    var display = CalculateDisplayBalance(cumulativeRawBalance, mainMahiyat);

                    if (!shownItems.Contains(item))
                        continue;
                    result.Add(CreateGardashDisplay(item, oppCode, oppTitle, display));
                }

                return result;
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so the caller sees the
                // exception unchanged.
                throw;
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// Checks only the date order, and equal dates pass, so a single-day range is valid.
        /// </summary>
        private void ValidateFilter(LedgerReportFilter filter)
        {
            if (filter.FromDateUnix > filter.ToDateUnix)
                throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");
        }

        /// <summary>
        /// Treats as a leaf any tree account that no loaded account names as its parent, ignoring
        /// leaves whose mahiyat is null. For example, one Bedehkar leaf and one Bestankar leaf give
        /// two distinct values, so the report throws unless AllowMixedMahiyat is set.
        /// </summary>
        private void ValidateLeafAccountsMahiyat(List<int> allAccountIds, List<HesabInfo> allAccounts, Lantavia.Core.Enums.MahiyatHesab mainMahiyat, LedgerReportFilter filter)
        {
            // With only the main account in the tree there is nothing to compare, so the check is
            // skipped.
            if (allAccountIds.Count <= 1)
                return;

            var leafIds = allAccountIds
                .Where(id => !allAccounts.Any(a => a.ParentId == id))
                .ToList();

            var leafMahiyats = allAccounts
                .Where(a => leafIds.Contains(a.Id) && a.Mahiyat != null)
                .Select(a => a.Mahiyat!.Value)
                .Distinct()
                .ToList();

            if (leafMahiyats.Count > 1 && !filter.AllowMixedMahiyat)
            {
                throw new InvalidOperationException(
                    "زیرحساب‌ها ماهیت متفاوت دارند و گزارش قابل تولید نیست.");
            }
        }

        private IQueryable<SanadItem> BuildSanadItemQuery(LedgerReportFilter filter, List<int> accountIds)
        {
            var query = _unitOfWork.SanadItems.Query(false)
                .Where(r => accountIds.Contains(r.HesabId) &&
                           r.Sanad.CompanyId == filter.CompanyId &&
                           r.Sanad.FinancialYearId == filter.FinancialYearId);

            // An explicit SanadStatus always wins. OnlyApproved on its own falls back to Nahaee.
            // For example, OnlyApproved = true with SanadStatus = null keeps only Nahaee sanads.
            if (filter.OnlyApproved.GetValueOrDefault() || filter.SanadStatus.HasValue)
            {
                // The status is copied to a local so the query lambda captures a single value.
                var status = filter.SanadStatus ?? VaziatSanadEnum.Nahaee;
                query = query.Where(r => r.Sanad.VaziatSanad == status);
            }

            if (filter.SanadType.HasValue)
            {
                query = query.Where(r => r.Sanad.NoeSanad == filter.SanadType.Value);
            }

            return query;
        }

        /// <summary>
        /// Evaluates lazily and returns the input unchanged when neither amount bound is set.
        /// </summary>
        private IEnumerable<SanadItem> ApplyAdditionalFilters(IEnumerable<SanadItem> items, LedgerReportFilter filter)
        {
            var result = items;

            if (filter.AmountFrom.HasValue || filter.AmountTo.HasValue)
            {
                result = result.Where(r =>
                {
                    // Each row's amount is its debit plus its credit. Both bounds are inclusive,
                    // so with AmountFrom 100 and AmountTo 500 a 300 debit is kept and a 600 debit
                    // is dropped.
                    var amount = r.MablaghBedehkar + r.MablaghBestankar;
                    if (filter.AmountFrom.HasValue && amount < filter.AmountFrom.Value)
                        return false;
                    if (filter.AmountTo.HasValue && amount > filter.AmountTo.Value)
                        return false;
                    return true;
                });
            }

            return result;
        }

        /// <summary>
        /// Excludes the row's own account and every account in the ledger tree, so transfers
        /// between sub-accounts are never reported as opposites. Each remaining row counts
        /// separately, so two rows on the same outside account give the multiple-accounts label.
        /// </summary>
        private (string code, string title) DetermineOppositeAccount(
            Dictionary<int, List<SanadItem>> sanadGroups,
            SanadItem currentItem,
            List<int> allAccountIds)
        {
            // A sanad missing from the dictionary gets the same result as one with no outside
            // rows.
            if (!sanadGroups.TryGetValue(currentItem.SanadId, out var allItemsInSanadGroup))
                return ("", "حساب مقابلی ندارد");

            var oppositeItems = allItemsInSanadGroup
                .Where(x => x.HesabId != currentItem.HesabId && !allAccountIds.Contains(x.HesabId))
                .ToList();

            if (oppositeItems.Count == 1)
            {
                var opp = oppositeItems[0];
                return (opp.HesabCodeSnapshot, opp.HesabTitleSnapshot);
            }
            else if (oppositeItems.Count > 1)
            {
                return ("چند حساب", "چند حساب");
            }
            else
            {
                return ("", "حساب مقابلی ندارد");
            }
        }

        /// <summary>
        /// Copies sanad header and row fields into a display row and replaces null text with empty
        /// strings. Id holds the sanad id rather than the row id, so rows from one sanad share an
        /// Id.
        /// </summary>
        private GardashHasabDisplay CreateGardashDisplay(
            SanadItem item,
            string oppositeCode,
            string oppositeTitle,
            (decimal displayValue, string balanceType) balanceDisplay)
        {
            return new GardashHasabDisplay
            {
                Id = item.Sanad.Id,
                ShomareSanad = item.Sanad.ShomareSanad,
                TarikhSanadShamsi = item.Sanad.TarikhSanadShamsi,
                SharhSanad = item.Sanad.SharhSanad ?? string.Empty,
                NoeSanad = item.Sanad.NoeSanad,
                VaziatSanad = item.Sanad.VaziatSanad,
                HesabCodeSnapshot = item.HesabCodeSnapshot,
                HesabTitleSnapshot = item.HesabTitleSnapshot,
                MablaghBedehkar = item.MablaghBedehkar,
                MablaghBestankar = item.MablaghBestankar,
                SharhRadif = item.SharhRadif ?? string.Empty,
                OppositeHesabCode = oppositeCode,
                OppositeHesabTitle = oppositeTitle,
                Tafsil1TitleSnapshot = item.Tafsil1TitleSnapshot ?? string.Empty,
                Tafsil2TitleSnapshot = item.Tafsil2TitleSnapshot ?? string.Empty,
                Tafsil3TitleSnapshot = item.Tafsil3TitleSnapshot ?? string.Empty,
                Balance = balanceDisplay.displayValue,
                BalanceType = balanceDisplay.balanceType
            };
        }

        /// <summary>
        /// The raw balance is debit minus credit. For Bedehkar, raw -250 gives (250, Bestankar
        /// label). For Bestankar, raw 0 gives (0, Bestankar label), so zero takes the mahiyat's own
        /// side. For Dual, zero shows the Bedehkar label. Any other value throws.
        /// </summary>
        private (decimal displayValue, string balanceType) CalculateDisplayBalance(
            decimal rawBalance,
            Lantavia.Core.Enums.MahiyatHesab mahiyat)
        {
            return mahiyat switch
            {
                Lantavia.Core.Enums.MahiyatHesab.Bedehkar => rawBalance >= 0
                    ? (rawBalance, "بدهکار")
                    : (Math.Abs(rawBalance), "بستانکار"),

                Lantavia.Core.Enums.MahiyatHesab.Bestankar => rawBalance <= 0
                    ? (Math.Abs(rawBalance), "بستانکار")
                    : (rawBalance, "بدهکار"),

                Lantavia.Core.Enums.MahiyatHesab.Dual =>
                    (Math.Abs(rawBalance), rawBalance >= 0 ? "بدهکار" : "بستانکار"),

                _ => throw new InvalidOperationException("ماهیت حساب نامشخص است.")
            };
        }

        /// <summary>
        /// Performs a breadth-first walk. Each dequeued id scans the full account list, so the cost
        /// grows with the number of accounts times the size of the tree.
        /// </summary>
        private List<int> GetAllSubAccountIdsLocal(int accountId, List<HesabInfo> allAccounts)
        {
            var result = new List<int> { accountId };
            var queue = new Queue<int>();
            queue.Enqueue(accountId);

            while (queue.Count > 0)
            {
                var parentId = queue.Dequeue();
                var children = allAccounts
                    .Where(h => h.ParentId == parentId)
                    .Select(h => h.Id)
                    .ToList();

                foreach (var childId in children)
                {
                    result.Add(childId);
                    queue.Enqueue(childId);
                }
            }

            return result;
        }

        #endregion

        #endregion

        /// <summary>
        /// Applies no status, type, amount, opposite-account or mixed-mahiyat rules. Any failure is
        /// shown in a dialog and returns an empty list, so callers get an empty result both on
        /// error and when nothing was posted.
        /// </summary>
        public async Task<List<GardashHasabDisplay>> GetLedgerItemsAsync(int accountId, int companyId, int financialYearId, long fromDateUnix, long toDateUnix)
        {
            var gardashList = new List<GardashHasabDisplay>();

            try
            {
                #region [- Parameter Validation -]
                // The date check sits inside the try block, so a reversed range is shown in the
                // dialog instead of being thrown.
                if (fromDateUnix > toDateUnix)
                    throw new ArgumentException("تاریخ شروع نمی‌تواند بزرگ‌تر از تاریخ پایان باشد.");
                #endregion

                #region [- Step 1: Load all accounts for this financial year -]
                var allAccounts = await _unitOfWork.Hesabs.Query(false)
                    .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                    .Select(h => new HesabInfo
                    {
                        Id = h.Id,
                        ParentId = h.ParentId,
                        Code = h.Code,
                        Title = h.Title,
                        Mahiyat = h.MahiyatEffective,
                        AccountGroupId = h.AccountGroupId
                    })
                    .ToListAsync();
                #endregion

                #region [- Step 2: Get main account -]
                // Only accounts of the given company and year are searched, so the message's id
                // may exist in another year.
                var mainAccount = allAccounts.FirstOrDefault(a => a.Id == accountId);
                if (mainAccount == null)
                    throw new InvalidOperationException($"حساب با ID={accountId} یافت نشد.");
                if (mainAccount.Mahiyat == null)
                    throw new InvalidOperationException("ماهیت حساب نامشخص است.");
                var mainMahiyat = mainAccount.Mahiyat.Value;
                #endregion

                #region [- Step 3: Get all sub-account IDs -]
                // Use local method instead of ReportBuilderHelper
                var allAccountIds = GetAllSubAccountIdsLocal(accountId, allAccounts);
                #endregion

                #region [- Step 4: Get related sanad IDs -]
                // Collects the sanads that touch any ledger account. Step 5 then loads all their
                // rows, including rows on other accounts, which supplies the opposite side.
                var relatedSanadIds = await _unitOfWork.SanadItems.Query(false)
                    .Where(r => allAccountIds.Contains(r.HesabId)
                             && r.Sanad.CompanyId == companyId
                             && r.Sanad.FinancialYearId == financialYearId)
                    .Select(r => r.SanadId)
                    .Distinct()
                    .ToListAsync();
                #endregion

                #region [- Step 5: Load all sanad items for these sanads (No date filter at query level) -]
                // Because these rows include non-ledger accounts, steps 6 and 7 re-check
                // allAccountIds before summing or listing.
                var allSanadItems = await _unitOfWork.SanadItems.Query(false)
                    .Include(r => r.Sanad)
                    .Where(r => relatedSanadIds.Contains(r.SanadId))
                    .ToListAsync();
                #endregion

                #region [- Step 6: Calculate Opening Raw Balance — Sum only, no per-row chain -]
                // Opening balance = raw Bedehkar - Bestankar sum only.
                var openingRawBalance = allSanadItems
                    .Where(r => allAccountIds.Contains(r.HesabId) && r.Sanad.TarikhSanadUnix < fromDateUnix)
                    .Sum(r => r.MablaghBedehkar - r.MablaghBestankar);
                #endregion

                #region [- Step 7: Filter items within date range -]
                // @remarks Principle: "Date Range Cutoff"
                // @learn
                //   After calculating the opening balance (which includes ALL prior history),
                //   this step filters the actual transaction list to show ONLY those rows
                //   that fall within the user's requested [From, To] window.
                //   'OrderBy' ensures chronological order, and 'ThenBy' handles
                //   multiple transactions on the same day.

                var cumulativeRawBalance = openingRawBalance;
                // The allAccountIds condition drops the other-account rows loaded in step 5,
                // leaving only the ledger's own postings.
                var sanadItemsInRange = allSanadItems
                    .Where(r => allAccountIds.Contains(r.HesabId)
                             && r.Sanad.TarikhSanadUnix >= fromDateUnix
                             && r.Sanad.TarikhSanadUnix <= toDateUnix)
                    .OrderBy(r => r.Sanad.TarikhSanadUnix)
                    .ThenBy(r => r.Sanad.Id)
                    .ToList();
                #endregion

                #region [- Step 8: Group sanad items by SanadId for efficient lookup in loop -]
                // sanadItemsBySanadId is a dictionary to quickly find all other items in the same Document (Sanad)
                // This is used to determine the "Opposite" account for each transaction row.
                var sanadItemsBySanadId = allSanadItems
                    .GroupBy(x => x.SanadId)
                    .ToDictionary(g => g.Key, g => g.ToList());
                #endregion

                #region [- Step 9: Opening balance row if non-zero -]
                // Unlike GetLedgerAsync, this opening row leaves IsTransactionRow at its default.
                if (openingRawBalance != 0)
                {
                    var (openDisplay, openBalanceType) = CalculateDisplayBalance(cumulativeRawBalance, mainMahiyat);
                    gardashList.Add(new GardashHasabDisplay
                    {
                        SharhSanad = "مانده اول دوره",
                        Balance = openDisplay,
                        BalanceType = openBalanceType
                    });
                }
                #endregion

                #region [- Step 10: Process each sanad item -]
                foreach (var item in sanadItemsInRange)
                {
                    #region [- Find opposite account -]
                    // Every item comes from allSanadItems, so its SanadId is always a key. The
                    // empty-list fallback only leads to the no-opposite label.
                    var sanadRows = sanadItemsBySanadId.TryGetValue(item.SanadId, out var rows)
                        ? rows
                        : new List<SanadItem>();

                    // Only rows on the same account are excluded here, so rows on other
                    // sub-accounts of this ledger count as opposites. This differs from
                    // DetermineOppositeAccount.
                    var oppositeItems = sanadRows
                        .Where(x => x.HesabId != item.HesabId)
                        .ToList();

                    string oppositeCode;
                    string oppositeTitle;

                    if (oppositeItems.Count == 1)
                    {
                        oppositeCode = oppositeItems[0].HesabCodeSnapshot;
                        oppositeTitle = oppositeItems[0].HesabTitleSnapshot;
                    }
                    else if (oppositeItems.Count > 1)
                    {
                        oppositeCode = "چند حساب";
                        oppositeTitle = "چند حساب";
                    }
                    else
                    {
                        oppositeCode = string.Empty;
                        oppositeTitle = "حساب مقابلی ندارد";
                    }
                    #endregion

                    #region [- Accumulate raw balance: grand total = openingRawBalance + sum of in-range transactions -]
                    // Every in-range row is listed and accumulated, because this method has no
                    // hidden-row filter.
                    cumulativeRawBalance += item.MablaghBedehkar - item.MablaghBestankar;

                    var (displayValue, balanceType) = CalculateDisplayBalance(cumulativeRawBalance, mainMahiyat);
                    #endregion

                    #region [- Build GardashHasabDisplay -]
                    gardashList.Add(new GardashHasabDisplay
                    {
                        Id = item.Sanad.Id,
                        ShomareSanad = item.Sanad.ShomareSanad,
                        TarikhSanadShamsi = item.Sanad.TarikhSanadShamsi,
                        SharhSanad = item.Sanad.SharhSanad ?? string.Empty,
                        NoeSanad = item.Sanad.NoeSanad,
                        VaziatSanad = item.Sanad.VaziatSanad,
                        HesabCodeSnapshot = item.HesabCodeSnapshot,
                        HesabTitleSnapshot = item.HesabTitleSnapshot,
                        MablaghBedehkar = item.MablaghBedehkar,
                        MablaghBestankar = item.MablaghBestankar,
                        SharhRadif = item.SharhRadif ?? string.Empty,
                        OppositeHesabCode = oppositeCode,
                        OppositeHesabTitle = oppositeTitle,
                        Tafsil1TitleSnapshot = item.Tafsil1TitleSnapshot ?? string.Empty,
                        Tafsil2TitleSnapshot = item.Tafsil2TitleSnapshot ?? string.Empty,
                        Tafsil3TitleSnapshot = item.Tafsil3TitleSnapshot ?? string.Empty,
                        Balance = displayValue,
                        BalanceType = balanceType
                    });
                    #endregion
                }
                #endregion

                return gardashList;
            }
            catch (Exception ex)
            {
                // The error text shows only ex.Message, and the "E" argument is passed as given to
                // the dialog helper.
                CustomMessageBox.ShowDialog(
                    $"خطایی در دریافت گردش حساب رخ داد:\n{ex.Message}",
                    "خطا در گردش حساب",
                    "E",
                    null);
                // A fresh empty list is returned, not the partly filled gardashList.
                return new List<GardashHasabDisplay>();
            }
        }
    }
}
