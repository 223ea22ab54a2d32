/*
 * Builds summary SanadSummaryDto entries for one company and financial year over a date range. It
 * loads the FinancialYear, checks that the range lies inside it, then loads every postable
 * SanadItem in that range together with its Sanad and two levels of ParentAccount. Opening items
 * and Closing items each collapse into one summary, and all other items form one summary per Sanad
 * Mah. Inside each summary, items are grouped under their Kol-level ancestor Hesab and their
 * MablaghBedehkar and MablaghBestankar amounts are summed.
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
    public class SanadSummaryService : ISanadSummaryService
    {
        private readonly IUnitOfWork _unitOfWork;

        public SanadSummaryService(IUnitOfWork unitOfWork)
        {
            _unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Result order is the opening summary if present, then the closing one, then monthly
        /// summaries in the order GroupBy first meets each Mah in the loaded list; months are not
        /// sorted.
        /// </summary>
        public async Task<List<SanadSummaryDto>> BuildSummarySanadsAsync(
            int companyId,
            int financialYearId,
            long fromDate,
            long toDate)
        {
            FinancialYear financialYear =
                await GetFinancialYearAsync(companyId, financialYearId);

            // Runs before the item query, so a bad range throws without querying SanadItems.
            ValidateDateRange(financialYear, fromDate, toDate);

            List<SanadItem> sanadItems =
                await FetchSanadItemsAsync(companyId, financialYearId, fromDate, toDate);

            List<SanadSummaryDto> result = new List<SanadSummaryDto>();

            // Null when there are no Opening items or every Kol group sums to zero on both sides;
            // nothing is added then.
            SanadSummaryDto? opening =
                BuildOpeningOrClosingSanadDto(
                    sanadItems.Where(x => x.Sanad.NoeSanad == NoeSanadEnum.Opening),
                    NoeSanadEnum.Opening);

            if (opening != null)
                result.Add(opening);

            SanadSummaryDto? closing =
                BuildOpeningOrClosingSanadDto(
                    sanadItems.Where(x => x.Sanad.NoeSanad == NoeSanadEnum.Closing),
                    NoeSanadEnum.Closing);

            if (closing != null)
                result.Add(closing);

            // Items whose Mah is null form their own group, which BuildMonthlySanadDto discards.
            var monthlyGroups =
       sanadItems
           .Where(x =>
               x.Sanad.NoeSanad != NoeSanadEnum.Opening &&
               x.Sanad.NoeSanad != NoeSanadEnum.Closing)
           .GroupBy(x => x.Sanad.Mah);

            foreach (var group in monthlyGroups)
            {
                SanadSummaryDto? monthSummary =
                    BuildMonthlySanadDto(group.Key, group.ToList());

                if (monthSummary != null)
                    result.Add(monthSummary);
            }

            return result;
        }

        private async Task<List<SanadItem>> FetchSanadItemsAsync(
          int companyId,
          int financialYearId,
          long fromDate,
          long toDate)
        {
            // Identity resolution gives items that share a Hesab or ParentAccount the same
            // instance, which matters because later grouping keys on the ancestor Hesab object.
            // Both date bounds are inclusive, and only items whose Hesab has CanPost are kept.
            return await _unitOfWork.SanadItems
                .Query()
                .AsNoTrackingWithIdentityResolution()
                .Include(r => r.Sanad)
                .Include(r => r.Hesab)
                    .ThenInclude(h => h.ParentAccount)          // Level 3 parent → Level 2
                        .ThenInclude(p => p.ParentAccount)     // Level 2 parent → Level 1
                .Where(r =>
                    r.Sanad.CompanyId == companyId &&
                    r.Sanad.FinancialYearId == financialYearId &&
                    r.Sanad.TarikhSanadUnix >= fromDate &&
                    r.Sanad.TarikhSanadUnix <= toDate &&
                    r.Hesab.CanPost
                )
                .ToListAsync();
        }

        private void ValidateDateRange(
            FinancialYear financialYear,
            long fromDate,
            long toDate)
        {
            // The range may touch the year's start or end exactly. This check runs first, so a
            // reversed range that also leaves the year throws the first message.
            if (fromDate < financialYear.StartDateUnix ||
                toDate > financialYear.EndDateUnix)
                throw new InvalidOperationException(
                    "بازه خارج از سال مالی است.");

            if (fromDate > toDate)
                throw new InvalidOperationException(
                    "fromDate > toDate");
        }

        private SanadSummaryDto? BuildMonthlySanadDto(
            int? month,
            List<SanadItem> items)
        {
            if (!month.HasValue || !items.Any())
                return null;

            // The year is taken from the first item's date alone; the other items in the group are
            // not checked against it.
            int year = DateConverter.ConvertUnixToPersianYear(
                items.First().Sanad.TarikhSanadUnix);

            int lastDay = DateConverter.GetLastDayOfMonth(year, month.Value);
            // The summary is dated at 00:00:00 on the month's last day. For example, if
            // GetLastDayOfMonth returns 31 for month 1 of year 1403, TarikhSanadShamsi becomes
            // 1403/01/31.
            long last = DateConverter.ConvertPersianDateToUnixMilliseconds(
                year,
                month.Value,
                lastDay,
                0, 0, 0);

            string sharhSanad = "سند خلاصه ماه " + DateConverter.GetPersianMonthName(month.Value);

            // Each item's Hesab must reach a Kol ancestor within the loaded parent chain, since a
            // null key would fail at g.Key. Debit and credit are summed separately and not netted:
            // under one Kol, items of 500 debit and 200 credit give 500 and 200. A row is dropped
            // only when both sums are 0.
            var itemDtos = items
                .GroupBy(x => FindAncestorByLevel(x.Hesab, HesabLevel.Kol)!)
                .Select(g => new SanadItemSummaryDto
                {
                    KolHesabId = g.Key.Id,
                    KolHesabCode = g.Key.Code,
                    KolHesabTitle = g.Key.Title,
                    JamBedehkar = g.Sum(x => x.MablaghBedehkar),
                    JamBestankar = g.Sum(x => x.MablaghBestankar),
                    SharhRadif = $"بابت ماه {DateConverter.GetPersianMonthName(month.Value)}"
                })
                .Where(x => x.JamBedehkar != 0 || x.JamBestankar != 0)
                .ToList();

            if (!itemDtos.Any())
                return null;

            return new SanadSummaryDto
            {
                Mah = month,
                NoeSanad = NoeSanadEnum.Normal,
                VaziatSanad = VaziatSanadEnum.Nahaee,
                SharhSanad = sharhSanad,
                TarikhSanadUnix = last,
                TarikhSanadShamsi = $"{year}/{month:D2}/{lastDay:D2}",
                SanadItems = itemDtos
            };
        }

        private SanadSummaryDto? BuildOpeningOrClosingSanadDto(
    IEnumerable<SanadItem> items,
    NoeSanadEnum noeSanad)
        {
            if (!items.Any())
                return null;

            string sharhSanad = noeSanad == NoeSanadEnum.Opening
                ? "سند افتتاحیه"
                : "سند اختتامیه";

            // The date comes from the first item in load order, and no ordering is applied, so
            // when items come from several Sanads the chosen date depends on that order.
            long tarikhUnix = items.First().Sanad.TarikhSanadUnix;

            var itemDtos = items
                .GroupBy(x => FindAncestorByLevel(x.Hesab, HesabLevel.Kol)!)
                .Select(g => new SanadItemSummaryDto
                {
                    KolHesabId = g.Key.Id,
                    KolHesabCode = g.Key.Code,
                    KolHesabTitle = g.Key.Title,
                    JamBedehkar = g.Sum(x => x.MablaghBedehkar),
                    JamBestankar = g.Sum(x => x.MablaghBestankar),
                    SharhRadif = sharhSanad
                })
                .Where(x => x.JamBedehkar != 0 || x.JamBestankar != 0)
                .ToList();

            if (!itemDtos.Any())
                return null;

            return new SanadSummaryDto
            {
                NoeSanad = noeSanad,
                VaziatSanad = VaziatSanadEnum.Nahaee,
                SharhSanad = sharhSanad,
                TarikhSanadUnix = tarikhUnix,
                TarikhSanadShamsi = DateConverter.ConvertUnixToPersianDate(tarikhUnix),
                SanadItems = itemDtos
            };
        }

        /// <summary>
        /// Starts at hesab itself and walks up ParentAccount, returning the first node whose Level
        /// matches or null at the chain's end. It sees only the parents loaded by Include.
        /// </summary>
        private static Hesab? FindAncestorByLevel(Hesab? hesab, HesabLevel targetLevel)
        {
            while (hesab != null)
            {
                if (hesab.Level == targetLevel)
                    return hesab;

                hesab = hesab.ParentAccount;
            }

            return null;
        }

        private async Task<FinancialYear> GetFinancialYearAsync(
            int companyId,
            int financialYearId)
        {
            // Matching on both id and CompanyId means an id belonging to another company is
            // treated as not found and throws.
            return await _unitOfWork.FinancialYears
                       .Query()
                       .AsNoTracking()
                       .FirstOrDefaultAsync(x =>
                           x.Id == financialYearId &&
                           x.CompanyId == companyId)
                   ?? throw new InvalidOperationException(
                       "سال مالی یافت نشد.");
        }
    }
   
}
