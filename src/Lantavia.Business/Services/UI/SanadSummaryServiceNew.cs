/*
 * Builds summary Sanad DTOs for a company's financial year over a date range. It loads the
 * financial year, checks that the range lies inside it, then fetches SanadItem rows of postable
 * accounts with their Sanad and account chain. Opening items become one SanadSummaryDto, closing
 * items another, and all other items are grouped by Sanad.Mah into one monthly DTO each. Every DTO
 * totals MablaghBedehkar and MablaghBestankar per Kol-level ancestor account and is left out if no
 * total is non-zero. Results come back as opening, then closing, then months in the order they
 * first appear in the fetched rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;

namespace Lantavia.Business.Services.UI
{
    public class SanadSummaryServiceNew : ISanadSummaryServiceNew
    {
        private readonly IUnitOfWork _unitOfWork;

        public SanadSummaryServiceNew(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// A missing financial year or an invalid date range throws before any items are queried.
        /// Items whose Sanad.Mah is null land in a null-keyed group, which BuildMonthlySanadDto
        /// discards.
        /// </summary>
        public async Task<List<SanadSummaryDto>> BuildSummarySanadsAsync(
            int companyId,
            int financialYearId,
            long fromDate,
            long toDate)
        {
            var financialYear = await GetFinancialYearAsync(companyId, financialYearId);

            ValidateDateRange(financialYear, fromDate, toDate);

            var sanadItems = await FetchSanadItemsAsync(companyId, financialYearId, fromDate, toDate);

            var result = new List<SanadSummaryDto>();

            var opening = BuildOpeningOrClosingSanadDto(
                sanadItems.Where(x => x.Sanad.NoeSanad == NoeSanadEnum.Opening),
                NoeSanadEnum.Opening);

            if (opening != null)
                result.Add(opening);

            var closing = BuildOpeningOrClosingSanadDto(
                sanadItems.Where(x => x.Sanad.NoeSanad == NoeSanadEnum.Closing),
                NoeSanadEnum.Closing);

            if (closing != null)
                result.Add(closing);

            var monthlyGroups = sanadItems
                .Where(x =>
                    x.Sanad.NoeSanad != NoeSanadEnum.Opening &&
                    x.Sanad.NoeSanad != NoeSanadEnum.Closing)
                .GroupBy(x => x.Sanad.Mah);

            foreach (var group in monthlyGroups)
            {
                var monthSummary = BuildMonthlySanadDto(
                    group.Key,
                    group.ToList());

                if (monthSummary != null)
                    result.Add(monthSummary);
            }

            return result;
        }
        /// <summary>
        /// Both date bounds are inclusive and are compared with the Unix values stored on Sanad,
        /// and only accounts with CanPost set are read. Identity resolution gives each account a
        /// single instance across rows, so grouping by the ancestor Hesab object later gathers
        /// every item of the same account. The includes load the account and two ParentAccount
        /// levels for that ancestor search.
        /// </summary>
        private async Task<List<SanadItem>> FetchSanadItemsAsync(
     int companyId,
     int financialYearId,
     long fromDate,
     long toDate)
        {
            return await _unitOfWork.SanadItems
                .Query(asNoTracking: true)
                .AsNoTrackingWithIdentityResolution()
                .Include(r => r.Sanad)
                .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)
                        .ThenInclude(p => p.ParentAccount)
                .Where(r =>
                    r.Sanad.CompanyId == companyId &&
                    r.Sanad.FinancialYearId == financialYearId &&
                    r.Sanad.TarikhSanadUnix >= fromDate &&
                    r.Sanad.TarikhSanadUnix <= toDate &&
                    r.Hesab.CanPost)
                .ToListAsync();
        }
        /// <summary>
        /// Throws if the range starts before or ends after the financial year, or if fromDate
        /// exceeds toDate. A range equal to the whole year passes.
        /// </summary>
        private void ValidateDateRange(
            FinancialYear financialYear,
            long fromDate,
            long toDate)
        {
            if (fromDate < financialYear.StartDateUnix ||
                toDate > financialYear.EndDateUnix)
            {
                throw new InvalidOperationException(
                    "بازه خارج از سال مالی است.");
            }

            if (fromDate > toDate)
                throw new InvalidOperationException(
                    "fromDate > toDate");
        }
        /// <summary>
        /// The Persian year is taken from the first item's date and combined with the month to date
        /// the summary at midnight on the month's last day. The Shamsi string is zero-padded, so
        /// month 7 is written as 07. Each Kol account gives up to two rows and skips zero sums. For
        /// example, MablaghBedehkar of 500 and 200 with MablaghBestankar of 300 give one row with
        /// JamBedehkar 700 and another with JamBestankar 300, not a single netted row.
        /// </summary>
        private SanadSummaryDto? BuildMonthlySanadDto(
   int? month,
   List<SanadItem> items)
        {
            if (!month.HasValue || !items.Any())
                return null;

            long sampleUnix = items.First().Sanad.TarikhSanadUnix;

            int persianYear =
                DateConverter.ConvertUnixToPersianYear(sampleUnix);

            int lastDay =
                DateConverter.GetLastDayOfMonth(
                    persianYear,
                    month.Value);

            long endOfMonthUnix =
                DateConverter.ConvertPersianDateToUnixMilliseconds(
                    persianYear,
                    month.Value,
                    lastDay,
                    0,
                    0,
                    0);

            string sharhSanad =
                "سند خلاصه ماه " +
                DateConverter.GetPersianMonthName(month.Value);

            // Items whose account has no Kol-level ancestor among the loaded parents are dropped
            // from the totals.
            var kolGroups = items
                .Select(x => new
                {
                    Item = x,
                    KolAccount = FindAncestorByLevel(x.Hesab, HesabLevel.Kol)
                })
                .Where(x => x.KolAccount != null)
                .GroupBy(x => x.KolAccount!);

            var sanadItems = new List<SanadItemSummaryDto>();

            foreach (var kolGroup in kolGroups)
            {
                decimal totalBedehkar =
                    kolGroup.Sum(x => x.Item.MablaghBedehkar);

                decimal totalBestankar =
                    kolGroup.Sum(x => x.Item.MablaghBestankar);

                if (totalBedehkar != 0)
                {
                    sanadItems.Add(new SanadItemSummaryDto
                    {
                        KolHesabId = kolGroup.Key.Id,
                        KolHesabCode = kolGroup.Key.Code,
                        KolHesabTitle = kolGroup.Key.Title,
                        JamBedehkar = totalBedehkar,
                        JamBestankar = 0,
                        SharhRadif =
                            "جمع بدهکار ماه " +
                            DateConverter
                                .GetPersianMonthName(month.Value)
                    });
                }

                if (totalBestankar != 0)
                {
                    sanadItems.Add(new SanadItemSummaryDto
                    {
                        KolHesabId = kolGroup.Key.Id,
                        KolHesabCode = kolGroup.Key.Code,
                        KolHesabTitle = kolGroup.Key.Title,
                        JamBedehkar = 0,
                        JamBestankar = totalBestankar,
                        SharhRadif =
                            "جمع بستانکار ماه " +
                            DateConverter
                                .GetPersianMonthName(month.Value)
                    });
                }
            }

            // A month whose Kol totals are all zero, or whose items have no Kol ancestor, produces
            // no summary.
            if (!sanadItems.Any())
                return null;

            return new SanadSummaryDto
            {
                Mah = month,
                NoeSanad = NoeSanadEnum.Normal,
                VaziatSanad = VaziatSanadEnum.Nahaee,
                SharhSanad = sharhSanad,
                TarikhSanadUnix = endOfMonthUnix,
                TarikhSanadShamsi =
                    $"{persianYear}/{month.Value:D2}/{lastDay:D2}",
                SanadItems = sanadItems
            };
        }
        /// <summary>
        /// Unlike the monthly case, each Kol account gives a single row carrying both sums, which
        /// is dropped only when both are zero. The summary takes its date from the first item's
        /// Sanad. Returns null when there are no items or every total is zero.
        /// </summary>
        private SanadSummaryDto? BuildOpeningOrClosingSanadDto(
            IEnumerable<SanadItem> items,
            NoeSanadEnum noeSanad)
        {
            if (!items.Any())
                return null;

            string sharhSanad =
                noeSanad == NoeSanadEnum.Opening
                ? "سند افتتاحیه"
                : "سند اختتامیه";

            long tarikhSanadUnix =
                items.First().Sanad.TarikhSanadUnix;

            var kolGroups = items
                .Select(x => new
                {
                    Item = x,
                    KolAccount = FindAncestorByLevel(x.Hesab, HesabLevel.Kol)
                })
                .Where(x => x.KolAccount != null)
                .GroupBy(x => x.KolAccount!);

            var sanadItems = kolGroups
                .Select(g => new SanadItemSummaryDto
                {
                    KolHesabId = g.Key.Id,
                    KolHesabCode = g.Key.Code,
                    KolHesabTitle = g.Key.Title,
                    JamBedehkar = g.Sum(x => x.Item.MablaghBedehkar),
                    JamBestankar = g.Sum(x => x.Item.MablaghBestankar),
                    SharhRadif = sharhSanad
                })
                .Where(x => x.JamBedehkar != 0 || x.JamBestankar != 0)
                .ToList();

            if (!sanadItems.Any())
                return null;

            return new SanadSummaryDto
            {
                NoeSanad = noeSanad,
                VaziatSanad = VaziatSanadEnum.Nahaee,
                SharhSanad = sharhSanad,
                TarikhSanadUnix = tarikhSanadUnix,
                TarikhSanadShamsi =
                    DateConverter.ConvertUnixToPersianDate(
                        tarikhSanadUnix),
                SanadItems = sanadItems
            };
        }

        /// <summary>
        /// Walks up ParentAccount starting from the account itself and returns the first account at
        /// the target level. Returns null if the chain ends first, including when the account
        /// passed in is null.
        /// </summary>
        private static Hesab? FindAncestorByLevel(
            Hesab? hesab,
            HesabLevel targetLevel)
        {
            var current = hesab;

            while (current != null)
            {
                if (current.Level == targetLevel)
                    return current;

                current = current.ParentAccount;
            }

            return null;
        }

        /// <summary>
        /// Matches on both id and company, so a year that belongs to another company is reported as
        /// not found.
        /// </summary>
        private async Task<FinancialYear> GetFinancialYearAsync(
            int companyId,
            int financialYearId)
        {
            return await _unitOfWork.FinancialYears
                .Query(asNoTracking: true)
                .AsNoTracking()
                .FirstOrDefaultAsync(x =>
                    x.Id == financialYearId &&
                    x.CompanyId == companyId)
                ?? throw new InvalidOperationException(
                    "سال مالی یافت نشد.");
        }
    }
}
