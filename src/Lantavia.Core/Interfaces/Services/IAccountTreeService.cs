/*
 * Declares account tree operations. Replacing the tree is scoped to one company and financial
 * year, while a tree of nodes can be saved to or loaded from a named template file in a folder.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Lantavia.Core.Models;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IAccountTreeService
    {
        Task ReplaceEntireTreeAsync(int companyId, int financialYearId, IEnumerable<TreeNodeBase> treeItems);
        Task SaveTemplateAsync(string folderPath, string fileName, ObservableCollection<TreeNodeBase> tree);
        Task<ObservableCollection<TreeNodeBase>> LoadTemplateAsync(string folderPath, string fileName);
    }
}
