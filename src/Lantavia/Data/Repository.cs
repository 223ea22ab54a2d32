/*
 * Generic data access over one Entity Framework Core set taken from an AppDbContext. Reads either
 * track the returned entities or, when asNoTracking is true, return detached ones. Add, update and
 * remove only stage changes in the context, and nothing reaches the database until the context
 * saves.
 */
using System.Linq.Expressions;
using Lantavia.Core.Interfaces.Data;
using Microsoft.EntityFrameworkCore;

namespace Lantavia.Data
{
    /// <summary>
    /// ریپازیتوری عمومی روی AppDbContext
    /// </summary>
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        private readonly DbSet<TEntity> _set;

        public Repository(AppDbContext context)
        {
            _set = context.Set<TEntity>();
        }

        /// <summary>
        /// FindAsync looks up the primary key and can return an already tracked instance without
        /// querying. The no-tracking path instead expects an int property named Id and always
        /// queries the database.
        /// </summary>
        public async Task<TEntity> GetByIdAsync(int id, bool asNoTracking = false) =>
            asNoTracking
                ? await _set.AsNoTracking().FirstOrDefaultAsync(e => EF.Property<int>(e, "Id") == id)
                : await _set.FindAsync(id);

        public async Task<IEnumerable<TEntity>> GetAllAsync(bool asNoTracking = false) => await Query(asNoTracking).ToListAsync();

        /// <summary>
        /// Always tracks its results, unlike the other reads, which take an asNoTracking flag.
        /// </summary>
        public async Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate) => await _set.Where(predicate).ToListAsync();

        public IQueryable<TEntity> Query(bool asNoTracking = false) => asNoTracking ? _set.AsNoTracking() : _set;

        public async Task AddAsync(TEntity entity) => await _set.AddAsync(entity);

        public async Task AddRangeAsync(IEnumerable<TEntity> entities) => await _set.AddRangeAsync(entities);

        public void Update(TEntity entity) => _set.Update(entity);

        public void Remove(TEntity entity) => _set.Remove(entity);

        public void RemoveRange(IEnumerable<TEntity> entities) => _set.RemoveRange(entities);

        public Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate) => _set.AnyAsync(predicate);
    }
}
