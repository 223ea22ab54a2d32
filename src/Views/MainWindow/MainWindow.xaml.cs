/*
 * Code-behind for the main window: it sets the injected MainViewModel as DataContext and starts
 * the view model's async initialization once the window has loaded. It also handles menu actions:
 * closing the nav drawer, switching the MaterialDesign base theme between light and dark, exiting,
 * opening a modal company editor and showing help messages.
 */
using System.Windows;
using MaterialDesignThemes.Wpf;
using Lantavia.Core.Enums;
using Lantavia.UI.Helper.CustomExceptions;
using Lantavia.UI.Helper.CustomerMessageBox;
using Lantavia.UI.ViewModels;
using Lantavia.UI.Views.MainWindow;

using CMessageBox = Lantavia.UI.Helper.CustomerMessageBox.CMessageBox;

namespace Lantavia;

public partial class MainWindow
{
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // Constructors cannot await, so InitializeAsync is started from the Loaded event instead.
        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // The type check skips initialization if DataContext has been replaced with anything other
        // than a MainViewModel.
        if (DataContext is MainViewModel vm)
            await vm.InitializeAsync();
    }

    /// <summary>
    /// Lets the window be created with no supplied view model by building a new one.
    /// </summary>
    public MainWindow() : this(new MainViewModel()) { }



    private void LeftDrawerMenuClose_Click(object sender, RoutedEventArgs e)
    {
        NavDrawer.IsLeftDrawerOpen = false;
    }

    private void MenuDarkModeButton_Click(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so an indeterminate (null) state counts as light.
        ModifyTheme(DarkModeToggleButton.IsChecked == true);
    }


    static void ModifyTheme(bool isDarkTheme)
    {
        // MaterialDesign
        var paletteHelper = new PaletteHelper();
        // Only the base theme is changed on the current theme, so the other palette settings stay
        // as they are when it is written back.
        var materialDesignTheme = paletteHelper.GetTheme();

        materialDesignTheme.SetBaseTheme(isDarkTheme ? BaseTheme.Dark : BaseTheme.Light);
        paletteHelper.SetTheme(materialDesignTheme);
    }
    private void MenuPopupButtonExit_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OpenChoiceDefaultCompanyDialogClick(object sender, RoutedEventArgs e)
    {

        // ShowDialog blocks until the dialog closes, so the window stays dimmed exactly while the
        // dialog is open.
        Opacity = 0.6;

        AddEditMyCompanyWindow companyWindow = new AddEditMyCompanyWindow
        {
            Owner = this
        };

        companyWindow.ShowDialog();
        Opacity = 1;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
       try
       {
           MessageBox.Show(UI.Helper.DateConverter.ConvertPersianDateTimeStringToUnixMilliseconds("1403/12/01 00:00:00").ToString());

       }
       catch (DateException ex)
       {
           // Only DateException is wrapped, with the original kept as the inner exception; other
           // exceptions pass through unchanged.
           throw new ExcelFileException("خطا در خواندن تاریخ از اکسل",ex);
       }
    }

    private void CurrentCompanyClick(object sender, RoutedEventArgs e)
    {
        CMessageBox.Show("برای انتخاب شرکت پیش\u200cفرض، به بخش «شرکت\u200cهای من» بروید و در جدول، روی آیکون ستاره کنار شرکت مورد نظر کلیک کنید.", "راهنما", CMessageBoxButton.OK, "I");
    }

    private void CurrentFinancialYearClick(object sender, RoutedEventArgs e)
    {
        CMessageBox.Show("برای تغییر سال مالی جاری، به بخش «مدیریت سال\u200cهای مالی» بروید و در جدول، روی آیکون ستاره کنار شرکت مورد نظر کلیک کنید.", "راهنما", CMessageBoxButton.OK, "I");

    }
}
