/*
 * Moves data from the database file at oldDbPath into the given company and financial year, with
 * optional progress reporting.
 */
using System;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Services
{
    public interface ITransferOldDatabaseDataToNewService
    {
        Task MigrateFromOldDatabaseWithProgressBarAsync(string oldDbPath, int companyId, int financialYearId, IProgress<(int Percent, string MainStatus, string WarningMessage, string ErrorMessage)> progress = null);
    }
}
