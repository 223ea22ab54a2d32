/*
 * Sets up the bank purchase import by reusing the whole bank sales Excel flow from its base class.
 * It only switches that flow to purchases, then replaces the page title and the file dialog title.
 * The constructor dependencies pass straight through to the base.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Data;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.ViewModels.SanadSourceSystem.Excel.Base;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    public class BankBuyExcelViewModel : BankSalesExcelViewModel
    {
        public BankBuyExcelViewModel(IUnitOfWork unitOfWork, IApplicationStateService appState, IFinancialYearService financialYearService, IMyCompanyService companyService) : base(unitOfWork, appState, financialYearService, companyService)
        {
            // Clearing the flag makes the inherited sales import handle the file as purchase data.
            IsForSales = false;
            CurrentImportTitle = "ثبت سند حسابداری بر اساس اطلاعات خرید از فایل اکسل بانک و غیره";
        }
        /// <summary>
        /// This constructor sets neither the flag nor the title, so both keep whatever the base
        /// class gives them.
        /// </summary>
        public BankBuyExcelViewModel() { }
        /// <summary>
        /// Only the file picker caption differs from the base.
        /// </summary>
        protected override string DialogTitle => "انتخاب فایل خرید (Excel یا CSV)";
    }
}
