/*
 * Wraps a FinancialYear record for display and selection. The constructor copies the record's
 * fields into change-notifying properties, and two read-only properties turn the stored start and
 * end values into date strings through DateConverter. No reference to the record is kept, so edits
 * made through these properties do not reach the FinancialYear passed in.
 */
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using Lantavia.UI.ViewModels;

namespace Lantavia.Core.Models.UI
{
    public class FinancialYearDisplay : ViewModelBase
    {
        /// <summary>
        /// Copies each field once. RowNumber and IsSelected are not taken from the model and start
        /// at 0 and false. A null model throws NullReferenceException at the first field read.
        /// </summary>
        public FinancialYearDisplay(FinancialYear model)
        {
            Id = model.Id;
            Title = model.Title;
            // The model's StartDateUnix and EndDateUnix values go into the UnixMs properties
            // unchanged, with no unit conversion here.
            StartDateUnixMs = model.StartDateUnix;
            EndDateUnixMs = model.EndDateUnix;
            IsActive = model.IsActive;
            CompanyId = model.CompanyId;
            IsDefault = model.IsDefault;
            IsClosed = model.IsClosed;
        }

        public int RowNumber { get; set; }
        public int Id { get; set; }
        public int CompanyId { get; set; }

        private string _title;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private long _startDateUnixMs;

        public long StartDateUnixMs
        {
            get => _startDateUnixMs;
            set => SetProperty(ref _startDateUnixMs, value);
        }

        private long _endDateUnixMs;

        public long EndDateUnixMs
        {
            get => _endDateUnixMs;
            set => SetProperty(ref _endDateUnixMs, value);
        }

        private bool _isActive;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        private bool _isDefault;

        public bool IsDefault
        {
            get => _isDefault;
            set => SetProperty(ref _isDefault, value);
        }

        private bool _isClosed;

        public bool IsClosed
        {
            get => _isClosed;
            set => SetProperty(ref _isClosed, value);
        }

        private bool _isSelected = false;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Computed on every read from StartDateUnixMs rather than stored, so it always matches the
        /// current value. The StartDateUnixMs setter makes no OnPropertyChanged call under this
        /// name.
        /// </summary>
        public string StartDateShamsi
        {
            get
            {
                return DateConverter.ConvertUnixToPersianDate(StartDateUnixMs);
            }
        }

        public string EndDateShamsi
        {
            get
            {
                return DateConverter.ConvertUnixToPersianDate(EndDateUnixMs);
            }
        }
    }
}
