/*
 * Contract that turns an Excel file into a list of Sanad records. Progress is reported as a tuple
 * of percent, current step text, warning and error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.Excel;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IExcelToDocumentService
    {
        /// <summary>
        /// The two-column variant takes a column mapping plus fixed hesab info; isFromSales
        /// defaults to true.
        /// </summary>
        Task<List<Sanad>> MakeSanadFromExcel2colWithProgressBarAsync(string filePath, ExcelColumnMapping2col mapping, ExcelHesabInfo2col _hesabInfo, IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)>? progress = null,  bool isFromSales = true);
        /// <summary>
        /// The general variant takes the full allHesabs list instead of fixed two-column info.
        /// </summary>
        Task<List<Sanad>> MakeSanadFromExcelWithProgressBarAsync(string filePath, ExcelColumnMappingModel mapping, List<Hesab> allHesabs, IProgress<(int percent, string currentStepMessage, string warningMessage, string errorMessage)>? progress = null);
    }
}
