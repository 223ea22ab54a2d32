/*
 * Holds the current company and financial year ids as shared, settable state, and raises change
 * notifications through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Lantavia.Core.Interfaces.Services
{
    public interface IApplicationStateService : INotifyPropertyChanged
    {
        int CurrentCompanyId { get; set; }
        int CurrentFinancialYearId { get; set; }

        void NotifyCurrentCompanyInfoChanged();
        void NotifyCurrentFinancialYearInfoChanged();
    }
}
