/*
 * Holds a MyCompany record's fields in change-notifying properties, plus a selection flag and a
 * row number that the record does not supply. The single constructor at the end of the class
 * copies every field once and keeps no reference to the record.
 */
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.ViewModels;

namespace Lantavia.Core.Models.UI
{
    public class MyCompanyDisplay : ViewModelBase
    {
        /// <summary>
        /// RowNumber and Id are plain auto-properties, so changing them raises no property-change
        /// notice. RowNumber stays 0 until the caller sets it.
        /// </summary>
        public int RowNumber { get; set; }
        public int Id { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _tins;

        public string Tins
        {
            get => _tins;
            set => SetProperty(ref _tins, value);
        }

        private string _address;

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        private string _description;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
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

        /// <summary>
        /// Starts false and is never read from or written to MyCompany here.
        /// </summary>
        private bool _isSelected = false;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// A null model throws NullReferenceException on the first field read.
        /// </summary>
        public MyCompanyDisplay(MyCompany model)
        {
            Id = model.Id;
            Name = model.Name;
            Tins = model.Tins;
            Address = model.Address;
            Description = model.Description;
            IsActive = model.IsActive;
            IsDefault = model.IsDefault;
        }
    }
}
