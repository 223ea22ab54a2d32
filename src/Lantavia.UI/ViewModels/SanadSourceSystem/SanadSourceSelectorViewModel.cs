/*
 * Builds a fixed list of document-source choices and passes the source the user picks to a
 * caller-supplied callback. Both constructors fill SanadSourceOptions from the iterator
 * GetSanadSourceOptions and wire SelectSanadSourceCommand to invoke the stored callback. The
 * parameterless constructor leaves the callback null, so the command does nothing there. Options
 * are built once, at construction, and the collection is never refilled here.
 */
using System;
using Lantavia.UI.Helper;
using Lantavia.Core.Models.UI;
using Lantavia.Core.Enums;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MaterialDesignThemes.Wpf;

namespace Lantavia.UI.ViewModels.SanadSourceSystem;

public class SanadSourceSelectorViewModel : NotifyDataErrorBase
{
    /// <summary>
    /// Assigned only by the callback constructor; the command uses ?. on it, so a null callback
    /// turns selection into a no-op rather than an exception.
    /// </summary>
    private readonly Action<SanadSourceSystemEnum>? _onSelected;

    public ObservableCollection<SanadSourceOption> SanadSourceOptions { get; }
    public ICommand SelectSanadSourceCommand { get; }
    public SanadSourceSelectorViewModel()
    {
        // Here _onSelected stays null, so the command exists for binding but has no effect when
        // executed.
        SanadSourceOptions = new ObservableCollection<SanadSourceOption>(GetSanadSourceOptions());
        SelectSanadSourceCommand = new RelayCommand<SanadSourceSystemEnum>(
            source =>
            {
                // custom logic for navigation or dialog closing
                _onSelected?.Invoke(source);
            });
    }
    public SanadSourceSelectorViewModel(Action<SanadSourceSystemEnum> onSelected)
    {
        // The lambda below reads this field when the command runs, not when it is built.
        _onSelected = onSelected;
        SanadSourceOptions = new ObservableCollection<SanadSourceOption>(GetSanadSourceOptions());
        SelectSanadSourceCommand = new RelayCommand<SanadSourceSystemEnum>(
            source =>
            {
                // custom logic for navigation or dialog closing
                _onSelected?.Invoke(source);
            });    
    }

    /// <summary>
    /// The iterator is deferred, but the ObservableCollection constructor enumerates it at once, so
    /// each view model gets seven fresh option objects. The yield order is the order of the
    /// collection.
    /// </summary>
    private IEnumerable<SanadSourceOption> GetSanadSourceOptions()
    {
        // Only this entry and the Excel entry are enabled and marked purchased; the other five set
        // IsEnabled to false and leave IsPurchased unset.
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Manual,
            DisplayName = "ثبت دستی سند",
            Description = "فرم عمومی ثبت سند حسابداری",
            IconKind = PackIconKind.PlusCircleOutline,
            IconColor = "#1976D2",
            IsEnabled = true,
            IsPurchased = true
        };

        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Excel,
            DisplayName = "ثبت سند از اکسل",
            Description = "ثبت اسناد حسابداری از فایل Excel",
            IconKind = PackIconKind.FileExcel,
            IconColor = "#388E3C",
            IsEnabled = true,
            IsPurchased = true
        };
        
        // Uses the same icon color as the Excel entry.
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Sales,
            DisplayName = "ماژول فروش",
            Description = "ثبت سند از طریق فروش و فاکتور",
            IconKind = PackIconKind.CashRegister,
            IconColor = "#388E3C",
            IsEnabled = false
        };
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Purchasing,
            DisplayName = "ماژول خرید",
            Description = "ثبت سند از طریق خرید و رسید",
            IconKind = PackIconKind.CheckboxMarkedOutline,
            IconColor = "#F57C00",
            IsEnabled = false
        };
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Inventory,
            DisplayName = "ماژول انبار",
            Description = "ثبت سند از طریق حواله انبار",
            IconKind = PackIconKind.Warehouse,
            IconColor = "#7B1FA2",
            IsEnabled = false
        };
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Treasury,
            DisplayName = "ماژول خزانه",
            Description = "ثبت سند از طریق دریافت و پرداخت",
            IconKind = PackIconKind.SwapHorizontal,
            IconColor = "#C2185B",
            IsEnabled = false
        };
        yield return new SanadSourceOption
        {
            SourceType = SanadSourceSystemEnum.Payroll,
            DisplayName = "ماژول حقوق و دستمزد",
            Description = "ثبت سند از طریق محاسبه حقوق",
            IconKind = PackIconKind.CashMultiple,
            IconColor = "#00796B",
            IsEnabled = false
        };
    }
}
