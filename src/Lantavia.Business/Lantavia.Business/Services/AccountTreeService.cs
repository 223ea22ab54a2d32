/*
 * Replaces a company's chart of accounts for one financial year with a tree of group and account
 * nodes, and saves or loads such trees as JSON template files. ReplaceEntireTreeAsync works inside
 * one unit-of-work transaction. It deletes the year's accounts and groups, walks the tree through
 * CollectHesabRecursiveFromTree to build linked entities, saves the groups so their keys exist,
 * then copies those keys onto the accounts and saves them. LoadTemplateAsync passes the raw JSON
 * through EnsureTemplateTypes before deserializing, so each "$type" name must resolve to a tree
 * node type or a type from the node model's assembly.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.General;

namespace Lantavia.Business.Services
{
    public class AccountTreeService : IAccountTreeService
    {
        /// <summary>
        /// Supplies the repositories, the save call and the transaction; every database step in
        /// this class goes through it.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly IAccountGroupService _accountGroupService;

        public AccountTreeService(IUnitOfWork unitOfWork, IAccountGroupService accountGroupService)
        {
            _unitOfWork = unitOfWork;
        }
        public async Task ReplaceEntireTreeAsync(int companyId, int financialYearId, IEnumerable<TreeNodeBase> treeItems)
        {
            // Empty input throws before the transaction begins, so nothing is deleted.
            if (treeItems == null || !treeItems.Any())
                throw new InvalidOperationException("درخت ورودی خالی است.");

            // Deletes and inserts share this transaction, so a failure in any later save is rolled
            // back in the catch block together with the deletes.
            _unitOfWork.BeginTransaction();

            try
            {
                // Only rows for this company and year are removed.
                var hesabsToDelete = await _unitOfWork.Hesabs.Query(false)
                    .Where(h => h.CompanyId == companyId && h.FinancialYearId == financialYearId)
                    .ToListAsync();
                if (hesabsToDelete.Any())
                    _unitOfWork.Hesabs.RemoveRange(hesabsToDelete);

                // System groups are stored with null CompanyId and FinancialYearId, so they never
                // match this filter; they survive and can be reused below.
                var groupsToDelete = await _unitOfWork.AccountGroups.Query(false)
                    .Where(g => g.CompanyId == companyId && g.FinancialYearId == financialYearId)
                    .ToListAsync();
                if (groupsToDelete.Any())
                    _unitOfWork.AccountGroups.RemoveRange(groupsToDelete);

                // The deletes are saved as their own step, ahead of the group save and the account
                // save.
                await _unitOfWork.CompleteAsync();

                // Phase 1: Build AccountGroup entities from root AccountGroupNodes and collect their Hesabs recursively
                var groupsToInsert = new List<AccountGroup>();
                // Accounts are built in tree order here but are not added to the context until
                // their groups have keys.
                var hesabsToInsert = new List<Hesab>();
                // Map from HesabNode (in-memory node) to created Hesab entity (for post-save parent linking)
                var nodeToHesabEntity = new Dictionary<HesabNode, Hesab>();

                // Detect existing system groups to avoid duplicates
                var existingSystemGroups = await _unitOfWork.AccountGroups.Query(false)
                    .Where(g => g.SystemType != null)
                    .ToListAsync();

                // Only AccountGroupNode and HesabNode roots are handled; a root of any other type
                // is skipped with its whole subtree.
                foreach (var root in treeItems)
                {
                    if (root is AccountGroupNode gnode)
                    {
                        // System groups are stored globally (CompanyId = null, FinancialYearId = null)
                        int? gCompanyId = gnode.IsSystemGroup ? (int?)null : (int?)companyId;
                        // For example, a non-system group for company 5 and year 3 gets CompanyId
                        // 5 and FinancialYearId 3, while a system group gets null for both.
                        int? gFinancialYearId = gnode.IsSystemGroup ? (int?)null : (int?)financialYearId;

                        AccountGroup groupEntity;
                        // System groups are matched only by Name against the list loaded before
                        // this loop.
                        if (gnode.IsSystemGroup)
                        {
                            // Reuse an existing system group with the same title
                            groupEntity = existingSystemGroups.FirstOrDefault(g => g.Name == gnode.Title);
                        }
                        else
                        {
                            // Two root group nodes with the same title share one entity, so both
                            // subtrees' accounts land in the same group.
                            groupEntity = groupsToInsert.FirstOrDefault(g =>
                                g.Name == gnode.Title && g.CompanyId == companyId && g.FinancialYearId == financialYearId);
                        }

                        // A reused group keeps its stored Order, SystemType and DefaultMahiyat;
                        // the node's values are applied only to a new entity.
                        if (groupEntity == null)
                        {
                            groupEntity = new AccountGroup
                            {
                                Name = gnode.Title,
                                CompanyId = gCompanyId,
                                FinancialYearId = gFinancialYearId,
                                Order = gnode.Order,
                                SystemType = gnode.IsSystemGroup ? gnode.SystemType : null,
                                DefaultMahiyat = gnode.DefaultMahiyat       // transfer DefaultMahiyat
                            };
                            groupsToInsert.Add(groupEntity);
                        }

                        // Recursively collect Hesab entities for this group's descendants (only HesabNodes)
                        CollectHesabRecursiveFromTree(gnode, groupEntity, null, nodeToHesabEntity, hesabsToInsert, companyId, financialYearId);
                    }
                    else if (root is HesabNode hroot)
                    {
                        // Top-level HesabNodes are collected without a group
                        CollectHesabRecursiveFromTree(root, null, null, nodeToHesabEntity, hesabsToInsert, companyId, financialYearId);
                    }
                }

                // Only groups are added before this save.
                if (groupsToInsert.Any())
                    await _unitOfWork.AccountGroups.AddRangeAsync(groupsToInsert);

                // Save to persist AccountGroup.Id
                await _unitOfWork.CompleteAsync();

                // Phase 2: Assign group links for Hesab entities using the in-memory mapping (avoid re-querying by FullPath)
                // Now that AccountGroup.Id is populated, assign it to the Hesab entities created in Phase 1.
                foreach (var kvp in nodeToHesabEntity)
                {
                    // Top-level accounts built without a group have no AccountGroup navigation and
                    // keep a null AccountGroupId.
                    var entity = kvp.Value;
                    // If AccountGroup navigation was assigned during Phase 1, assign scalar AccountGroupId now and clear navigation.
                    if (entity.AccountGroup != null)
                    {
                        // A reused system group already has its database key, and a new group
                        // received its key from the save above; both go through this same
                        // assignment.
                        entity.AccountGroupId = entity.AccountGroup.Id;
                        // Clear navigation to avoid EF trying to insert/save the AccountGroup via navigation again
                        entity.AccountGroup = null;
                    }
                }

                // ParentAccount navigations are still set, so EF Core can link each child to its
                // parent when the whole batch is inserted in one save.
                if (hesabsToInsert.Any())
                    await _unitOfWork.Hesabs.AddRangeAsync(hesabsToInsert);

                await _unitOfWork.CompleteAsync();

                // Reached only after all three saves succeed.
                _unitOfWork.CommitTransaction();
            }
            catch
            {
                // A failure while rolling back is swallowed so that the bare throw rethrows the
                // original exception with its stack.
                try { _unitOfWork.RollbackTransaction(); } catch { }
                throw;
            }
        }

        // Recursively collect Hesab entities from tree (in-memory). Assign AccountGroup navigation and ParentAccount navigation for in-memory linking.
        private void CollectHesabRecursiveFromTree(
            TreeNodeBase node,
            AccountGroup groupEntity,
            Hesab parentHesabEntity,
            Dictionary<HesabNode, Hesab> nodeToEntity,
            List<Hesab> accumulator,
            int companyId,
            int financialYearId)
        {
            // The node's runtime type decides whether an account is created and which parent its
            // children receive.
            if (node is HesabNode hnode)
            {
                // Each account is stamped with CreatedBy "System" and a UTC creation time.
                var entity = new Hesab
                {
                    Code = hnode.Code,
                    Title = hnode.Title,
                    Level = hnode.Level,
                    CanPost = hnode.CanPost,
                    IsActive = hnode.IsActive,
                    CompanyId = companyId,
                    FinancialYearId = financialYearId,
                    CreatedBy = "System",
                    CreatedDate = DateTime.UtcNow,
                    AccountGroup = groupEntity,               // navigation (we assign both for clarity)
                    AccountGroupId = groupEntity?.Id,         // scalar (may be unset now, fixed later)
                    ParentAccount = parentHesabEntity,        // navigation (we assign both)
                    ParentId = parentHesabEntity?.Id,         // scalar
                    Mahiyat = hnode.Mahiyat
                };

                // Compute FullPath
                entity.FullPath = HesabHelper.BuildFullPath(entity);

                // A parent is added before its children, so the list is in pre-order: parent,
                // child, grandchild.
                accumulator.Add(entity);
                // If the same node instance is reached twice, this entry is overwritten while both
                // entities stay in the accumulator.
                nodeToEntity[hnode] = entity;

                // For HesabNode children
                foreach (var child in node.Children)
                {
                    // Children inherit this account's group and take this entity as their parent;
                    // a group node nested below resets the parent to null for its own children.
                    CollectHesabRecursiveFromTree(child, groupEntity, entity, nodeToEntity, accumulator, companyId, financialYearId);
                }
            }
            else if (node is AccountGroupNode agNode)
            {
                // Children of a group start without a parent Hesab
                foreach (var child in node.Children)
                    CollectHesabRecursiveFromTree(child, groupEntity, null, nodeToEntity, accumulator, companyId, financialYearId);
            }
            else
            {
                // For other node types, just continue recursion
                foreach (var child in node.Children)
                    CollectHesabRecursiveFromTree(child, groupEntity, parentHesabEntity, nodeToEntity, accumulator, companyId, financialYearId);
            }
        }

        // ذخیره و بارگذاری قالب
        public Task SaveTemplateAsync(string folderPath, string fileName, ObservableCollection<TreeNodeBase> tree)
        {
            // The file work runs on a pool thread; exceptions surface when the returned task is
            // awaited.
            return Task.Run(() =>
            {
                // CreateDirectory also creates any missing intermediate folders.
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                var fullPath = Path.Combine(folderPath, fileName);
                // TypeNameHandling.Objects writes a "$type" on each object so node subclasses
                // round-trip; LoadTemplateAsync reads with the same setting and checks those names
                // first.
                var settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    Formatting = Formatting.Indented,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore
                };

                var json = JsonConvert.SerializeObject(tree, settings); // tree شامل همه ریشه‌ها
                // An existing file with the same name is overwritten.
                File.WriteAllText(fullPath, json);
            });
        }

        public Task<ObservableCollection<TreeNodeBase>> LoadTemplateAsync(string folderPath, string fileName)
        {
            return Task.Run(() =>
            {
                var fullPath = Path.Combine(folderPath, fileName);
                // A missing file yields an empty tree rather than an error.
                if (!File.Exists(fullPath))
                    return new ObservableCollection<TreeNodeBase>();

                var json = File.ReadAllText(fullPath);
                // Validation runs before deserialization, so a rejected type name is never
                // instantiated.
                EnsureTemplateTypes(json);
                var settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Objects,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore
                };

                var tree = JsonConvert.DeserializeObject<ObservableCollection<TreeNodeBase>>(json, settings);
                // JSON text "null" deserializes to null and is turned into an empty tree.
                return tree ?? new ObservableCollection<TreeNodeBase>();
            });
        }

        // Template files may only name tree node types or types from the model assembly.
        private static void EnsureTemplateTypes(string json)
        {
            // Blank text is not checked here; it passes on to the deserializer.
            if (string.IsNullOrWhiteSpace(json))
                return;

            // A scalar at the root has no properties, so there is nothing to check.
            if (!(JToken.Parse(json) is JContainer root))
                return;

            var modelAssembly = typeof(TreeNodeBase).Assembly;
            // Descendants reaches every nesting level, so type names inside deep children are
            // checked too.
            foreach (var property in root.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type")
                    continue;

                // A "$type" whose value is not a string gets a null name and is rejected below.
                var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                // With throwOnError false, a name that cannot be resolved returns null and is
                // rejected.
                var type = typeName == null ? null : Type.GetType(typeName, false);
                // A type passes if it derives from TreeNodeBase or lives in the same assembly; any
                // other type stops loading, and the message names the offending type.
                if (type == null || (!typeof(TreeNodeBase).IsAssignableFrom(type) && type.Assembly != modelAssembly))
                    throw new JsonSerializationException($"Unsupported type in template: {typeName}");
            }
        }
    }
}
