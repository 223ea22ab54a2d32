/*
 * Copies one company's data (the MyCompany row with its FinancialYears, AccountGroups, Hesabs,
 * FloatingTafsils, HesabFloatingTafsils, Sanads and SanadItems) to an indented JSON file and loads
 * such a file back into the database. Export reads the tables without tracking, narrows child
 * tables by the ids collected from their parents, maps entities to DTOs that keep their database
 * ids, and writes the result as UTF-8. Restore checks the file's Tins against the caller's value.
 * Then, inside one transaction, it clears the matching company's dependent rows, reinserts the
 * tables parent-first and rewrites each foreign key through old-to-new id dictionaries filled
 * after each save. Both directions share the context given to the constructor and the static JSON
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using System.IO;
using System.Text;

namespace Lantavia.Business.Services
{
    public class BackupService
    {
        /// <summary>
        /// The one context used by export, restore and the delete helper; restore's transaction and
        /// its generated ids rely on all writes going through this instance.
        /// </summary>
        private readonly AppDbContext _context;

        public BackupService(AppDbContext context)
        {
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Reads the rows that belong to companyId, maps them to DTOs and overwrites fileName with
        /// the JSON. The old database ids stay in the DTOs because RestoreAsync uses them as keys
        /// of its id maps. A blank fileName or an unknown company throws before anything touches
        /// the file system.
        /// </summary>
        public async Task ExportAsync(int companyId, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("مسیر فایل خروجی مشخص نشده است.", nameof(fileName));

            // Rows here are only read and mapped, so AsNoTracking keeps them out of the change
            // tracker.
            var company = await _context.MyCompanies
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == companyId);

            if (company == null)
                throw new InvalidOperationException($"شرکتی با شناسه {companyId} یافت نشد.");

            var financialYears = await _context.FinancialYears
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .ToListAsync();

            var hesabs = await _context.Hesabs
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .ToListAsync();

            // HesabFloatingTafsils carry no CompanyId filter here, so these ids are what ties them
            // to the company.
            var hesabIds = hesabs.Select(h => h.Id).ToList();

            // شناسه گروه\u200Cهای درگیر در حساب\u200Cهای این شرکت را جمع‌آوری می‌کنیم
            // تا گروه\u200Cهای سیستمی که به\u200Cصورت Global (بدون CompanyId) ایجاد شده‌اند
            // اما حساب\u200Cها به آن\u200Cها ارجاع دارند نیز در پشتیبان قرار بگیرند.
            var referencedGroupIds = hesabs
                .Where(h => h.AccountGroupId.HasValue)
                .Select(h => h.AccountGroupId.Value)
                .Distinct()
                .ToList();

            // A group is exported if the company owns it, or if it has a SystemType and one of the
            // company's Hesabs points to it. Example: the company's Hesabs reference groups 3 and
            // 9; group 3 has a SystemType and another or no CompanyId, so it enters through the
            // second condition; group 9 has this CompanyId, so it enters through the first. A
            // group with a SystemType that no Hesab references is left out.
            var accountGroups = await _context.AccountGroups
                .AsNoTracking()
                .Where(g => g.CompanyId == companyId
                  || (g.SystemType.HasValue && referencedGroupIds.Contains(g.Id)))
                .ToListAsync();

            var floatingTafsils = await _context.FloatingTafsils
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .ToListAsync();

            // With no Hesabs there is nothing to match, so the query is skipped and an empty list
            // is used.
            var hesabFloatingTafsils = hesabIds.Count == 0
                ? new List<HesabFloatingTafsil>()
                : await _context.HesabFloatingTafsils
                    .AsNoTracking()
                    .Where(x => hesabIds.Contains(x.HesabId))
                    .ToListAsync();

            var sanads = await _context.Sanads
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .ToListAsync();

            var sanadIds = sanads.Select(s => s.Id).ToList();

            // Same shortcut as above: no Sanads means no SanadItems query.
            var sanadItems = sanadIds.Count == 0
                ? new List<SanadItem>()
                : await _context.SanadItems
                    .AsNoTracking()
                    .Where(x => sanadIds.Contains(x.SanadId))
                    .ToListAsync();

            // Each list keeps its source order, and every DTO carries its original Id. Restore
            // needs those ids to link children to parents.
            var backup = new BackupFileDto
            {
                ExportedAtUtc = DateTime.UtcNow,
                Company = MapCompanyToDto(company),
                FinancialYears = financialYears.Select(MapFinancialYearToDto).ToList(),
                AccountGroups = accountGroups.Select(MapAccountGroupToDto).ToList(),
                Hesabs = hesabs.Select(MapHesabToDto).ToList(),
                FloatingTafsils = floatingTafsils.Select(MapFloatingTafsilToDto).ToList(),
                HesabFloatingTafsils = hesabFloatingTafsils.Select(MapHesabFloatingTafsilToDto).ToList(),
                Sanads = sanads.Select(MapSanadToDto).ToList(),
                SanadItems = sanadItems.Select(MapSanadItemToDto).ToList()
            };

            // JsonSettings is the same object RestoreAsync deserializes with, so both directions
            // use identical formatting and culture options.
            var json = JsonConvert.SerializeObject(backup, JsonSettings);

            // A bare file name gives an empty directory; the file is then written relative to the
            // current directory and no folder is created.
            var directory = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // Passing append = false truncates any existing file, so a repeated export replaces
            // the earlier backup instead of extending it.
            using (var writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                await writer.WriteAsync(json);
            }
        }

        /// <summary>
        /// Rebuilds a company from a backup file. The file's Tins must match currentCompanyTins
        /// after both are trimmed, compared ordinally. For example, "123 " matches "123", but
        /// "0123" does not, and letters must match in case. All database work happens in one
        /// transaction, so a failure at any later step leaves the database as it was.
        /// </summary>
        public async Task RestoreAsync(string fileName, string currentCompanyTins)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("فایل پشتیبان یافت نشد.", fileName);

            string json;
            using (var reader = new StreamReader(fileName, Encoding.UTF8))
            {
                json = await reader.ReadToEndAsync();
            }

            // DeserializeObject can return null, for example for a file holding only the JSON
            // literal null; the next check turns that into the invalid-file error.
            var backup = JsonConvert.DeserializeObject<BackupFileDto>(json, JsonSettings);

            if (backup == null || backup.Company == null)
                throw new InvalidOperationException("فایل پشتیبان معتبر نیست.");

            if (string.IsNullOrWhiteSpace(backup.Company.Tins))
                throw new InvalidOperationException("فایل پشتیبان فاقد شماره اقتصادی  معتبر برای شرکت است.");

            if (!string.Equals(backup.Company.Tins.Trim(), currentCompanyTins.Trim(), StringComparison.Ordinal))
            {
                throw new InvalidOperationException(
                    $"این فایل مربوط به شرکت دیگری است.\n\n" +
                    $"شماره اقتصادی فایل پشتیبان: {backup.Company.Tins}\n" +
                    $"شماره اقتصادی شرکت جاری: {currentCompanyTins}");
            }

            // Each SaveChangesAsync inside this block writes rows and obtains new ids, but nothing
            // becomes permanent until Commit. Every throw below, including missing-id checks
            // midway, reaches the catch and rolls back.
            using (var transaction = await _context.Database.BeginTransactionAsync())
            {
                try
                {
                    // The lookup uses the file's Tins exactly as stored, not the trimmed form
                    // compared above.
                    var existingCompany = await _context.MyCompanies
                        .FirstOrDefaultAsync(c => c.Tins == backup.Company.Tins);

                    MyCompany company;

                    // An existing company keeps its row, Id, Tins and IsDefault. Only its
                    // dependent data is wiped and its descriptive fields are overwritten from the
                    // file.
                    if (existingCompany != null)
                    {
                        await DeleteCompanyDependentDataAsync(existingCompany.Id);

                        existingCompany.Name = backup.Company.Name;
                        existingCompany.Description = backup.Company.Description;
                        existingCompany.Address = backup.Company.Address;
                        existingCompany.IsActive = backup.Company.IsActive;

                        company = existingCompany;
                    }
                    else
                    {
                        // A newly created company is never marked IsDefault, whatever the source
                        // company was.
                        company = new MyCompany
                        {
                            Tins = backup.Company.Tins,
                            Name = backup.Company.Name,
                            Description = backup.Company.Description,
                            Address = backup.Company.Address,
                            IsActive = backup.Company.IsActive,
                            IsDefault = false
                        };

                        _context.MyCompanies.Add(company);
                    }

                    // This save assigns company.Id when the company is new; every row inserted
                    // below needs it as CompanyId.
                    await _context.SaveChangesAsync();

                    var newCompanyId = company.Id;

                    // Each map goes from the Id stored in the file to the Id the database assigns
                    // on insert. A table is saved before its children are built, so the new parent
                    // ids already exist when children look them up.
                    var financialYearIdMap = new Dictionary<int, int>();
                    var accountGroupIdMap = new Dictionary<int, int>();
                    var floatingTafsilIdMap = new Dictionary<int, int>();
                    var hesabIdMap = new Dictionary<int, int>();
                    var sanadIdMap = new Dictionary<int, int>();

                    // Pairing each DTO with its entity lets the code read the generated Id after
                    // saving. Example: a file year with Id 12 is saved as row 40, giving
                    // financialYearIdMap[12] = 40. If two file rows share an Id, the later one
                    // overwrites the map entry.
                    var fyPairs = new List<Tuple<FinancialYearDto, FinancialYear>>();
                    foreach (var dto in backup.FinancialYears)
                    {
                        var entity = new FinancialYear
                        {
                            CompanyId = newCompanyId,
                            Title = dto.Title,
                            StartDateUnix = dto.StartDateUnix,
                            EndDateUnix = dto.EndDateUnix,
                            IsActive = dto.IsActive,
                            IsDefault = dto.IsDefault,
                            IsClosed = dto.IsClosed
                        };

                        fyPairs.Add(Tuple.Create(dto, entity));
                        _context.FinancialYears.Add(entity);
                    }

                    await _context.SaveChangesAsync();

                    foreach (var p in fyPairs)
                        financialYearIdMap[p.Item1.Id] = p.Item2.Id;

                    var agPairs = new List<Tuple<AccountGroupDto, AccountGroup>>();
                    foreach (var dto in backup.AccountGroups)
                    {
                        // گروه\u200Cهای سیستمی مشترک بین شرکت\u200Cها هستند
                        // و نباید تکراری ایجاد گردند.
                        if (dto.SystemType.HasValue)
                        {
                            var existingSystemGroup = await _context.AccountGroups
                                .FirstOrDefaultAsync(g => g.SystemType == dto.SystemType);

                            if (existingSystemGroup == null)
                                throw new InvalidOperationException(
                                    "گروه\u200Cهای حساب سیستمی در شرکت مقصد ایجاد نشده\u200Cاند.\n\n" +
                                    "برای رفع مشکل:\n" +
                                    "1- به قسمت «مدیریت حساب\u200Cها» بروید.\n" +
                                    "2- روی دکمه «ثبت حساب\u200Cها» کلیک کنید.\n" +
                                    "3- حداقل یک حساب ایجاد نمایید.\n\n" +
                                    "پس از ایجاد حساب، عملیات بازیابی را مجدداً انجام دهید.");

                            accountGroupIdMap[dto.Id] = existingSystemGroup.Id;
                            continue;
                        }

                        // A group's FinancialYearId is optional; when present, it must be one of
                        // the years restored above, or the restore fails.
                        int? newFinancialYearId = null;

                        if (dto.FinancialYearId.HasValue)
                        {
                            if (!financialYearIdMap.ContainsKey(dto.FinancialYearId.Value))
                                throw new InvalidOperationException(
                                    $"سال مالی با شناسه قدیمی {dto.FinancialYearId.Value} برای گروه حساب '{dto.Name}' یافت نشد.");

                            newFinancialYearId = financialYearIdMap[dto.FinancialYearId.Value];
                        }

                        // گروه\u200Cهای کاربری جدید متعلق به شرکت مقصد هستند.
                        var entity = new AccountGroup
                        {
                            CompanyId = newCompanyId,
                            Name = dto.Name,
                            SystemType = null,
                            Order = dto.Order,
                            FinancialYearId = newFinancialYearId,
                            DefaultMahiyat = dto.DefaultMahiyat,
                            FinancialStatementType = dto.FinancialStatementType
                        };

                        agPairs.Add(Tuple.Create(dto, entity));
                        _context.AccountGroups.Add(entity);
                    }

                    await _context.SaveChangesAsync();

                    foreach (var p in agPairs)
                        accountGroupIdMap[p.Item1.Id] = p.Item2.Id;

                    var ftPairs = new List<Tuple<FloatingTafsilDto, FloatingTafsil>>();
                    foreach (var dto in backup.FloatingTafsils)
                    {
                        var entity = new FloatingTafsil
                        {
                            CompanyId = newCompanyId,
                            Code = dto.Code,
                            Title = dto.Title,
                            Type = dto.Type,
                            IsActive = dto.IsActive,
                            ExtraInfo = dto.ExtraInfo,
                            CreatedBy = dto.CreatedBy,
                            CreatedDate = dto.CreatedDate,
                            ModifiedBy = dto.ModifiedBy,
                            ModifiedDate = dto.ModifiedDate
                        };

                        ftPairs.Add(Tuple.Create(dto, entity));
                        _context.FloatingTafsils.Add(entity);
                    }

                    await _context.SaveChangesAsync();

                    foreach (var p in ftPairs)
                        floatingTafsilIdMap[p.Item1.Id] = p.Item2.Id;

                    var hesabPairs = new List<Tuple<HesabDto, Hesab>>();
                    foreach (var dto in backup.Hesabs)
                    {
                        // A Hesab must have a FinancialYearId that maps; its AccountGroupId may be
                        // null, but when set it must map to a restored or matched group.
                        if (!financialYearIdMap.ContainsKey(dto.FinancialYearId))
                            throw new InvalidOperationException(
                                $"سال مالی با شناسه قدیمی {dto.FinancialYearId} برای حساب '{dto.Title}' یافت نشد.");

                        int? newAccountGroupId = null;
                        if (dto.AccountGroupId.HasValue)
                        {
                            if (!accountGroupIdMap.ContainsKey(dto.AccountGroupId.Value))
                                throw new InvalidOperationException(
                                    $"گروه حساب با شناسه قدیمی {dto.AccountGroupId.Value} برای حساب '{dto.Title}' یافت نشد.");

                            newAccountGroupId = accountGroupIdMap[dto.AccountGroupId.Value];
                        }

                        // والد قبلی در این مرحله resolve نمی\u200Cشود؛
                        // ابتدا همه\u200Cی حساب\u200Cها ایجاد می\u200Cشوند و سپس والدها به\u200Cصورت دو مرحله\u200Cای اختصاص داده می\u200Cشوند.
                        var entity = new Hesab
                        {
                            CompanyId = newCompanyId,
                            FinancialYearId = financialYearIdMap[dto.FinancialYearId],
                            Code = dto.Code,
                            Title = dto.Title,
                            ParentId = null,
                            AccountGroupId = newAccountGroupId,
                            Level = dto.Level,
                            CanPost = dto.CanPost,
                            IsActive = dto.IsActive,
                            FullPath = dto.FullPath,
                            LevelDepth = dto.LevelDepth,
                            Mahiyat = dto.Mahiyat,
                            TafsilFloatingRequirement = dto.TafsilFloatingRequirement,
                            CreatedBy = dto.CreatedBy,
                            CreatedDate = dto.CreatedDate,
                            ModifiedBy = dto.ModifiedBy,
                            ModifiedDate = dto.ModifiedDate
                        };

                        hesabPairs.Add(Tuple.Create(dto, entity));
                        _context.Hesabs.Add(entity);
                    }

                    await _context.SaveChangesAsync();

                    foreach (var p in hesabPairs)
                        hesabIdMap[p.Item1.Id] = p.Item2.Id;

                    // مرحله دوم: اختصاص ParentId با استفاده از نقشه\u200Cی شناسه\u200Cهای جدید
                    bool anyParentUpdated = false;
                    // The entities are still tracked after the first save, so setting ParentId
                    // here and saving again issues updates. Example: file Hesab 7 has ParentId 3;
                    // with 3 → 101 and 7 → 102, row 102 gets ParentId 101. A parent id absent from
                    // the file throws.
                    foreach (var p in hesabPairs)
                    {
                        var oldParentId = p.Item1.ParentId;
                        if (oldParentId.HasValue)
                        {
                            if (!hesabIdMap.ContainsKey(oldParentId.Value))
                                throw new InvalidOperationException(
                                    $"حساب والد با شناسه قدیمی {oldParentId.Value} برای حساب '{p.Item1.Title}' یافت نشد.");

                            p.Item2.ParentId = hesabIdMap[oldParentId.Value];
                            anyParentUpdated = true;
                        }
                    }

                    // When no Hesab in the file has a parent, the extra round trip is skipped.
                    if (anyParentUpdated)
                        await _context.SaveChangesAsync();

                    var hftEntities = new List<HesabFloatingTafsil>();
                    // Only HesabId is remapped; FloatingTafsilType is copied unchanged and is not
                    // looked up in floatingTafsilIdMap.
                    foreach (var dto in backup.HesabFloatingTafsils)
                    {
                        if (!hesabIdMap.ContainsKey(dto.HesabId))
                            throw new InvalidOperationException(
                                $"حساب با شناسه قدیمی {dto.HesabId} برای قانون تفصیلی شناور یافت نشد.");

                        hftEntities.Add(new HesabFloatingTafsil
                        {
                            HesabId = hesabIdMap[dto.HesabId],
                            FloatingTafsilType = dto.FloatingTafsilType,
                            IsRequired = dto.IsRequired,
                            Position = dto.Position
                        });
                    }

                    if (hftEntities.Count > 0)
                    {
                        _context.HesabFloatingTafsils.AddRange(hftEntities);
                        await _context.SaveChangesAsync();
                    }

                    // Sanad numbers, dates and status are copied as they were; only CompanyId and
                    // FinancialYearId change.
                    var sanadPairs = new List<Tuple<SanadDto, Sanad>>();
                    foreach (var dto in backup.Sanads)
                    {
                        if (!financialYearIdMap.ContainsKey(dto.FinancialYearId))
                            throw new InvalidOperationException(
                                $"سال مالی با شناسه قدیمی {dto.FinancialYearId} برای سند '{dto.ShomareSanad}' یافت نشد.");

                        var entity = new Sanad
                        {
                            CompanyId = newCompanyId,
                            FinancialYearId = financialYearIdMap[dto.FinancialYearId],
                            ShomareSanad = dto.ShomareSanad,
                            ShomareSanadFinal = dto.ShomareSanadFinal,
                            TarikhSanadUnix = dto.TarikhSanadUnix,
                            TarikhSanadShamsi = dto.TarikhSanadShamsi,
                            SharhSanad = dto.SharhSanad,
                            VaziatSanad = dto.VaziatSanad,
                            NoeSanad = dto.NoeSanad,
                            Mah = dto.Mah,
                            IsReversed = dto.IsReversed,
                            IsAdjustingEntry = dto.IsAdjustingEntry,
                            SourceSystem = dto.SourceSystem,
                            ReferenceNumber = dto.ReferenceNumber,
                            CreatedBy = dto.CreatedBy,
                            CreatedDate = dto.CreatedDate,
                            ModifiedBy = dto.ModifiedBy,
                            ModifiedDate = dto.ModifiedDate
                        };

                        sanadPairs.Add(Tuple.Create(dto, entity));
                        _context.Sanads.Add(entity);
                    }

                    await _context.SaveChangesAsync();

                    foreach (var p in sanadPairs)
                        sanadIdMap[p.Item1.Id] = p.Item2.Id;

                    var sanadItemEntities = new List<SanadItem>();
                    // Each line needs both its SanadId and its HesabId in the maps. Example: with
                    // sanadIdMap {5 → 70} and hesabIdMap {7 → 102}, a line with SanadId 5 and
                    // HesabId 7 is saved with 70 and 102. The snapshot titles and codes are
                    // copied, not recomputed from the new rows.
                    foreach (var dto in backup.SanadItems)
                    {
                        if (!sanadIdMap.ContainsKey(dto.SanadId))
                            throw new InvalidOperationException(
                                $"سند با شناسه قدیمی {dto.SanadId} برای ردیف سند یافت نشد.");

                        if (!hesabIdMap.ContainsKey(dto.HesabId))
                            throw new InvalidOperationException(
                                $"حساب با شناسه قدیمی {dto.HesabId} برای ردیف سند یافت نشد.");

                        sanadItemEntities.Add(new SanadItem
                        {
                            SanadId = sanadIdMap[dto.SanadId],
                            HesabId = hesabIdMap[dto.HesabId],
                            HesabCodeSnapshot = dto.HesabCodeSnapshot,
                            HesabTitleSnapshot = dto.HesabTitleSnapshot,
                            SharhRadif = dto.SharhRadif,
                            MablaghBedehkar = dto.MablaghBedehkar,
                            MablaghBestankar = dto.MablaghBestankar,
                            ReferenceCode = dto.ReferenceCode,
                            ProjectCode = dto.ProjectCode,
                            FloatingTafsil1Id = MapNullableFloatingTafsil(dto.FloatingTafsil1Id, floatingTafsilIdMap),
                            FloatingTafsil2Id = MapNullableFloatingTafsil(dto.FloatingTafsil2Id, floatingTafsilIdMap),
                            FloatingTafsil3Id = MapNullableFloatingTafsil(dto.FloatingTafsil3Id, floatingTafsilIdMap),
                            Tafsil1TitleSnapshot = dto.Tafsil1TitleSnapshot,
                            Tafsil2TitleSnapshot = dto.Tafsil2TitleSnapshot,
                            Tafsil3TitleSnapshot = dto.Tafsil3TitleSnapshot,
                            CreatedBy = dto.CreatedBy,
                            CreatedDate = dto.CreatedDate,
                            ModifiedBy = dto.ModifiedBy,
                            ModifiedDate = dto.ModifiedDate
                        });
                    }

                    // This save runs even for an empty list; the commit below follows only after
                    // it succeeds.
                    _context.SanadItems.AddRange(sanadItemEntities);
                    await _context.SaveChangesAsync();

                    transaction.Commit();
                }
                catch
                {
                    // The transaction is rolled back and the original exception is rethrown
                    // unchanged to the caller.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes the rows that hang off a company, children before parents: SanadItems, Sanads,
        /// HesabFloatingTafsils, Hesabs, FloatingTafsils, AccountGroups, then FinancialYears. It
        /// saves after each table, so no remaining row still points at one being removed. The
        /// MyCompany row itself stays. Only AccountGroups with this CompanyId are removed, so
        /// groups recorded under other or no CompanyId stay.
        /// </summary>
        private async Task DeleteCompanyDependentDataAsync(int companyId)
        {
            // SanadItems are found through their SanadId, so the company's Sanad ids are fetched
            // first.
            var sanadIds = await _context.Sanads
                .Where(s => s.CompanyId == companyId)
                .Select(s => s.Id)
                .ToListAsync();

            if (sanadIds.Count > 0)
            {
                var sanadItems = await _context.SanadItems
                    .Where(si => sanadIds.Contains(si.SanadId))
                    .ToListAsync();

                if (sanadItems.Count > 0)
                {
                    _context.SanadItems.RemoveRange(sanadItems);
                    await _context.SaveChangesAsync();
                }
            }

            var sanads = await _context.Sanads
                .Where(s => s.CompanyId == companyId)
                .ToListAsync();

            if (sanads.Count > 0)
            {
                _context.Sanads.RemoveRange(sanads);
                await _context.SaveChangesAsync();
            }

            // HesabFloatingTafsils are likewise reached through HesabId.
            var hesabIds = await _context.Hesabs
                .Where(h => h.CompanyId == companyId)
                .Select(h => h.Id)
                .ToListAsync();

            if (hesabIds.Count > 0)
            {
                var hesabFloatingTafsils = await _context.HesabFloatingTafsils
                    .Where(x => hesabIds.Contains(x.HesabId))
                    .ToListAsync();

                if (hesabFloatingTafsils.Count > 0)
                {
                    _context.HesabFloatingTafsils.RemoveRange(hesabFloatingTafsils);
                    await _context.SaveChangesAsync();
                }
            }

            var hesabs = await _context.Hesabs
                .Where(h => h.CompanyId == companyId)
                .ToListAsync();

            if (hesabs.Count > 0)
            {
                // Parent links between Hesabs are cleared and saved before deletion. This way no
                // Hesab still references another one removed in the same batch.
                foreach (var h in hesabs)
                    h.ParentId = null;

                await _context.SaveChangesAsync();

                _context.Hesabs.RemoveRange(hesabs);
                await _context.SaveChangesAsync();
            }

            var floatingTafsils = await _context.FloatingTafsils
                .Where(f => f.CompanyId == companyId)
                .ToListAsync();

            if (floatingTafsils.Count > 0)
            {
                _context.FloatingTafsils.RemoveRange(floatingTafsils);
                await _context.SaveChangesAsync();
            }

            var accountGroups = await _context.AccountGroups
                .Where(g => g.CompanyId == companyId)
                .ToListAsync();

            if (accountGroups.Count > 0)
            {
                _context.AccountGroups.RemoveRange(accountGroups);
                await _context.SaveChangesAsync();
            }

            var financialYears = await _context.FinancialYears
                .Where(f => f.CompanyId == companyId)
                .ToListAsync();

            if (financialYears.Count > 0)
            {
                _context.FinancialYears.RemoveRange(financialYears);
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Translates an optional FloatingTafsil id from the file into the restored id. Example
        /// with map {4 → 90}: 4 gives 90, null gives null, and 6 throws, which rolls back the
        /// restore.
        /// </summary>
        private static int? MapNullableFloatingTafsil(int? oldId, Dictionary<int, int> map)
        {
            if (!oldId.HasValue)
                return null;

            if (!map.ContainsKey(oldId.Value))
                throw new InvalidOperationException(
                    $"تفصیلی شناور با شناسه قدیمی {oldId.Value} یافت نشد.");

            return map[oldId.Value];
        }

        /// <summary>
        /// IsDefault is not exported; restore leaves an existing company's flag alone and sets a
        /// new one to false.
        /// </summary>
        private static CompanyDto MapCompanyToDto(MyCompany c)
        {
            return new CompanyDto
            {
                Id = c.Id,
                Tins = c.Tins,
                Name = c.Name,
                Description = c.Description,
                Address = c.Address,
                IsActive = c.IsActive
            };
        }

        private static FinancialYearDto MapFinancialYearToDto(FinancialYear f)
        {
            return new FinancialYearDto
            {
                Id = f.Id,
                Title = f.Title,
                StartDateUnix = f.StartDateUnix,
                EndDateUnix = f.EndDateUnix,
                IsActive = f.IsActive,
                IsDefault = f.IsDefault,
                IsClosed = f.IsClosed
            };
        }

        private static AccountGroupDto MapAccountGroupToDto(AccountGroup g)
        {
            return new AccountGroupDto
            {
                Id = g.Id,
                Name = g.Name,
                SystemType = g.SystemType,
                Order = g.Order,
                FinancialYearId = g.FinancialYearId,
                DefaultMahiyat = g.DefaultMahiyat,
                FinancialStatementType = g.FinancialStatementType
            };
        }

        /// <summary>
        /// ParentId keeps the old id from this database; RestoreAsync resolves it in its second
        /// pass through hesabIdMap.
        /// </summary>
        private static HesabDto MapHesabToDto(Hesab h)
        {
            return new HesabDto
            {
                Id = h.Id,
                Code = h.Code,
                Title = h.Title,
                ParentId = h.ParentId,
                AccountGroupId = h.AccountGroupId,
                Level = h.Level,
                CanPost = h.CanPost,
                IsActive = h.IsActive,
                FinancialYearId = h.FinancialYearId,
                FullPath = h.FullPath,
                LevelDepth = h.LevelDepth,
                Mahiyat = h.Mahiyat,
                TafsilFloatingRequirement = h.TafsilFloatingRequirement,
                CreatedBy = h.CreatedBy,
                CreatedDate = h.CreatedDate,
                ModifiedBy = h.ModifiedBy,
                ModifiedDate = h.ModifiedDate
            };
        }

        private static FloatingTafsilDto MapFloatingTafsilToDto(FloatingTafsil f)
        {
            return new FloatingTafsilDto
            {
                Id = f.Id,
                Code = f.Code,
                Title = f.Title,
                Type = f.Type,
                IsActive = f.IsActive,
                ExtraInfo = f.ExtraInfo,
                CreatedBy = f.CreatedBy,
                CreatedDate = f.CreatedDate,
                ModifiedBy = f.ModifiedBy,
                ModifiedDate = f.ModifiedDate
            };
        }

        private static HesabFloatingTafsilDto MapHesabFloatingTafsilToDto(HesabFloatingTafsil hft)
        {
            return new HesabFloatingTafsilDto
            {
                Id = hft.Id,
                HesabId = hft.HesabId,
                FloatingTafsilType = hft.FloatingTafsilType,
                IsRequired = hft.IsRequired,
                Position = hft.Position
            };
        }

        private static SanadDto MapSanadToDto(Sanad s)
        {
            return new SanadDto
            {
                Id = s.Id,
                ShomareSanad = s.ShomareSanad,
                ShomareSanadFinal = s.ShomareSanadFinal,
                TarikhSanadUnix = s.TarikhSanadUnix,
                TarikhSanadShamsi = s.TarikhSanadShamsi,
                SharhSanad = s.SharhSanad,
                VaziatSanad = s.VaziatSanad,
                NoeSanad = s.NoeSanad,
                FinancialYearId = s.FinancialYearId,
                Mah = s.Mah,
                IsReversed = s.IsReversed,
                IsAdjustingEntry = s.IsAdjustingEntry,
                SourceSystem = s.SourceSystem,
                ReferenceNumber = s.ReferenceNumber,
                CreatedBy = s.CreatedBy,
                CreatedDate = s.CreatedDate,
                ModifiedBy = s.ModifiedBy,
                ModifiedDate = s.ModifiedDate
            };
        }

        /// <summary>
        /// SanadId, HesabId and the three FloatingTafsil ids are all old ids here; restore
        /// translates each through its matching map.
        /// </summary>
        private static SanadItemDto MapSanadItemToDto(SanadItem si)
        {
            return new SanadItemDto
            {
                Id = si.Id,
                SanadId = si.SanadId,
                HesabId = si.HesabId,
                HesabCodeSnapshot = si.HesabCodeSnapshot,
                HesabTitleSnapshot = si.HesabTitleSnapshot,
                SharhRadif = si.SharhRadif,
                MablaghBedehkar = si.MablaghBedehkar,
                MablaghBestankar = si.MablaghBestankar,
                ReferenceCode = si.ReferenceCode,
                ProjectCode = si.ProjectCode,
                FloatingTafsil1Id = si.FloatingTafsil1Id,
                FloatingTafsil2Id = si.FloatingTafsil2Id,
                FloatingTafsil3Id = si.FloatingTafsil3Id,
                Tafsil1TitleSnapshot = si.Tafsil1TitleSnapshot,
                Tafsil2TitleSnapshot = si.Tafsil2TitleSnapshot,
                Tafsil3TitleSnapshot = si.Tafsil3TitleSnapshot,
                CreatedBy = si.CreatedBy,
                CreatedDate = si.CreatedDate,
                ModifiedBy = si.ModifiedBy,
                ModifiedDate = si.ModifiedDate
            };
        }

        /// <summary>
        /// Indented output, nulls written explicitly and the invariant culture for
        /// culture-sensitive formatting; the same static instance is used for both serializing and
        /// deserializing.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Include,
            Culture = System.Globalization.CultureInfo.InvariantCulture
        };
    }
}
