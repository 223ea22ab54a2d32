using System;
using System.Linq;
using System.Threading.Tasks;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.Core.Enums;

namespace Lantavia.Business.Checkers
{
    /// <summary>
    /// بررسی‌های مربوط به انتخاب شرکت و سال مالی
    /// </summary>
    public class ApplicationStateChecker
    {
        private readonly IApplicationStateService _appState;
        private readonly IMyCompanyService _companyService;
        private readonly IFinancialYearService _financialYearService;
        private readonly IHesabService _hesabService;
        private readonly IServiceProvider _serviceProvider;

        public ApplicationStateChecker(
            IApplicationStateService appState,
            IMyCompanyService companyService,
            IFinancialYearService financialYearService,
            IHesabService hesabService,
            IServiceProvider serviceProvider)
        {
            _appState = appState;
            _companyService = companyService;
            _financialYearService = financialYearService;
            _hesabService = hesabService;
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// بررسی وجود حداقل یک شرکت در سیستم
        /// اگر شرکت وجود نداشت، پیام خطا نمایش می‌دهد
        /// </summary>
        /// <returns>true اگر شرکت وجود داشت، false اگر وجود نداشت</returns>
        public async Task<bool> EnsureExitAnyCompanyAsync()
        {
            var companies = await _companyService.GetAllAsync(true);

            // An empty result shows the message here before returning false, so callers only need
            // the returned flag.
            if (!companies.Any())
            {
                CMessageBox.Show(
                    "هیچ شرکتی در سیستم تعریف نشده است.\nلطفاً ابتدا شرکت جدید تعریف کنید.",
                    "", CMessageBoxButton.OK, "I", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// بررسی وجود حداقل یک سال مالی برای شرکت فعلی
        /// اگر سال مالی وجود نداشت، پیام خطا نمایش می‌دهد
        /// </summary>
        /// <returns>true اگر سال مالی وجود داشت، false اگر وجود نداشت</returns>
        public async Task<bool> EnsureExitAnyFinancialYearAsync()
        {
            // Only the current company narrows this query, and its id is not checked for being
            // selected.
            var financialYears = await _financialYearService.GetAllAsync(_appState.CurrentCompanyId, true);

            if (!financialYears.Any())
            {
                CMessageBox.Show(
                    "هیچ سال مالی برای شرکت انتخاب\u200cشده تعریف نشده است.\nلطفاً سال مالی جدید ایجاد کنید.",
                    "", CMessageBoxButton.OK, "I", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// بررسی وجود حداقل یک حساب در درخت حسابی
        /// اگر درخت حسابی خالی بود، پیام خطا نمایش می‌دهد
        /// </summary>
        /// <returns>true اگر درخت حسابی وجود داشت، false اگر خالی بود</returns>
        public async Task<bool> EnsureExitAnyHesabTreeAsync()
        {
            // The lookup is scoped to both the current company and the current financial year,
            // read at call time. Neither id is checked here for being selected.
            var hesabs = await _hesabService.GetAllAsync(
                _appState.CurrentCompanyId,
                _appState.CurrentFinancialYearId);

            if (!hesabs.Any())
            {
                CMessageBox.Show(
                    "درخت حسابی برای شرکت و سال مالی جاری تعریف نشده است.\nلطفاً ابتدا درخت حساب را ایجاد کنید.",
                    "", CMessageBoxButton.OK, "I", null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// بررسی انتخاب شرکت و سال مالی
        /// </summary>
        /// <returns>خطای فارسی یا null در صورت موفقیت</returns>
        public string CheckCompanyFinancialYear()
        {
            // Company is checked before the financial year, so when neither is selected only the
            // company message comes back. An id of zero or below counts as not selected, and null
            // means both are set.
            if (_appState.CurrentCompanyId <= 0)
                return "شرکت انتخاب نشده است. لطفاً در بخش 'شرکت\u200Cهای من' یک شرکت انتخاب کنید.";

            if (_appState.CurrentFinancialYearId <= 0)
                return "سال مالی انتخاب نشده است. لطفاً در بخش 'مدیریت سال مالی' یک سال مالی انتخاب کنید.";

            return null;
        }
    }
}
