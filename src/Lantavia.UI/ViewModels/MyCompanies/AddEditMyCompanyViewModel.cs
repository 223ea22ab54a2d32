/*
 * Backs the dialog that creates or edits one of the user's companies, with bindable fields,
 * command wiring and the save and validation steps spread over three parts of one partial class.
 * Validation stays off until the first save attempt; after that, every change to Tins or Name is
 * checked again as it is made. SaveAsync builds a MyCompany from the fields, adds it when Id is 0
 * and updates it otherwise, then passes it to OnClose. Cancel passes null instead, so the opener
 * tells a save from a cancel by checking for null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Lantavia.Core.Interfaces.Services;
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Models.UI;
using Lantavia.UI.Helper;
using Lantavia.UI.Helper.CustomerMessageBox;

namespace Lantavia.UI.ViewModels.MyCompanies
{
    public partial class AddEditMyCompanyViewModel
    {
        #region پراپرتی ها

        /// <summary>
        /// Set by whoever opens the dialog; it receives the saved company, or null on cancel.
        /// </summary>
        public Action<MyCompany> OnClose { get; set; }

        #region پراپرتی های کلاس

        private int _id;

        /// <summary>
        /// 0 marks a new company; SaveAsync treats any other value as an edit of the stored record.
        /// </summary>
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _tins;

        public string Tins
        {
            get => _tins;
            set
            {
                // SetProperty returns true only when the value really changed, so an unchanged
                // assignment runs no validation.
                if (SetProperty(ref _tins, value))
                    ValidateTins();
            }
        }

        /// <summary>
        /// Has no change notification; SaveAsync copies it into the saved entity as it stands.
        /// </summary>
        public bool IsDefault { get; set; }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (SetProperty(ref _name, value))
                    ValidateName();
            }
        }

        private string _description;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        private string _address;

        public string Address
        {
            get => _address;
            set => SetProperty(ref _address, value);
        }

        private bool _isActive = true;

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        #endregion

        #region پراپرتی های در گیر با اعتبار سنجی

        /// <summary>
        /// False until SaveAsync sets it, so both validators return at once while the form is first
        /// filled in.
        /// </summary>
        private bool _isValidationEnabled;

        public bool IsValidationEnabled
        {
            get => _isValidationEnabled;
            set => SetProperty(ref _isValidationEnabled, value);
        }

        #endregion

        #region پراپرتی های مربوط به عنوان

        private string _formTitle;

        public string FormTitle
        {
            get => _formTitle;
            set => SetProperty(ref _formTitle, value);
        }

        #endregion
        #endregion


     

        #region فرامن ها

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand CloseDialogCommand { get; set; }

        #endregion
    }

    public partial class AddEditMyCompanyViewModel : NotifyDataErrorBase
    {
        #region سازنده

        #region سازنده بدون پارامتر

        public AddEditMyCompanyViewModel()
        {
            SetCommand();
        }

        #endregion

        #region سازنده با پارامتر

        public AddEditMyCompanyViewModel(IMyCompanyService companyService)
        {
            _companyService = companyService;
            SetCommand();
        }

        #endregion

        #endregion


        #region تنظیمات کلاس

        private readonly IMyCompanyService _companyService;

        /// <summary>
        /// Both constructors call this, so the commands exist whichever one the object was built
        /// with.
        /// </summary>
        private void SetCommand()
        {
            SaveCommand = new AsyncRelayCommand(SaveAsync, CanSave);
            CancelCommand = new RelayCommand(Cancel);
            CloseDialogCommand = new RelayCommand<MyCompany>(CloseDialog);
        }

        private void CloseDialog(MyCompany company)
        {
            OnClose?.Invoke(company);
        }

        #endregion
    }

    public partial class AddEditMyCompanyViewModel
    {
        #region عملیات نهایی

        private bool CanSave()
        {
            return true;
        }

        /// <summary>
        /// Turns validation on and runs both validators directly, because the setters skipped them
        /// while it was off; any error ends the save before the service is called.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                IsValidationEnabled = true;
                ValidateTins();
                ValidateName();

                if (HasErrors) return;

                // تنها در هنگام ساخت شرکت جدید چک کنیم که آیا به حداکثر حد خود رسیده‌ایم یا خیر
                // در حالت ویرایش، شرکت تازه ایجاد نمی‌شود و نباید خطا بدهیم
                if (Id == 0)
                {
                    // The limit is counted only for new companies, using the list
                    // GetAllAsync(true) returns; with 50 companies already in it, the 51st is
                    // refused.
                    var allCompanies = await _companyService.GetAllAsync(true); // شرکت های فعال
                    if (allCompanies.Count() >= 50)
                    {
                        CustomMessageBox.ShowDialog("حداکثر 50 شرکت مجاز به ثبت است.", "محدودیت نسخه", "W");
                        return;
                    }
                }

                var company = new MyCompany
                {
                    Id = this.Id,
                    Tins = this.Tins,
                    Name = this.Name,
                    Description = this.Description,
                    Address = this.Address,
                    IsActive = this.IsActive,
                    IsDefault = IsDefault
                };

                // The same Id test chooses between inserting and updating.
                if (Id == 0)
                    await _companyService.AddAsync(company);
                else
                    await _companyService.UpdateAsync(company);

                CloseDialog(company);
            }
            catch (InvalidOperationException ex)
            {
                // چون در سرویس‌ها اعتبارسنجی الزام شرکت فعال چک شد
                CustomMessageBox.ShowDialog(ex.Message, "اعتبارسنجی", "W");
            }
            catch (Exception ex)
            {
                // Adds the inner exception's message when there is one, going one level deep only.
                string errorMsg = ex.Message;
                if (ex.InnerException != null)
                {
                    errorMsg += "\n\nجزئیات بیشتر:\n" + ex.InnerException.Message;
                }
                CustomMessageBox.ShowDialog(errorMsg, "خطا", "E");
            }
        }

        private void Cancel()
        {
            CloseDialog(null);
        }

        #endregion

        #region مدیریت فرآیند اعتبار سنجی

        /// <summary>
        /// Clears old Tins errors, then adds at most one: a required error when empty or
        /// whitespace, otherwise a length error. Only the length is checked, so 11 or 14 characters
        /// pass and 12 fails.
        /// </summary>
        private void ValidateTins()
        {
            if (!IsValidationEnabled)
                return;

            ClearErrors(nameof(Tins));

            if (string.IsNullOrWhiteSpace(Tins))
                AddError(nameof(Tins), "شماره اقتصادی الزامی است.");
            else if (Tins.Length != 11 && Tins.Length != 14)
                AddError(nameof(Tins), "شماره اقتصادی باید یا 11 یا 14 رقم باشد.");
        }

        /// <summary>
        /// Same pattern as ValidateTins: whitespace-only counts as empty, and more than 200
        /// characters is an error, so 200 still passes.
        /// </summary>
        private void ValidateName()
        {
            if (!IsValidationEnabled)
                return;
            ClearErrors(nameof(Name));

            if (string.IsNullOrWhiteSpace(Name))
                AddError(nameof(Name), "نام شرکت الزامی است.");
            else if (Name.Length > 200)
                AddError(nameof(Name), "نام شرکت نمی‌تواند بیش از 200 کاراکتر باشد.");
        }


        #endregion
    }
}
