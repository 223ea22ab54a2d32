/*
 * Sets up the tax-system (Moadian) purchase invoice import by reusing the Moadian sales Excel flow
 * from its base class. It passes every dependency through, including the Excel-to-document
 * service. It then switches the flow to purchases and replaces the page title and the file dialog
 * title.
 */
using Lantavia.Business.Services.ExcelCsv.ExcelToSanad;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    public class MoadianBuyExcelViewModel : MoadianSalesExcelViewModel
    {
        public MoadianBuyExcelViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService, IMoadyanExcelToSanadService exceltoSanadService) : base(unitOfWork, appState, financialYearService, companyService, exceltoSanadService)
        {
            // With the flag false, the inherited sales logic treats the rows as purchase invoices.
            IsForSales = false;
            CurrentImportTitle = "ثبت سند حسابداری بر اساس اطلاعات صورتحساب‌های خرید سامانه مودیان از فایل اکسل";
        }
        /// <summary>
        /// This constructor leaves the flag and the title at the base class values.
        /// </summary>
        public MoadianBuyExcelViewModel() { }
        /// <summary>
        /// Only the file picker caption differs from the base.
        /// </summary>
        protected override string DialogTitle => "انتخاب فایل خرید (Excel یا CSV)";
    }
}
