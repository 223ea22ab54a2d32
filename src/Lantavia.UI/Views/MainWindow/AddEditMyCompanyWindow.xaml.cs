/*
 * Lets the user view and save the stored company record. The window is its own DataContext, fills
 * Company from CompanyStorageService.Load while it is being built, and writes it back through
 * CompanyStorageService.Save when OkCommand runs. Because LoadCompany swaps in a new object, the
 * Company setter raises PropertyChanged so bindings move to it. Load and save exceptions are shown
 * in a message box instead of being thrown to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;
using System.Runtime.CompilerServices;

namespace Lantavia.UI.Views.MainWindow
{
    // AddEditMyCompanyWindow.xaml.cs

    public partial class AddEditMyCompanyWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// LoadCompany replaces this object outright, so the setter's notification is what moves
        /// bound controls to the new instance.
        /// </summary>
        private MyCompany _company;
        public MyCompany Company
        {
            get => _company;
            set
            {
                _company = value;
                OnPropertyChanged(nameof(Company));
            }
        }

        public string TextofOkButton => "ذخیره";
        public System.Windows.Input.ICommand OkCommand { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }

        public AddEditMyCompanyWindow()
        {
            // Company starts as an empty MyCompany, and it stays in place if LoadCompany below
            // throws.
            InitializeComponent();

            // ایجاد مدل با مقادیر پیش‌فرض
            Company = new MyCompany();

            // مقداردهی کامندها
            OkCommand = new RelayCommand(Save);
            CancelCommand = new RelayCommand(close);

            // تنظیم DataContext برای binding
            this.DataContext = this;

            // بارگذاری اطلاعات ذخیره‌شده
            LoadCompany();
        }

        private void close()
        {
            this.Close();
        }

        /// <summary>
        /// ذخیره اطلاعات شرکت
        /// </summary>
        private void Save()
        {
            try
            {
                CompanyStorageService.Save(Company);
                MessageBox.Show("اطلاعات با موفقیت ذخیره شد.", "موفق", MessageBoxButton.OK, MessageBoxImage.Information);
                // The window closes only after a successful save. On failure the catch leaves it
                // open with the user's edits, so they can try again.
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در ذخیره اطلاعات\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadCompany()
        {
            try
            {
                Company = CompanyStorageService.Load();
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در بارگذاری اطلاعات\n" + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The Company setter passes its name explicitly. CallerMemberName fills in the name only
        /// for callers that omit the argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
