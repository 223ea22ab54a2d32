/*
 * Generic data-access contracts. IReadOnlyRepository covers lookups and queries, and IRepository
 * adds add, update, remove and existence checks. Neither interface has a save method, so changes
 * are persisted through IUnitOfWork.CompleteAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Lantavia.Core.Interfaces.Data
{
    /// <summary>
    /// رابط عمومی ریپازیتوری با قابلیت‌های پرکاربرد
    /// </summary>
    public interface IReadOnlyRepository<TEntity> where TEntity : class
    {
        // خواندن
        Task<TEntity> GetByIdAsync(int id, bool asNoTracking = false);
        Task<IEnumerable<TEntity>> GetAllAsync(bool asNoTracking = false);
        /// <summary>
        /// FindAsync has no asNoTracking parameter, unlike the other read methods.
        /// </summary>
        Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate);
        /// <summary>
        /// Query returns an IQueryable that callers can extend with further filters before
        /// enumerating it; asNoTracking asks for untracked entities.
        /// </summary>
        IQueryable<TEntity> Query(bool asNoTracking = false);
    }

    public interface IRepository<TEntity> : IReadOnlyRepository<TEntity> where TEntity : class
    {

        // افزودن / بروزرسانی / حذف
        Task AddAsync(TEntity entity);
        Task AddRangeAsync(IEnumerable<TEntity> entities);
        void Update(TEntity entity);
        void Remove(TEntity entity);
        void RemoveRange(IEnumerable<TEntity> entities);

        // بررسی وجود
        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> predicate);
    }
}
