/*
 * Supplies the help screen with its content: the constructor builds a single category whose items
 * come from GetSanadItems and preselects that category's first item. GetSanadItems gathers four
 * help items, purchase and sales each without and with VAT, and groups their default collection
 * view by Category.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using Lantavia.Core.Models.UI.Help;
using Lantavia.UI.Helper;

namespace Lantavia.UI.ViewModels.Help;


public class HelpViewModel : ViewModelBase
{
    private HelpItem _selectedHelp;
    public HelpItem SelectedHelp
    {
        get => _selectedHelp;
        set => SetProperty(ref _selectedHelp, value);
    }

    public ObservableCollection<HelpItem> HelpItems { get; set; } = [];

    public ObservableCollection<HelpCategory> HelpCategories { get; set; } = [];

    public HelpViewModel()
    {
        // تعریف دسته‌ها
        HelpCategories = new ObservableCollection<HelpCategory>
        {
            new HelpCategory
            {
                Title = "سند زدن",
                Icon = "FileDocumentEditOutline",
                Items = GetSanadItems()
            }
        };

        // انتخاب آیتم اول
        if (HelpCategories.Count > 0 && HelpCategories[0].Items.Count > 0)
            SelectedHelp = HelpCategories[0].Items[0];
    }

    /// <summary>
    /// Each call creates a new collection, so the grouping set here belongs only to that instance's
    /// default view.
    /// </summary>
    public static ObservableCollection<HelpItem> GetSanadItems()
    {
        ObservableCollection<HelpItem> HelpItems =
        [
            PurchaseHelpProvider.CreateNoVat(),
            PurchaseHelpProvider.CreateWithVat(),
            SalesHelpProvider.CreateNoVat(),
            SalesHelpProvider.CreateWithVat()
        ];


        // فعال کردن گروه‌بندی در ICollectionView
        var view = CollectionViewSource.GetDefaultView(HelpItems);
        if (view != null && view.GroupDescriptions.Count == 0)
        {
            // Controls bound straight to the returned collection use this default view, so they
            // show the items grouped by their Category property.
            view.GroupDescriptions.Add(new PropertyGroupDescription("Category")); // گروه‌بندی بر اساس Category
        }

        return HelpItems;
    }


}
