/*
 * Exercises the company backup service and the licence check, resolving services and database
 * contexts from a TestHost. Both backup tests seed one company with SeedCompanyAsync and export it
 * to a temporary JSON file. They then compare id-free Snapshot lists taken before and after a
 * restore, and the file is deleted in finally whether the test passes or not. The licence theory
 * builds its data around a freshly generated client key and expects each input to be refused with
 * a non-empty message.
 */
using Lantavia.Business.License;
using Lantavia.Business.Services;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Tests;

public class BackupAndLicenseTests
{
    /// <summary>
    /// Economic code carried by the seeded company. The second test shows a restore given a
    /// different code is refused.
    /// </summary>
    private const string Tins = "10101010101";

    [Fact]
    public async Task Backup_exports_a_company_and_restoring_it_after_changes_gives_back_the_exported_data()
    {
        using var host = new TestHost();
        int companyId = await SeedCompanyAsync(host);
        // The GUID in the name keeps repeated or parallel runs from sharing one backup file.
        var file = Path.Combine(Path.GetTempPath(), $"lantavia-backup-{Guid.NewGuid():N}.json");
        try
        {
            var backup = host.Get<BackupService>(); // one service for both, as BackupViewModel holds it
            // Taken before the export and the edits below, so the final equality needs the restore
            // to bring back exactly these rows.
            var before = Snapshot(host, companyId);
            await backup.ExportAsync(companyId, file);

            // the data changes after the backup: a voucher removed, an account renamed, an account and a year added
            var sanad = (await host.Get<ISanadService>().GetAllAsync(companyId, YearId(host, companyId))).Single();
            // Edits the rows straight through a context, not the services, and deletes the
            // voucher's items and the voucher in one SaveChanges.
            using (var db = host.Get<AppDbContext>())
            {
                db.SanadItems.RemoveRange(db.SanadItems.Where(i => i.SanadId == sanad.Id));
                db.Sanads.Remove(db.Sanads.Single(s => s.Id == sanad.Id));
                db.Hesabs.Single(h => h.CompanyId == companyId && h.Code == "101").Title = "نام تازه";
                db.SaveChanges();
            }
            // The Kol account supplies the parent id and the year for the new Moein 102, so the
            // added account sits inside the exported tree and the restore has to remove it.
            var kol = host.Get<AppDbContext>().Hesabs.Single(h => h.CompanyId == companyId && h.Code == "1");
            await host.Get<IHesabService>().AddAsync(new Hesab
            {
                Code = "102", Title = "بانک", Level = HesabLevel.Moein, ParentId = kol.Id, CanPost = true,
                CompanyId = companyId, FinancialYearId = kol.FinancialYearId, Mahiyat = MahiyatHesab.Bedehkar
            }, "test");
            await host.Get<IFinancialYearService>().AddAsync(new FinancialYear
            {
                Title = "1404", CompanyId = companyId,
                StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1404, 1, 1, 0, 0, 0),
                EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1404, 12, 29, 23, 59, 59)
            });
            // Guards the test itself: if the snapshot missed these edits, the equality after the
            // restore would prove nothing.
            Assert.NotEqual(before, Snapshot(host, companyId));

            // Restores into the same database with the exported company's own code.
            await backup.RestoreAsync(file, Tins);

            // Snapshot looks the company up by the original companyId, so this also requires the
            // restored company row to keep that id.
            Assert.Equal(before, Snapshot(host, companyId));
            // The restore replaced the company rather than adding a second one beside it.
            Assert.Single(host.Get<AppDbContext>().MyCompanies);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public async Task Restore_refuses_another_companys_file_and_a_database_without_system_groups_leaving_data_intact()
    {
        using var host = new TestHost();
        int companyId = await SeedCompanyAsync(host);
        var file = Path.Combine(Path.GetTempPath(), $"lantavia-backup-{Guid.NewGuid():N}.json");
        try
        {
            await host.Get<BackupService>().ExportAsync(companyId, file);
            var before = Snapshot(host, companyId);

            // A code other than the exported company's is refused, and the unchanged snapshot
            // shows the refusal left the data as it was.
            var foreign = await Assert.ThrowsAsync<InvalidOperationException>(
                () => host.Get<BackupService>().RestoreAsync(file, "20202020202"));
            Assert.Contains("شرکت دیگری", foreign.Message);
            Assert.Equal(before, Snapshot(host, companyId));

            // the same economic code in a database whose system groups are missing: refused inside the transaction, rolled back
            using var other = new TestHost();
            // The target shares the backup's economic code, but nothing here creates the system
            // group that SeedCompanyAsync added in the first host.
            await other.Get<IMyCompanyService>().AddAsync(new MyCompany { Name = "شرکت مقصد", Tins = Tins });
            int otherId = other.Get<AppDbContext>().MyCompanies.Single().Id;
            // A year gives the target data that a half-finished restore would disturb.
            await other.Get<IFinancialYearService>().AddAsync(new FinancialYear
            {
                Title = "قدیمی", CompanyId = otherId,
                StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1402, 1, 1, 0, 0, 0),
                EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1402, 12, 29, 23, 59, 59)
            });
            var otherBefore = Snapshot(other, otherId);

            var noGroups = await Assert.ThrowsAsync<InvalidOperationException>(
                () => other.Get<BackupService>().RestoreAsync(file, Tins));
            Assert.Contains("سیستمی", noGroups.Message);
            Assert.Equal(otherBefore, Snapshot(other, otherId));
            // The target company keeps its own name, so the backup's company row did not overwrite
            // it.
            Assert.Equal("شرکت مقصد", other.Get<AppDbContext>().MyCompanies.Single().Name);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// Each case replaces the placeholder KEY with a freshly generated client key, so the data
    /// carries a real key and the cases differ only in suffix and signature.
    /// </summary>
    [Theory]
    [InlineData("KEY", "")]                                   // empty signature
    [InlineData("KEY", "not base64 !!")]                      // garbage signature
    [InlineData("KEY|2099-01-01", "RANDOM256")]               // tampered text: a well-formed signature the public key does not verify
    [InlineData("KEY|2000-01-01", "RANDOM256")]               // expired
    public void VerifyLicense_refuses_what_the_embedded_public_key_does_not_verify(string data, string signature)
    {
        var service = new LicenseService();
        var key = service.GenerateClientKey();
        // Base64 of 256 random bytes replaces the placeholder, giving a signature that parses as
        // base64 for the tampered and expired cases.
        if (signature == "RANDOM256")
            signature = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(256));

        var result = service.VerifyLicense(data.Replace("KEY", key), signature);

        Assert.False(result.IsValid);
        // Every refusal has to explain itself; a blank message fails the case.
        Assert.False(string.IsNullOrWhiteSpace(result.Message));
        // The expired case also carries a random signature, so it passes only if the message
        // reports the expiry even though the signature would not verify.
        if (data.EndsWith("2000-01-01"))
            Assert.Contains("منقضی", result.Message); // the licence page shows «منقضی شده» for this one
    }

    /// <summary>A company with a year, a system and a custom group, a three-level account tree and one balanced voucher.</summary>
    private static async Task<int> SeedCompanyAsync(TestHost host)
    {
        // Address is set so that Snapshot's company row also checks it across the restore.
        var company = new MyCompany { Name = "شرکت نمونه", Tins = Tins, Address = "تهران" };
        // The code below reads company.Id after this call, so AddAsync must set the id on the
        // object it is given.
        await host.Get<IMyCompanyService>().AddAsync(company);
        var year = new FinancialYear
        {
            Title = "1403", CompanyId = company.Id,
            StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 1, 1, 0, 0, 0),
            EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 12, 30, 23, 59, 59)
        };
        await host.Get<IFinancialYearService>().AddAsync(year);

        var groups = host.Get<IAccountGroupService>();
        // No CompanyId makes this a system group with a SystemType. Snapshot leaves it out because
        // it filters on CompanyId.
        int assets = await groups.CreateAsync(new AccountGroup
        { Name = "دارایی‌ها", SystemType = AccountGroupType.Daraeeha, Order = 1, DefaultMahiyat = MahiyatHesab.Bedehkar }, "test");
        // A group owned by the company and year; Snapshot prints it with the title of its year.
        int custom = await groups.CreateAsync(new AccountGroup
        { Name = "گروه ویژه", Order = 9, CompanyId = company.Id, FinancialYearId = year.Id, DefaultMahiyat = MahiyatHesab.Bestankar }, "test");

        // Returns the new account's id so each level can pass it as the parent of the next.
        async Task<int> Add(string code, string title, HesabLevel level, int? parent, int? group, bool canPost) =>
            await host.Get<IHesabService>().AddAsync(new Hesab
            {
                Code = code, Title = title, Level = level, ParentId = parent, AccountGroupId = group, CanPost = canPost,
                CompanyId = company.Id, FinancialYearId = year.Id, Mahiyat = MahiyatHesab.Bedehkar
            }, "test");
        // Kol 1 in the system group leads down to Tafsili 10101, the only postable account on that
        // branch; Kol 2 sits in the custom group and its Moein 201 can post.
        int kol = await Add("1", "دارایی جاری", HesabLevel.Kol, null, assets, false);
        int moein = await Add("101", "صندوق", HesabLevel.Moein, kol, null, false);
        int tafsili = await Add("10101", "صندوق مرکزی", HesabLevel.Tafsili, moein, null, true);
        int kol2 = await Add("2", "سرمایه", HesabLevel.Kol, null, custom, false);
        int moein2 = await Add("201", "سرمایه اولیه", HesabLevel.Moein, kol2, null, true);

        // One voucher with 5000 debit on 10101 and 5000 credit on 201, so it balances.
        await host.Get<ISanadService>().AddAsync(new Sanad
        {
            ShomareSanad = "000001", TarikhSanadShamsi = "1403/02/10",
            TarikhSanadUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1403, 2, 10, 0, 0, 0),
            SharhSanad = "آورده نقدی", VaziatSanad = VaziatSanadEnum.Movaghat, Mah = 2,
            CompanyId = company.Id, FinancialYearId = year.Id, CreatedBy = "test", CreatedDate = DateTime.UtcNow,
            SanadItems =
            {
                new SanadItem { HesabId = tafsili, MablaghBedehkar = 5000, SharhRadif = "واریز", CreatedBy = "test", CreatedDate = DateTime.UtcNow },
                new SanadItem { HesabId = moein2, MablaghBestankar = 5000, SharhRadif = "سرمایه", CreatedBy = "test", CreatedDate = DateTime.UtcNow }
            }
        });
        return company.Id;
    }

    /// <summary>
    /// Finds the year by its title, so it does not depend on the id the database gave it.
    /// </summary>
    private static int YearId(TestHost host, int companyId) =>
        host.Get<AppDbContext>().FinancialYears.Single(y => y.CompanyId == companyId && y.Title == "1403").Id;

    /// <summary>The company's data described without database ids (restore gives new ids).</summary>
    private static List<string> Snapshot(TestHost host, int companyId)
    {
        // A fresh context per call, disposed on return, and AsNoTracking reads rows as stored,
        // with no tracked entities from earlier edits.
        using var db = host.Get<AppDbContext>();
        var c = db.MyCompanies.AsNoTracking().Single(x => x.Id == companyId);
        var rows = new List<string> { $"company {c.Name} {c.Tins} {c.Address}" };
        // Years keyed by id so the rows below can print a year's title in place of its
        // FinancialYearId.
        var years = db.FinancialYears.AsNoTracking().Where(y => y.CompanyId == companyId).ToDictionary(y => y.Id);
        rows.AddRange(years.Values.Select(y => $"year {y.Title} {y.StartDateUnix} {y.EndDateUnix}"));
        // Only groups with this CompanyId are listed, and the ! assumes each of them has a year.
        // AsEnumerable moves the Select to the client because the dictionary lookup cannot be
        // translated to SQL.
        rows.AddRange(db.AccountGroups.AsNoTracking().Where(g => g.CompanyId == companyId).AsEnumerable()
            .Select(g => $"group {g.Name} {g.Order} {g.DefaultMahiyat} {years[g.FinancialYearId!.Value].Title}"));
        // Parent and group appear by code and name, so the tree links compare without ids.
        rows.AddRange(db.Hesabs.AsNoTracking().Include(h => h.ParentAccount).Include(h => h.AccountGroup)
            .Where(h => h.CompanyId == companyId).AsEnumerable()
            .Select(h => $"hesab {years[h.FinancialYearId].Title} {h.Code} {h.Title} {h.Level} {h.CanPost} {h.Mahiyat} {h.FullPath} parent={h.ParentAccount?.Code} group={h.AccountGroup?.Name}"));
        rows.AddRange(db.Sanads.AsNoTracking().Where(s => s.CompanyId == companyId).AsEnumerable()
            .Select(s => $"sanad {years[s.FinancialYearId].Title} {s.ShomareSanad} {s.TarikhSanadUnix} {s.SharhSanad} {s.VaziatSanad} {s.Mah}"));
        // There is no dictionary lookup here, so the projection runs in the query. Items are tied
        // to the company through their voucher.
        rows.AddRange(db.SanadItems.AsNoTracking().Where(i => i.Sanad.CompanyId == companyId)
            .Select(i => $"row {i.Sanad.ShomareSanad} {i.Hesab.Code} {i.MablaghBedehkar} {i.MablaghBestankar} {i.SharhRadif}"));
        // An ordinal sort makes list equality independent of the order the queries returned rows
        // in.
        rows.Sort(StringComparer.Ordinal);
        return rows;
    }
}
