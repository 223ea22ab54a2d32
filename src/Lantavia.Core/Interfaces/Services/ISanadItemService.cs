/*
 * Declares adding, updating and deleting single document line items, where deletes go by id.
 */
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface ISanadItemService
    {
        Task AddAsync(SanadItem item);
        Task UpdateAsync(SanadItem item);
        Task DeleteAsync(int id);
    }
}
