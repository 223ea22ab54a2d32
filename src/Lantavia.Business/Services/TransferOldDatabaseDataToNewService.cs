/*
 * Copies a chart of accounts and its accounting documents from an older SQLite database into the
 * new store behind the unit of work, reporting progress through an optional IProgress callback.
 * The migration runs as one long method in a fixed order. It wipes existing documents, items,
 * accounts and groups, then seeds five system account groups. It then inserts accounts level by
 * level (kol, moein, tafsili), saving after each level so the next level can use the parents' Ids.
 * Finally it copies documents and their rows, looking up the new account for each row through the
 * id maps built during the account pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.OldModel;
using Lantavia.UI.Helper;
using System.Threading.Tasks;

namespace Lantavia.Business.Services
{
    /// <summary>
    /// Holds only the new-database unit of work; the old database context is created and disposed
    /// inside the migration call itself.
    /// </summary>
    public class TransferOldDatabaseDataToNewService : ITransferOldDatabaseDataToNewService
    {
        private readonly IUnitOfWork _newUow;

        public TransferOldDatabaseDataToNewService(IUnitOfWork newUow)
        {
            _newUow = newUow;

        }

        /// <summary>
        /// مهاجرت کامل از دیتابیس قدیمی (Lantavia.sqlite) به دیتابیس جدید با گزارش پیشرفت
        /// </summary>
        public async Task MigrateFromOldDatabaseWithProgressBarAsync(
            string oldDbPath,
            int companyId,
            int financialYearId,
            IProgress<(int Percent, string MainStatus, string WarningMessage, string ErrorMessage)>? progress = null)
        {
            // Rejects a null, empty or whitespace path before any database is touched, so nothing
            // has been deleted yet when this throws.
            if (string.IsNullOrWhiteSpace(oldDbPath))
                throw new ArgumentException("مسیر دیتابیس قدیمی معتبر نیست.", nameof(oldDbPath));

            // The old context is built on the fly from the given file path, so no registered
            // configuration is needed for the legacy database.
            var optionsBuilderOld = new DbContextOptionsBuilder<OldAppDbContext>();
            optionsBuilderOld.UseSqlite($"Data Source={oldDbPath}");

            using var oldDb = new OldAppDbContext(optionsBuilderOld.Options);

            // 1. بارگذاری حساب‌های قدیمی
            progress?.Report((0, "در حال بارگذاری حساب‌ها از دیتابیس قدیمی...", null, null));
            // Task.Yield returns control to the caller once, so the report just issued can be
            // handled before the eager load below starts.
            await Task.Yield(); // تضمین فرصت بازطراحی

            // Loads the whole three-level tree in one query with no tracking. Every later pass
            // reads from this in-memory list, so the old database is queried again only for the
            // documents.
            var oldKolList = await oldDb.HesabHayeKol
                .AsNoTracking()
                .Include(k => k.OldMoeinList)
                    .ThenInclude(m => m.OldTafsiliList)
                .ToListAsync();

            // With no kol accounts the method reports an error and returns before the delete step,
            // so the new database is left untouched.
            if (oldKolList == null || oldKolList.Count == 0)
            {
                progress?.Report((0, null, null, "هیچ حساب کلی در دیتابیس قدیمی پیدا نشد."));
                return;
            }

            progress?.Report((5, $"{oldKolList.Count} حساب کل یافت شد.", null, null));
            await Task.Yield();

            var hesabRepo = _newUow.Hesabs;
            var accountGroupRepo = _newUow.AccountGroups;
            var sanadRepo = _newUow.Sanads;
            var sanadItemRepo = _newUow.SanadItems;

            // 2. حذف داده‌های قبلی
            progress?.Report((10, "حذف داده‌های قبلی...", null, null));
            // Deletion runs in its own transaction that is committed before seeding begins. A
            // failure here rolls back and rethrows, leaving the previous data in place.
            _newUow.BeginTransaction();
            try
            {
                // Removal goes from the most dependent rows to the least: items reference
                // documents and accounts, and accounts reference groups. Every row the
                // repositories return is removed, with no filter by company or year here.
                sanadItemRepo.RemoveRange(_newUow.SanadItems.Query(false).ToList());
                sanadRepo.RemoveRange(_newUow.Sanads.Query(false).ToList());
                var allHesabs = await hesabRepo.GetAllAsync(false);
                hesabRepo.RemoveRange(allHesabs);
                var allGroups = await accountGroupRepo.GetAllAsync(false);
                accountGroupRepo.RemoveRange(allGroups);
                await _newUow.CompleteAsync();
                _newUow.CommitTransaction();
            }
            catch
            {
                _newUow.RollbackTransaction();
                throw;
            }
            progress?.Report((15, "داده‌های قبلی حذف شدند.", null, null));

            // 3. ایجاد گروه‌های سیستم (همیشه جدید، بدون نگاشت قدیمی)
            progress?.Report((20, "ایجاد گروه‌های سیستم...", null, null));
            await Task.Yield();

            // Five fixed groups are created for every migration. Their SystemType values are the
            // keys that old kol group numbers are mapped onto below.
            var systemGroups = new List<AccountGroup>
    {
        new() { Name = "دارایی‌ها", SystemType = AccountGroupType.Daraeeha, Order = 1, DefaultMahiyat = MahiyatHesab.Bedehkar },
        new() { Name = "بدهی‌ها", SystemType = AccountGroupType.Bedehi, Order = 2, DefaultMahiyat = MahiyatHesab.Bestankar },
        new() { Name = "حقوق صاحبان سهام", SystemType = AccountGroupType.HoghooghSahebanSaham, Order = 3, DefaultMahiyat = MahiyatHesab.Bestankar },
        new() { Name = "درآمد", SystemType = AccountGroupType.Daramad, Order = 4, DefaultMahiyat = MahiyatHesab.Bestankar },
        new() { Name = "هزینه", SystemType = AccountGroupType.Hazineh, Order = 5, DefaultMahiyat = MahiyatHesab.Bedehkar },
    };

            await accountGroupRepo.AddRangeAsync(systemGroups);
            await _newUow.CompleteAsync();

            // Reloads the groups after saving so their generated Ids are available, keyed by
            // SystemType. ToDictionary would throw if two loaded groups shared a SystemType.
            var groupMap = (await accountGroupRepo.GetAllAsync(false))
                .Where(g => g.SystemType.HasValue)
                .ToDictionary(g => g.SystemType!.Value, g => g.Id);

            // 4. انتقال حساب‌ها
            int totalSteps = oldKolList.Count + oldKolList.Sum(k => k.OldMoeinList?.Count ?? 0) + oldKolList.Sum(k => k.OldMoeinList?.Sum(m => m.OldTafsiliList?.Count ?? 0) ?? 0);
            // currentStep counts accounts of all three levels against totalSteps. totalSteps is at
            // least 1 here because the empty case has already returned, so the percent division
            // cannot divide by zero.
            int currentStep = 0;

            _newUow.BeginTransaction();
            // These maps go from old account Id to the new Hesab entity. Later passes read the
            // entity's Id from them after it has been saved.
            var kolMap = new Dictionary<int, Hesab>();
            var moeinMap = new Dictionary<int, Hesab>();
            var tafsiliMap = new Dictionary<int, Hesab>();

            try
            {
                progress?.Report((30, "در حال درج حساب‌های کل...", null, null));
                foreach (var oldKol in oldKolList)
                {
                    // The old group number is shifted by one to reach the new enum: an old value
                    // of 0 is looked up as the AccountGroupType whose numeric value is 1. An
                    // unmapped group reports an error and throws, which lands in the outer catch.
                    if (!groupMap.TryGetValue((AccountGroupType)((int)oldKol.Group + 1), out int accountGroupId))
                    {
                        progress?.Report((0, null, null, $"گروه حساب '{oldKol.Group}' برای حساب کل '{oldKol.Title}' یافت نشد."));
                        throw new ArgumentException($"گروه حساب '{oldKol.Group}' برای حساب کل '{oldKol.Title}' یافت نشد.");
                    }

                    // When the old record has no Mahiyat, the kol account takes its nature from
                    // the group's DefaultMahiyat. Kol accounts are never postable, and FullPath
                    // starts with just the trimmed title.
                    var kol = new Hesab
                    {
                        Code = oldKol.Code?.Trim(),
                        Title = oldKol.Title?.Trim(),
                        Level = HesabLevel.Kol,
                        AccountGroupId = accountGroupId,
                        Mahiyat = oldKol.Mahiyat ?? systemGroups.First(g => g.Id == accountGroupId).DefaultMahiyat,
                        CanPost = false,
                        IsActive = oldKol.IsActive,
                        CompanyId = companyId,
                        FinancialYearId = financialYearId,
                        CreatedBy = "MigrationService",
                        CreatedDate = DateTime.Now,
                        FullPath = oldKol.Title?.Trim(),
                        LevelDepth = (int)HesabLevel.Kol
                    };
                    await hesabRepo.AddAsync(kol);
                    kolMap[oldKol.Id] = kol;
                    currentStep++;
                    // The percent uses integer division, so with 8 total steps the third step
                    // reports 3*100/8 = 37.
                    progress?.Report((currentStep * 100 / totalSteps, $"انتقال حساب کل: {oldKol.Title}", null, null));
                }
                // Saving here gives every kol entity its Id before the moein pass reads
                // parentKol.Id. Merging the passes would put unsaved parent Ids into ParentId.
                await _newUow.CompleteAsync();

                progress?.Report((45, "در حال درج حساب‌های معین...", null, null));
                foreach (var oldKol in oldKolList)
                {
                    if (oldKol.OldMoeinList == null) continue;
                    foreach (var oldMoein in oldKol.OldMoeinList)
                    {
                        // The kol was added to kolMap for every entry in oldKolList in the first
                        // pass, so this indexer lookup finds it.
                        var parentKol = kolMap[oldKol.Id];
                        bool hasTafsili = oldMoein.OldTafsiliList != null && oldMoein.OldTafsiliList.Any();
                        // A moein ignores any nature of its own and inherits the kol's Mahiyat. It
                        // is postable only when it has no tafsili children, because postings then
                        // go to the tafsili level. FullPath appends the title, for example "A"
                        // becomes "A/B".
                        var moein = new Hesab
                        {
                            Code = oldMoein.Code?.Trim(),
                            Title = oldMoein.Title?.Trim(),
                            Level = HesabLevel.Moein,
                            ParentId = parentKol.Id,
                            Mahiyat = parentKol.Mahiyat,
                            CanPost = !hasTafsili,
                            IsActive = oldMoein.IsActive,
                            CompanyId = companyId,
                            FinancialYearId = financialYearId,
                            CreatedBy = "MigrationService",
                            CreatedDate = DateTime.Now,
                            FullPath = parentKol.FullPath + "/" + oldMoein.Title?.Trim(),
                            LevelDepth = (int)HesabLevel.Moein
                        };
                        await hesabRepo.AddAsync(moein);
                        moeinMap[oldMoein.Id] = moein;
                        currentStep++;
                        progress?.Report((currentStep * 100 / totalSteps, $"انتقال حساب معین: {oldMoein.Title}", null, null));
                    }
                }
                // This save assigns moein Ids, which the tafsili pass needs for ParentId.
                await _newUow.CompleteAsync();

                progress?.Report((60, "در حال درج حساب‌های تفصیلی...", null, null));
                foreach (var oldKol in oldKolList)
                {
                    if (oldKol.OldMoeinList == null) continue;
                    foreach (var oldMoein in oldKol.OldMoeinList)
                    {
                        if (oldMoein.OldTafsiliList == null) continue;
                        // A moein with no entry in moeinMap has its tafsilis skipped with a
                        // warning instead of failing the migration.
                        if (!moeinMap.TryGetValue(oldMoein.Id, out var parentMoein))
                        {
                            progress?.Report((0, null, $"حساب معین {oldMoein.Id} والد ندارد، تفصیلی‌های آن نادیده گرفته شد.", null));
                            continue;
                        }
                        foreach (var oldTafsili in oldMoein.OldTafsiliList)
                        {
                            // Tafsili accounts are always postable and inherit the moein's
                            // Mahiyat. Their FullPath extends the parent path again, for example
                            // "A/B" becomes "A/B/C".
                            var tafsili = new Hesab
                            {
                                Code = oldTafsili.Code?.Trim(),
                                Title = oldTafsili.Title?.Trim(),
                                Level = HesabLevel.Tafsili,
                                ParentId = parentMoein.Id,
                                Mahiyat = parentMoein.Mahiyat,
                                CanPost = true,
                                IsActive = oldTafsili.IsActive,
                                CompanyId = companyId,
                                FinancialYearId = financialYearId,
                                CreatedBy = "MigrationService",
                                CreatedDate = DateTime.Now,
                                FullPath = parentMoein.FullPath + "/" + oldTafsili.Title?.Trim(),
                                LevelDepth = (int)HesabLevel.Tafsili
                            };
                            await hesabRepo.AddAsync(tafsili);
                            tafsiliMap[oldTafsili.Id] = tafsili;
                            currentStep++;
                            progress?.Report((currentStep * 100 / totalSteps, $"انتقال حساب تفصیلی: {oldTafsili.Title}", null, null));
                        }
                    }
                }
                await _newUow.CompleteAsync();
                // The account transaction commits here, so the documents below are saved one at a
                // time after all accounts are already stored.
                _newUow.CommitTransaction();

                // 5. انتقال اسناد
                progress?.Report((75, "در حال انتقال اسناد...", null, null));
                var oldSanads = await oldDb.SanadHaye.AsNoTracking()
                    .Include(s => s.RadifHa)
                    .ToListAsync();

                // This total counts all rows, including any skipped later. If it is zero, the row
                // loop never runs and the percent division below is never reached.
                int totalSanadRadif = oldSanads.Sum(s => s.RadifHa.Count);
                int currentSanadStep = 0;
                foreach (var oldSanad in oldSanads)
                {
                    // The Shamsi date text and the month are both derived from the same stored
                    // timestamp field, which is also copied unchanged.
                    var persianDate = DateConverter.ConvertUnixToPersianDate(oldSanad.TarikhSanadUnix);
                    var mah = DateConverter.ConvertUnixMsToPersianMah(oldSanad.TarikhSanadUnix);
                    var newSanad = new Sanad
                    {
                        ShomareSanad = NormalizeOldSanadNumber(oldSanad.ShomareSanad),
                        TarikhSanadUnix = oldSanad.TarikhSanadUnix,
                        TarikhSanadShamsi = persianDate,
                        Mah = mah,
                        SharhSanad = oldSanad.SharhSanad,
                        VaziatSanad = oldSanad.VaziatSanad,
                        NoeSanad = oldSanad.NoeSanad,
                        CompanyId = companyId,
                        FinancialYearId = financialYearId,
                        CreatedBy = "MigrationService",
                        CreatedDate = DateTime.Now,
                        SourceSystem = SanadSourceSystemEnum.Excel
                    };

                    // Each document is saved on its own so a unique-constraint failure can be
                    // traced to that one document and handled without losing earlier ones.
                    try
                    {
                        await sanadRepo.AddAsync(newSanad);
                        await _newUow.CompleteAsync();
                    }
                    catch (DbUpdateException ex) when (ex.InnerException?.Message.Contains("UNIQUE constraint failed") == true)
                    {
                        sanadRepo.Remove(newSanad); // سند ناموفق از ردیابی خارج شود تا در ذخیره‌های بعدی دوباره درج نشود
                        bool continueMigration = false;
                        // The prompt must run on the WPF UI thread. Dispatcher.Invoke blocks until
                        // the user answers, so continueMigration is set before it is read below.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            var result = Lantavia.UI.Helper.CustomerMessageBox.CMessageBox.Show(
                                $"⚠️ شماره سند {newSanad.ShomareSanad} در سال مالی جاری تکراری است.\nشرح سند: {oldSanad.SharhSanad ?? "بدون شرح"}\n\nآیا مایل هستید فرآیند انتقال سایر اسناد ادامه یابد؟",
                                "شماره سند تکراری",
                                CMessageBoxButton.YesNo,
                                "warning",
                                System.Windows.Application.Current.MainWindow);

                            continueMigration = (result == CMessageBoxResult.Yes);
                        });

                        // Answering No ends the document loop, while Yes skips this document along
                        // with all its rows and moves on without advancing the row progress.
                        if (!continueMigration)
                        {
                            progress?.Report((0, null, null, $"❌ عملیات مهاجرت توسط کاربر متوقف شد (شماره سند تکراری: {newSanad.ShomareSanad})"));
                            break;
                        }
                        else
                        {
                            progress?.Report((0, null, $"شماره سند {newSanad.ShomareSanad} تکراری بود و از فرآیند مهاجرت رد شد.", null));
                            continue; // به سند بعدی بدون آپدیت پیشرفت
                        }
                    }

                    foreach (var oldRadif in oldSanad.RadifHa)
                    {
                        // Resolution prefers the tafsili account, falls back to the row's moein
                        // account, and skips the row with a warning when neither maps.
                        int? newHesabId = null;
                        if (oldRadif.HesabTafsiliID.HasValue)
                        {
                            if (tafsiliMap.TryGetValue(oldRadif.HesabTafsiliID.Value, out var tafsili))
                            {
                                newHesabId = tafsili.Id;
                            }
                            else
                            {
                                progress?.Report((0, null, $"⚠️ حساب تفصیلی با ID={oldRadif.HesabTafsiliID} در مهاجرت یافت نشد؛ از حساب معین استفاده می‌شود.", null));
                            }
                        }
                        if (!newHesabId.HasValue && moeinMap.TryGetValue(oldRadif.HesabMoeinID, out var moein))
                        {
                            newHesabId = moein.Id;
                        }

                        if (!newHesabId.HasValue)
                        {
                            progress?.Report((0, null, $"⚠️ هیچ حسابی برای ردیف '{oldRadif.SharhRadif}' یافت نشد. ردیف نادیده گرفته شد.", null));
                            continue;
                        }

                        // SanadId is read after the document's save above. The snapshot takes
                        // moein or tafsili code and title based only on whether the old row
                        // carried a tafsili ID, not on which new account was resolved, and it uses
                        // "نامشخص" when the text is null.
                        var newRadif = new SanadItem
                        {
                            SanadId = newSanad.Id,
                            HesabId = newHesabId.Value,
                            HesabCodeSnapshot = oldRadif.HesabTafsiliID == null
                                ? oldRadif.CodeMoein?.Trim() ?? "نامشخص"
                                : oldRadif.CodeTafsili?.Trim() ?? "نامشخص",
                            HesabTitleSnapshot = oldRadif.HesabTafsiliID == null
                                ? oldRadif.TitleMoein?.Trim() ?? "نامشخص"
                                : oldRadif.TitleTafsili?.Trim() ?? "نامشخص",
                            SharhRadif = oldRadif.SharhRadif,
                            MablaghBedehkar = oldRadif.MablaghBedehkar,
                            MablaghBestankar = oldRadif.MablaghBestankar,
                            CreatedBy = "MigrationService",
                            CreatedDate = DateTime.Now
                        };
                        await sanadItemRepo.AddAsync(newRadif);

                        currentSanadStep++;
                        progress?.Report((currentSanadStep * 100 / totalSanadRadif, $"انتقال ردیف سند: {oldRadif.SharhRadif}", null, null));
                    }
                    // One save per document commits all of its rows together after the loop over
                    // them.
                    await _newUow.CompleteAsync();
                }

                progress?.Report((100, $"🎉 انتقال {oldSanads.Count} سند با موفقیت انجام شد.", null, null));
            }
            catch (Exception ex)
            {
                // Any failure in the account or document stages reports the message and inner
                // message through progress, then rethrows to the caller.
                _newUow.RollbackTransaction();
                string fullMsg = $"❌ خطا در فرآیند انتقال:\n{ex.Message}\n{ex.InnerException?.Message}";
                progress?.Report((0, null, null, fullMsg));
                throw;
            }
        }

        /// <summary>
        /// Keeps only the text after the last hyphen and pads it to six digits, so "1403-12"
        /// becomes "000012". Blank input, text that is not a number, or a number too large for int
        /// all give "000001".
        /// </summary>
        public static string NormalizeOldSanadNumber1(string oldNumber)
        {
            if (string.IsNullOrWhiteSpace(oldNumber))
                return "000001";

            try
            {
                // حذف پیشوند (مثلاً "1403-" یا "1402-")
                var parts = oldNumber.Split('-');
                string numberPart = parts.Length > 1 ? parts.Last() : parts.First();

                if (int.TryParse(numberPart, out int num))
                {
                    return num.ToString("D6"); // 6 رقم با صفر پر می‌شود
                }
                else
                {
                    // اگر عدد نبود، یک عدد پیش‌فرض برمی‌گردانیم
                    return "000001";
                }
            }
            catch
            {
                return "000001";
            }
        }

        /// <summary>
        /// Prepends a single zero, so "123" becomes "0123". A null input gives "0", since C#
        /// concatenation treats null as an empty string.
        /// </summary>
        public static string NormalizeOldSanadNumber(string oldNumber)
        {
            return "0" + oldNumber;
        }
    }
}
