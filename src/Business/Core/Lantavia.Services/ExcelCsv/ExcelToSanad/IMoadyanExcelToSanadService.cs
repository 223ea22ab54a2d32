/*
 * Declares an asynchronous contract that builds a list of Sanad records from the Excel file at
 * filePath, using a column mapping and two-column account info.
 */
using System;
using System.Collections.Generic;
using ClosedXML.Excel;
using Lantavia.Core.Enums;

namespace Lantavia.Business.Services.ExcelCsv.ExcelToSanad
{
    public interface IMoadyanExcelToSanadService
    {
        /// <summary>
        /// Progress reporting is optional and defaults to null, and isFromSales defaults to true.
        /// </summary>
        System.Threading.Tasks.Task<List<Core.Models.DataBase.Sanad>>
            MakeSanadFromMoadyanExcelWithProgressBarAsync(
                string filePath,
                MoadyanExcelToSanadColumnMapping mapping,
                Core.Models.Excel.ExcelHesabInfo2col _hesabInfo,
                IProgress<(int Percent, string Message, string ItemText, string ErrorText)> progress = null, bool isFromSales=true);

    }
}
