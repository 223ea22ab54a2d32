using System;
using System.Threading.Tasks;
using Lantavia.Core.Exceptions;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.OldDatabase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface ITransferOldDatabaseDataToNewService
    {
        Task MigrateFromOldDatabaseWithProgressBarAsync(string oldDbPath, int companyId, int financialYearId, IProgress<(int percent, string message, string remaining, string elapsed)> progress = null);
    }
}
