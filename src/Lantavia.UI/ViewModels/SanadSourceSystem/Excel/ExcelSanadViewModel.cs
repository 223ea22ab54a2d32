/*
 * Lists the Excel sources a user can pick from to build accounting documents, and sends each pick
 * to a handler supplied by the caller. The constructor fills a fixed list of five option cards for
 * the view to bind to. SelectExcelSourceCommand forwards the chosen enum value to the stored
 * handler. That handler can come from the constructor or from SetOnSelected. If no handler has
 * been set, selecting an option does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.SanadSourceSystem.Excel
{
    public class ExcelSanadViewModel : NotifyDataErrorBase
    {
        #region Fields

        /// <summary>
        /// Stays null after the parameterless constructor until SetOnSelected is called, and the
        /// command's null check turns a selection into a no-op meanwhile.
        /// </summary>
        private Func<ExcelSanadSourceEnum, Task>? _onSelected;

        #endregion

        #region Properties

        public ObservableCollection<ExcelSourceOption> ExcelSourceOptions { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// Used when the handler is not yet known. Callers must call SetOnSelected before
        /// selections have any effect.
        /// </summary>
        public ExcelSanadViewModel()
        {
            ExcelSourceOptions = new ObservableCollection<ExcelSourceOption>(GetExcelSourceOptions());
            // The lambda reads _onSelected each time the command runs rather than capturing it
            // here, so a handler assigned later is the one that gets called. The returned Task is
            // not awaited.
            SelectExcelSourceCommand = new RelayCommand<ExcelSanadSourceEnum>(source => _onSelected?.Invoke(source));
        }

        /// <summary>
        /// The handler is stored before the command is built, though the lambda would also see a
        /// later assignment.
        /// </summary>
        public ExcelSanadViewModel(Func<ExcelSanadSourceEnum, Task> onSelected)
        {
            _onSelected = onSelected;
            ExcelSourceOptions = new ObservableCollection<ExcelSourceOption>(GetExcelSourceOptions());
            SelectExcelSourceCommand = new RelayCommand<ExcelSanadSourceEnum>(source => _onSelected?.Invoke(source));
        }

        #endregion

        #region Methods

        /// <summary>
        /// تنظیم نحوه هندل انتخاب سورس
        /// </summary>
        public void SetOnSelected(Func<ExcelSanadSourceEnum, Task> onSelected)
        {
            // Replaces any earlier handler, including the one given to the constructor.
            _onSelected = onSelected;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Its parameter must be an ExcelSanadSourceEnum value, usually the SourceType of the
        /// clicked option.
        /// </summary>
        public ICommand SelectExcelSourceCommand { get; }

        #endregion

        #region Helpers

        /// <summary>
        /// Iterator method that the constructors enumerate once into the collection. The yield
        /// order therefore fixes the order in which the options appear.
        /// </summary>
        private IEnumerable<ExcelSourceOption> GetExcelSourceOptions()
        {
            yield return new ExcelSourceOption
            {
                SourceType = ExcelSanadSourceEnum.MoadianSales,
                DisplayName = "اکسل فروش مودیان",
                Description = "ثبت اسناد فروش بر اساس فایل اکسل مودیان",
                IconKind = PackIconKind.MicrosoftExcel,
                IconColor = "#2E7D32"
            };

            yield return new ExcelSourceOption
            {
                SourceType = ExcelSanadSourceEnum.MoadianPurchase,
                DisplayName = "اکسل خرید مودیان",
                Description = "ثبت اسناد خرید بر اساس فایل اکسل مودیان",
                IconKind = PackIconKind.MicrosoftExcel,
                IconColor = "#1565C0"
            };

            yield return new ExcelSourceOption
            {
                SourceType = ExcelSanadSourceEnum.BankSales,
                DisplayName = "اکسل بانک برای فروش",
                Description = "ثبت اسناد فروش بر اساس فایل اکسل بانک",
                IconKind = PackIconKind.Bank,
                IconColor = "#00838F"
            };

            yield return new ExcelSourceOption
            {
                SourceType = ExcelSanadSourceEnum.BankPurchase,
                DisplayName = "اکسل بانک برای خرید",
                Description = "ثبت اسناد خرید بر اساس فایل اکسل بانک",
                IconKind = PackIconKind.Bank,
                IconColor = "#EF6C00"
            };

            yield return new ExcelSourceOption
            {
                SourceType = ExcelSanadSourceEnum.OtherSoftware,
                DisplayName = "اکسل نرم‌افزارهای دیگر",
                Description = "ثبت اسناد بر اساس فایل خروجی سایر نرم‌افزارها",
                IconKind = PackIconKind.FileExcel,
                IconColor = "#6A1B9A"
            };
        }

        #endregion
    }

    /// <summary>
    /// Display model for one selectable source. SourceType is the value handed to the selection
    /// handler.
    /// </summary>
    public class ExcelSourceOption
    {
        public ExcelSanadSourceEnum SourceType { get; set; }

        public string DisplayName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public PackIconKind IconKind { get; set; }
        /// <summary>
        /// Fallback colour for options that set none. All five built-in options set their own.
        /// </summary>
        public string IconColor { get; set; } = "#1976D2";

        /// <summary>
        /// Defaults to enabled. None of the built-in options changes it.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
    }

}
