/*
 * Integration tests for the account tree of Hesab accounts (Kol, Moein and Tafsili levels) under
 * account groups. Each test builds a fresh TestHost, seeds one company with two financial years
 * through SeedCompanyAsync, and works only through IHesabService, IAccountGroupService and
 * IAccountTreeService. The tests cover the levels and paths the service derives, refusal of
 * duplicate codes and wrong parents, the creation of system groups, the FixAccountsAsync repair
 * pass, the save and load of templates, the flat row builder and the PDF output. AddTreeAsync
 * builds a six-account tree that several tests check by code. TreeShapeAsync turns a year's
 * accounts into sorted strings, so two years can be compared by content rather than by id.
 */
using System.Collections.ObjectModel;
using Lantavia.Business.Builder;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;
using Lantavia.Data;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.Pdf;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Lantavia.Tests;

public class AccountTreeTests
{
    [Fact]
    public async Task A_kol_moein_tafsili_tree_gets_levels_and_full_paths_and_bad_accounts_are_refused()
    {
        // The host is disposed at the end of the test by the using declaration, and the next test
        // builds a new one.
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        var ids = await AddTreeAsync(host, companyId, yearId);

        var tafsili = await host.Get<IHesabService>().GetByIdAsync(ids["110101"]);
        var moein = await host.Get<IHesabService>().GetByIdAsync(ids["1101"]);
        // The service derives depth and parent from the codes. Tafsili 110101 under Moein 1101
        // gets depth 3, and FullPath joins the titles of Kol 11, Moein 1101 and the account itself
        // with '/'.
        Assert.Equal((HesabLevel.Tafsili, 3, ids["1101"]), (tafsili.Level, tafsili.LevelDepth, tafsili.ParentId));
        Assert.Equal("موجودی نقد/صندوق/صندوق مرکزی", tafsili.FullPath);
        Assert.Equal((2, "موجودی نقد/صندوق"), (moein.LevelDepth, moein.FullPath));

        // AddTreeAsync has already used code 11 in this company and year, so AddAsync must refuse
        // this account with an InvalidOperationException whose message says the code is a
        // duplicate.
        var duplicate = Hesab(companyId, yearId, "11", "کد تکراری", HesabLevel.Kol, null, tafsili.AccountGroupId);
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IHesabService>().AddAsync(duplicate, "test"));
        Assert.Contains("تکراری", ex.Message);
        // A Tafsili whose parent is Kol 11 skips the Moein level, so the service refuses it even
        // though CanPost is true.
        var tafsiliUnderKol = Hesab(companyId, yearId, "1199", "تفصیلی زیر کل", HesabLevel.Tafsili, ids["11"], null, canPost: true);
        ex = await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IHesabService>().AddAsync(tafsiliUnderKol, "test"));
        Assert.Contains("باید فرزند مستقیم", ex.Message);
        // AddTreeAsync added exactly six accounts, so a count of six shows that neither refused
        // account was stored.
        Assert.Equal(6, (await host.Get<IHesabService>().GetAllAsync(companyId, yearId)).Count());

        // the editor's form sends IsActive and the floating-tafsil rule with the edit
        tafsili.Title = "صندوق اصلی";
        tafsili.IsActive = false;
        tafsili.TafsilFloatingRequirement = TafsilFloatingRequirement.Required;
        await host.Get<IHesabService>().UpdateAsync(tafsili, "test");
        var edited = await host.Get<IHesabService>().GetByIdAsync(tafsili.Id);
        Assert.Equal(("موجودی نقد/صندوق/صندوق اصلی", false, TafsilFloatingRequirement.Required),
            (edited.FullPath, edited.IsActive, edited.TafsilFloatingRequirement));

        // renaming a parent carries its new title into the paths of the accounts under it
        moein.Title = "صندوق‌ها";
        // Only the parent is updated here, yet the Tafsili's stored FullPath must change. It is
        // read back by id rather than taken from the local object, so the test sees the stored
        // value.
        await host.Get<IHesabService>().UpdateAsync(moein, "test");
        Assert.Equal("موجودی نقد/صندوق‌ها/صندوق اصلی", (await host.Get<IHesabService>().GetByIdAsync(tafsili.Id)).FullPath);
    }

    [Fact]
    public async Task The_five_system_groups_are_created_once_and_custom_groups_stay_with_their_company_and_year()
    {
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        // A second company with its own year lets the test check that a custom group made for the
        // first company does not appear in the second company's list.
        var (otherCompanyId, otherYearId) = await AddCompanyAsync(host, "شرکت دیگر", "20202020");

        // The first call creates the five system groups. Their CompanyId is null, so they are not
        // tied to this company.
        var first = (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId)).ToList();
        Assert.Equal(new[] { "دارایی‌ها", "بدهی‌ها", "حقوق صاحبان سهام", "درآمد", "هزینه" }, first.Select(g => g.Name));
        Assert.All(first, g => Assert.Null(g.CompanyId));

        await host.Get<IAccountGroupService>().CreateAsync(new AccountGroup
        {
            Name = "حساب‌های انتظامی", CompanyId = companyId, FinancialYearId = yearId, DefaultMahiyat = MahiyatHesab.Bedehkar
        }, "test");
        var again = (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId)).ToList();
        var other = (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(otherCompanyId, otherYearId)).ToList();
        var all = (await host.Get<IAccountGroupService>().GetAllAsync(companyId)).ToList();

        // Six means the five system groups plus the custom one, and the custom one comes last.
        Assert.Equal(6, again.Count);
        Assert.Equal("حساب‌های انتظامی", again.Last().Name);
        Assert.Equal(5, other.Count);
        // GetAllAsync with only the company id returns the same groups, in the same order, as the
        // call with company and year.
        Assert.Equal(again.Select(g => g.Id), all.Select(g => g.Id));
        using var context = host.Get<AppDbContext>();
        // Calls for two companies still leave exactly five system rows in the table, so the system
        // groups are not repeated per call or per company.
        Assert.Equal(5, await context.Set<AccountGroup>().CountAsync(g => g.SystemType != null));

        // A second group with the same name in the same company and year must be refused.
        var dup = new AccountGroup { Name = "حساب‌های انتظامی", CompanyId = companyId, FinancialYearId = yearId };
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IAccountGroupService>().CreateAsync(dup, "test"));
    }

    [Fact]
    public async Task Checking_the_tree_fills_natures_and_groups_and_sets_posting_by_level_asking_for_childless_moeins()
    {
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        var groups = await GroupsByNameAsync(host, companyId, yearId);
        var service = host.Get<IHesabService>();
        // Only the Kol has a group, and its nature is Bestankar. The Moeins and the Tafsili have
        // no group, so every account here has something for FixAccountsAsync to repair.
        var kol = await service.AddAsync(Hesab(companyId, yearId, "11", "موجودی نقد", HesabLevel.Kol, null, groups["دارایی‌ها"].Id, mahiyat: MahiyatHesab.Bestankar), "test");
        var withChild = await service.AddAsync(Hesab(companyId, yearId, "1101", "صندوق", HesabLevel.Moein, kol, null), "test");
        var tafsili = await service.AddAsync(Hesab(companyId, yearId, "110101", "صندوق مرکزی", HesabLevel.Tafsili, withChild, null), "test");
        var yes = await service.AddAsync(Hesab(companyId, yearId, "1102", "بانک ملی", HesabLevel.Moein, kol, null), "test");
        var no = await service.AddAsync(Hesab(companyId, yearId, "1103", "بانک ملت", HesabLevel.Moein, kol, null), "test");

        var asked = new List<string>();
        // The callback is asked only about the childless Moeins, 1102 and 1103, because 1101 has a
        // child. It answers true only for the message that names 1102's title.
        await host.Get<IHesabService>().FixAccountsAsync(companyId, yearId, msg =>
        {
            asked.Add(msg);
            return Task.FromResult(msg.Contains("بانک ملی"));
        });

        Assert.Equal(2, asked.Count);
        var fixedOnes = (await host.Get<IHesabService>().GetAllAsync(companyId, yearId)).ToDictionary(h => h.Id);
        // Even the Kol, stored as Bestankar, ends as Bedehkar, so the nature is not kept from the
        // Kol. Every account also ends in the assets group.
        Assert.All(fixedOnes.Values, h => Assert.Equal(MahiyatHesab.Bedehkar, h.Mahiyat));
        Assert.All(fixedOnes.Values, h => Assert.Equal(groups["دارایی‌ها"].Id, h.AccountGroupId));
        // The order is kol, withChild, tafsili, yes, no. The two accounts with children cannot
        // post, the Tafsili can, and the two childless Moeins follow the callback's answers.
        Assert.Equal(new[] { false, false, true, true, false },
            new[] { kol, withChild, tafsili, yes, no }.Select(id => fixedOnes[id].CanPost));
    }

    [Fact]
    public async Task A_template_saved_and_loaded_into_another_year_gives_the_same_tree()
    {
        using var host = new TestHost();
        var (companyId, yearId, otherYearId) = await SeedCompanyAsync(host);
        await AddTreeAsync(host, companyId, yearId);
        await host.Get<IAccountGroupService>().CreateAsync(new AccountGroup
        {
            Name = "حساب‌های انتظامی", CompanyId = companyId, FinancialYearId = yearId, DefaultMahiyat = MahiyatHesab.Bedehkar, Order = 6
        }, "test");
        var custom = (await GroupsByNameAsync(host, companyId, yearId))["حساب‌های انتظامی"];
        // An account under the custom group checks that custom groups and their accounts travel
        // with the template.
        await host.Get<IHesabService>().AddAsync(Hesab(companyId, yearId, "91", "اسناد تضمینی", HesabLevel.Kol, null, custom.Id, mahiyat: MahiyatHesab.Bedehkar), "test");
        var folder = Path.Combine(Path.GetTempPath(), $"lantavia-template-{Guid.NewGuid():N}");
        try
        {
            // DisplayTreeAsync rebuilds the node tree the editor shows, and SaveTemplateAsync
            // serialises that tree to JSON.
            await host.Get<IAccountTreeService>().SaveTemplateAsync(folder, "tree.json", await DisplayTreeAsync(host, companyId, yearId));
            // The saved JSON carries $type names for the node classes, and loading depends on them
            // to rebuild the right node types.
            Assert.Contains("\"$type\": \"Lantavia.Core.Models.AccountGroupNode, Lantavia.Core\"", File.ReadAllText(Path.Combine(folder, "tree.json")));

            // applied twice: the second run replaces the first instead of adding to it
            for (int i = 0; i < 2; i++)
            {
                // The template is read from disk again on each pass, so both passes load the same
                // content.
                var loaded = await host.Get<IAccountTreeService>().LoadTemplateAsync(folder, "tree.json");
                await host.Get<IAccountTreeService>().ReplaceEntireTreeAsync(companyId, otherYearId, loaded);
            }

            // The shapes compare codes, titles, parent codes and group names. Ids differ between
            // the two years, so they are left out.
            Assert.Equal(await TreeShapeAsync(host, companyId, yearId), await TreeShapeAsync(host, companyId, otherYearId));
            var otherGroups = (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, otherYearId)).ToList();
            Assert.Equal(6, otherGroups.Count);
            Assert.Equal(custom.Name, otherGroups.Single(g => g.SystemType == null).Name);
            // The company still has exactly five system groups, so loading the template adds no
            // new system groups.
            Assert.Equal(5, (await host.Get<IAccountGroupService>().GetAllAsync(companyId)).Count(g => g.SystemType != null));

            // This file names a $type that is not a tree node type, and LoadTemplateAsync must
            // throw JsonSerializationException instead of creating that object.
            File.WriteAllText(Path.Combine(folder, "bad.json"),
                "[{\"$type\":\"System.IO.FileInfo, System.Private.CoreLib\",\"fileName\":\"x\"}]");
            await Assert.ThrowsAsync<JsonSerializationException>(() => host.Get<IAccountTreeService>().LoadTemplateAsync(folder, "bad.json"));
        }
        finally
        {
            // The finally block deletes the temporary folder even when an assertion fails.
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task The_shipped_sample_template_replaces_the_tree_under_the_five_system_groups()
    {
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        await AddTreeAsync(host, companyId, yearId);
        // The loop walks up from the test output folder until it finds the repository's src folder
        // that holds the sample template. If it never finds it, folder becomes null and the loop
        // throws.
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(folder.FullName, "src", "UI", "Resources", "HesabTreeTemplates", "HesabTreeTemplate01.json")))
            folder = folder.Parent;

        var sample = await host.Get<IAccountTreeService>().LoadTemplateAsync(
            Path.Combine(folder.FullName, "src", "UI", "Resources", "HesabTreeTemplates"), "HesabTreeTemplate01.json");
        await host.Get<IAccountTreeService>().ReplaceEntireTreeAsync(companyId, yearId, sample);

        var shape = await TreeShapeAsync(host, companyId, yearId);
        // Kol 61 from AddTreeAsync is gone, so the template replaces the existing tree rather than
        // merging with it.
        Assert.DoesNotContain(shape, s => s.StartsWith("61|"));
        Assert.Contains("110101|صندوق ریالی|Tafsili|1101|دارایی‌ها|True|True|Bedehkar", shape);
        // Field 4 of each shape string is the group name. Every account has a group, and the
        // accounts fall into exactly five distinct groups.
        Assert.Equal(5, shape.Select(s => s.Split('|')[4]).Where(g => g != "").Distinct().Count());
        Assert.All(shape, s => Assert.NotEqual("", s.Split('|')[4]));
        // After loading there are still only the five system groups.
        Assert.Equal(5, (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId)).Count());
    }

    [Fact]
    public async Task The_flat_rows_give_one_row_per_leaf_with_its_group_kol_and_moein()
    {
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        await AddTreeAsync(host, companyId, yearId);

        // BuildAsync takes the company and year from host.AppState, which SeedCompanyAsync set.
        var rows = await AccountTreeFlatBuilder.BuildAsync(host.Get<IAccountGroupService>(), host.AppState);

        // There is one row per childless account: Tafsilis 110101 and 110102, Moein 1102 with an
        // empty Tafsili code, and Kol 61 with empty Moein and Tafsili codes.
        Assert.Equal(new[]
        {
            "دارایی‌ها|11|1101|110101", "دارایی‌ها|11|1101|110102", "دارایی‌ها|11|1102|", "هزینه|61||"
        }, rows.Select(r => $"{r.GroupTitle}|{r.KolCode}|{r.MoeinCode}|{r.TafsiliCode}"));
        Assert.Equal(("موجودی نقد", "صندوق", "تنخواه گردان"), (rows[1].KolTitle, rows[1].MoeinTitle, rows[1].TafsiliTitle));
    }

    [Fact]
    public async Task The_account_tree_pdf_renders_with_the_embedded_font()
    {
        using var host = new TestHost();
        var (companyId, yearId, _) = await SeedCompanyAsync(host);
        await AddTreeAsync(host, companyId, yearId);
        var groups = await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId, true);
        var path = Path.Combine(Path.GetTempPath(), $"lantavia-tree-{Guid.NewGuid():N}.pdf");
        try
        {
            new AccountTreePdfDocumentV2(groups.ToList(), false).GeneratePdf(path);

            var bytes = File.ReadAllBytes(path);
            // The test checks the PDF header, checks that a TrueType font program is embedded
            // (FontFile2), and uses the ReportPdfTests helpers to check that the footer's total
            // matches the page count.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Contains("FontFile2", System.Text.Encoding.Latin1.GetString(bytes));
            var reader = new iTextSharp.text.pdf.PdfReader(bytes);
            Assert.Contains($"({ReportPdfTests.Glyphs(reader.NumberOfPages.ToString())})Tj", ReportPdfTests.FooterTotal(reader), StringComparison.Ordinal);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // ---------- helpers ----------

    private static async Task<(int companyId, int yearId, int otherYearId)> SeedCompanyAsync(TestHost host)
    {
        var (companyId, yearId) = await AddCompanyAsync(host, "شرکت نمونه", "10101010");
        // The second year, 1404, is the target year for the template tests. Its start and end are
        // stored as Unix milliseconds converted from Persian dates.
        var next = new FinancialYear
        {
            Title = "سال 1404",
            CompanyId = companyId,
            StartDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1404, 1, 1, 0, 0, 0),
            EndDateUnix = DateConverter.ConvertPersianDateToUnixMilliseconds(1404, 12, 29, 23, 59, 59)
        };
        await host.Get<IFinancialYearService>().AddAsync(next);
        // AppState is set to the first company and year, which AccountTreeFlatBuilder reads.
        host.AppState.CurrentCompanyId = companyId;
        host.AppState.CurrentFinancialYearId = yearId;
        return (companyId, yearId, next.Id);
    }

    private static async Task<(int companyId, int yearId)> AddCompanyAsync(TestHost host, string name, string tins)
    {
        var (company, year) = await host.AddCompanyWithYearAsync(name, tins);
        return (company.Id, year.Id);
    }

    private static async Task<Dictionary<string, AccountGroup>> GroupsByNameAsync(TestHost host, int companyId, int yearId) =>
        (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId)).ToDictionary(g => g.Name);

    /// <summary>The tree the editor makes: assets Kol 11 with Moein 1101 (two Tafsili) and postable Moein 1102; expense Kol 61.</summary>
    private static async Task<Dictionary<string, int>> AddTreeAsync(TestHost host, int companyId, int yearId)
    {
        var groups = await GroupsByNameAsync(host, companyId, yearId);
        var ids = new Dictionary<string, int>();
        // Each account takes its nature from its group's default and its parent id from codes
        // already added. Parents must therefore be added before their children, or ids[parent]
        // throws.
        async Task Add(string code, string title, HesabLevel level, string parent, string group, bool canPost = false)
        {
            var mahiyat = groups[group].DefaultMahiyat;
            var hesab = Hesab(companyId, yearId, code, title, level, parent == null ? null : ids[parent], groups[group].Id, canPost, mahiyat);
            ids[code] = await host.Get<IHesabService>().AddAsync(hesab, "test");
        }
        await Add("11", "موجودی نقد", HesabLevel.Kol, null, "دارایی‌ها");
        await Add("1101", "صندوق", HesabLevel.Moein, "11", "دارایی‌ها");
        await Add("110101", "صندوق مرکزی", HesabLevel.Tafsili, "1101", "دارایی‌ها", true);
        await Add("110102", "تنخواه گردان", HesabLevel.Tafsili, "1101", "دارایی‌ها", true);
        await Add("1102", "بانک", HesabLevel.Moein, "11", "دارایی‌ها", true);
        await Add("61", "هزینه‌های عمومی", HesabLevel.Kol, null, "هزینه");
        return ids;
    }

    private static Hesab Hesab(int companyId, int yearId, string code, string title, HesabLevel level, int? parentId, int? groupId,
        bool canPost = false, MahiyatHesab? mahiyat = null) => new()
    {
        CompanyId = companyId, FinancialYearId = yearId, Code = code, Title = title, Level = level,
        ParentId = parentId, AccountGroupId = groupId, CanPost = canPost, Mahiyat = mahiyat
    };

    /// <summary>The tree as HesabTreeDisplayViewModel.LoadTreeAsync builds it for "save as template".</summary>
    private static async Task<ObservableCollection<TreeNodeBase>> DisplayTreeAsync(TestHost host, int companyId, int yearId)
    {
        var tree = new ObservableCollection<TreeNodeBase>();
        var groups = new Dictionary<int, AccountGroupNode>();
        // Groups sorted by Order become the top-level nodes, as in the editor.
        foreach (var g in (await host.Get<IAccountGroupService>().GetAllWithAddSystemGroupsAsync(companyId, yearId)).OrderBy(g => g.Order))
        {
            groups[g.Id] = new AccountGroupNode
            {
                Id = g.Id, Title = g.Name, IsSystemGroup = g.IsSystemGroup, SystemType = g.SystemType, Order = g.Order, DefaultMahiyat = g.DefaultMahiyat
            };
            tree.Add(groups[g.Id]);
        }
        var hesabs = (await host.Get<IHesabService>().GetTreeStructureAsync(companyId, yearId)).ToList();
        var nodes = hesabs.ToDictionary(h => h.Id, h => new HesabNode
        {
            Id = h.Id, Code = h.Code, Title = h.Title, Level = h.Level, CanPost = h.CanPost, IsActive = h.IsActive,
            AccountGroupId = h.AccountGroupId, Mahiyat = h.Mahiyat
        });
        // An account goes under its parent node if that parent is in the set, otherwise under its
        // group node, otherwise at the top level.
        foreach (var h in hesabs)
        {
            if (h.ParentId.HasValue && nodes.TryGetValue(h.ParentId.Value, out var parent)) parent.Children.Add(nodes[h.Id]);
            else if (h.AccountGroupId.HasValue && groups.TryGetValue(h.AccountGroupId.Value, out var group)) group.Children.Add(nodes[h.Id]);
            else tree.Add(nodes[h.Id]);
        }
        return tree;
    }

    /// <summary>Every account as code|title|level|parent code|group name|can post|active|nature, sorted.</summary>
    private static async Task<List<string>> TreeShapeAsync(TestHost host, int companyId, int yearId)
    {
        using var context = host.Get<AppDbContext>();
        // Include loads the parent and the group so that their code and name can go into each
        // string. Ordinal sorting makes two years comparable whatever order their rows were
        // inserted in.
        return (await context.Set<Hesab>().Include(h => h.ParentAccount).Include(h => h.AccountGroup)
                .Where(h => h.CompanyId == companyId && h.FinancialYearId == yearId).ToListAsync())
            .Select(h => $"{h.Code}|{h.Title}|{h.Level}|{h.ParentAccount?.Code}|{h.AccountGroup?.Name}|{h.CanPost}|{h.IsActive}|{h.Mahiyat}")
            .OrderBy(s => s, StringComparer.Ordinal).ToList();
    }
}
