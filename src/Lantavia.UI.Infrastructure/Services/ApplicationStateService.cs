/*
 * Keeps the current company id and financial year id in memory and raises PropertyChanged when
 * either one changes. The setters raise the event only when the new value differs, while the two
 * Notify methods raise it unconditionally, so listeners can be told to refresh even when the id
 * stays the same.
 */
using System.ComponentModel;
using Lantavia.Core.Interfaces.Services;

namespace Lantavia.Business.Services
{
    /// <summary>
    /// ApplicationStateService — INotifyPropertyChanged + strongly typed setters
    /// </summary>
    public class ApplicationStateService : IApplicationStateService, INotifyPropertyChanged
    {
        private int _currentCompanyId = 0;
        private int _currentFinancialYearId = 0;

        /// <summary>
        /// Sets the fields directly, so construction raises no PropertyChanged event.
        /// </summary>
        public ApplicationStateService(int companyId, int financialYearId)
        {
            _currentCompanyId = companyId;
            _currentFinancialYearId = financialYearId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int CurrentCompanyId
        {
            get => _currentCompanyId;
            set
            {
                // Assigning the value already held, for example 5 over 5, raises nothing.
                if (_currentCompanyId != value)
                {
                    _currentCompanyId = value;
                    OnPropertyChanged(nameof(CurrentCompanyId));
                }
            }
        }

        public int CurrentFinancialYearId
        {
            get => _currentFinancialYearId;
            set
            {
                if (_currentFinancialYearId != value)
                {
                    _currentFinancialYearId = value;
                    OnPropertyChanged(nameof(CurrentFinancialYearId));
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional makes this a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Bypasses the setter's equality guard, so listeners re-read CurrentCompanyId even though
        /// the id itself did not change.
        /// </summary>
        public void NotifyCurrentCompanyInfoChanged()
        {
            OnPropertyChanged(nameof(CurrentCompanyId));
        }
        public void NotifyCurrentFinancialYearInfoChanged()
        {
            OnPropertyChanged(nameof(CurrentFinancialYearId));
        }
    }
}
