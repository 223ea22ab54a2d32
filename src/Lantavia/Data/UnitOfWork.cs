/*
 * Groups one repository per entity type over a single AppDbContext, so changes staged through any
 * of them are saved together by CompleteAsync. At most one database transaction is held:
 * BeginTransaction reuses an open one, and commit or rollback end and release it, doing nothing
 * when none is open. Dispose releases any open transaction and then the context, so the
 * repositories cannot be used afterwards.
 */
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Models.DataBase;
using Microsoft.EntityFrameworkCore.Storage;

namespace Lantavia.Data
{
    /// <summary>
    /// واحد کاری روی AppDbContext: ریپازیتوری‌ها، ذخیره تغییرات و تراکنش
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        private readonly AppDbContext _context;
        private IDbContextTransaction _transaction;

        public UnitOfWork(AppDbContext context)
        {
            _context = context;
            Hesabs = new Repository<Hesab>(context);
            Sanads = new Repository<Sanad>(context);
            SanadItems = new Repository<SanadItem>(context);
            AccountGroups = new Repository<AccountGroup>(context);
            FinancialYears = new Repository<FinancialYear>(context);
            MyCompanies = new Repository<MyCompany>(context);
            LicenseInfos = new Repository<LicenseInfo>(context);
            LicenseActivations = new Repository<LicenseActivation>(context);
        }

        public IRepository<Hesab> Hesabs { get; }
        public IRepository<Sanad> Sanads { get; }
        public IRepository<SanadItem> SanadItems { get; }
        public IRepository<AccountGroup> AccountGroups { get; }
        public IRepository<FinancialYear> FinancialYears { get; }
        public IRepository<MyCompany> MyCompanies { get; }
        public IRepository<LicenseInfo> LicenseInfos { get; }
        public IRepository<LicenseActivation> LicenseActivations { get; }

        public Task<int> CompleteAsync() => _context.SaveChangesAsync();

        /// <summary>
        /// A second call while a transaction is open returns without starting a nested one.
        /// </summary>
        public void BeginTransaction() => _transaction ??= _context.Database.BeginTransaction();

        public void CommitTransaction()
        {
            _transaction?.Commit();
            EndTransaction();
        }

        public void RollbackTransaction()
        {
            _transaction?.Rollback();
            EndTransaction();
        }

        /// <summary>
        /// Clearing the field lets a later BeginTransaction start a fresh transaction.
        /// </summary>
        private void EndTransaction()
        {
            _transaction?.Dispose();
            _transaction = null;
        }

        public void Dispose()
        {
            // Ends the transaction before disposing the context, because the transaction runs on
            // that context's connection.
            EndTransaction();
            _context.Dispose();
        }
    }
}
