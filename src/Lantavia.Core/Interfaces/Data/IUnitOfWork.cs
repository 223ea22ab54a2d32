using System;
using System.Threading.Tasks;

namespace Lantavia.Core.Interfaces.Data
{
    /// <summary>
    /// IUnitOfWork
    /// پیاده سازی الگوی واحد کاری
    /// </summary>
    /// <summary>
    /// واحد کاری (Unit of Work)
    /// برای مدیریت تراکنش‌ها و هماهنگی بین ریپازیتوری‌ها
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Inherits IDisposable, so its owner disposes it after use; each property is one entity's
        /// repository.
        /// </summary>
        IRepository<Models.DataBase.Hesab> Hesabs { get; }
        IRepository<Models.DataBase.Sanad> Sanads { get; }
        IRepository<Models.DataBase.SanadItem> SanadItems { get; }
        IRepository<Models.DataBase.AccountGroup> AccountGroups { get; }
        IRepository<Models.DataBase.FinancialYear> FinancialYears { get; }
        IRepository<Models.DataBase.MyCompany> MyCompanies { get; }
        IRepository<Models.DataBase.LicenseInfo> LicenseInfos { get; }
        IRepository<Models.DataBase.LicenseActivation> LicenseActivations { get; }

        // اعمال تغییرات
        Task<int> CompleteAsync();

        //مدیریت تراکنش
        void BeginTransaction();
        /// <summary>
        /// Ends the transaction BeginTransaction opened, keeping its changes.
        /// </summary>
        void CommitTransaction();
        /// <summary>
        /// Ends it, discarding its changes.
        /// </summary>
        void RollbackTransaction();
    }
}
