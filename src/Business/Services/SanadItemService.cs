/*
 * Applies the same validate-then-save pattern to SanadItem entities, with two read paths: all
 * items sharing a SanadId, or one item by Id with its Hesab and Sanad loaded. Each write is
 * awaited through the validator before the repository call and CompleteAsync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Lantavia.Business.Validation;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Business.Services
{
    public class SanadItemService : ISanadItemService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly SanadItemValidator _validator;

        public SanadItemService(IUnitOfWork unitOfWork, SanadItemValidator validator)
        {
            _unitOfWork = unitOfWork;
            _validator = validator;
        }

        public async Task<IEnumerable<SanadItem>> GetBySanadIdAsync(int sanadId, bool asNoTracking = false)
        {
            // An unknown sanadId gives an empty list, and no related entities are loaded here.
            var query = _unitOfWork.SanadItems.Query().Where(si => si.SanadId == sanadId);
            if (asNoTracking) query = query.AsNoTracking();
            return await query.ToListAsync();
        }

        public async Task<SanadItem> GetByIdAsync(int id, bool asNoTracking = false)
        {
            var query = _unitOfWork.SanadItems.Query().Where(si => si.Id == id);
            if (asNoTracking) query = query.AsNoTracking();
            // The two Include calls fetch Hesab and Sanad in the same query; FirstOrDefaultAsync
            // returns null for an unknown id.
            return await query.Include(si => si.Hesab).Include(si => si.Sanad).FirstOrDefaultAsync();
        }

        public async Task AddAsync(SanadItem item)
        {
            await _validator.ValidateForAddAsync(item);
            await _unitOfWork.SanadItems.AddAsync(item);
            await _unitOfWork.CompleteAsync();
        }

        public async Task UpdateAsync(SanadItem item)
        {
            // If validation throws, the item is not marked updated and nothing is saved.
            await _validator.ValidateForUpdateAsync(item);
            _unitOfWork.SanadItems.Update(item);
            await _unitOfWork.CompleteAsync();
        }

        public async Task DeleteAsync(int id)
        {
            // Uses the repository's own GetByIdAsync rather than the method above, so related
            // entities are not loaded; a missing id does nothing.
            var entity = await _unitOfWork.SanadItems.GetByIdAsync(id);
            if (entity != null)
            {
                await _validator.ValidateForDeleteAsync(id);
                _unitOfWork.SanadItems.Remove(entity);
                await _unitOfWork.CompleteAsync();
            }
        }
    }
}
