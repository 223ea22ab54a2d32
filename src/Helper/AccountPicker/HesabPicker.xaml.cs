/*
 * A simpler account selector with the same host-facing properties as AccountPicker. AllAccounts is
 * wrapped in a collection view filtered by HesabFilterText, and IsComboBoxOpen tracks whether the
 * drop-down shows. Each change of the filter text refreshes the view and opens the drop-down only
 * when the text is not blank and some account matches. Picking an account clears the filter and
 * closes the drop-down. Matching uses the whole filter text as one case-insensitive substring,
 * with no splitting or letter normalization.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.UI.Views.Helper.AccountPicker;

public partial class HesabPicker : UserControl, INotifyPropertyChanged
{
    public HesabPicker()
    {
        InitializeComponent();
    }

    #region Dependency Properties   

    public static readonly DependencyProperty AllAccountsProperty =
        DependencyProperty.Register("AllAccounts", typeof(IEnumerable<Hesab>), typeof(HesabPicker),
            new PropertyMetadata(null, OnAllAccountsChanged));

    public static readonly DependencyProperty SelectedAccountProperty =
        DependencyProperty.Register("SelectedAccount", typeof(Hesab), typeof(HesabPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedAccountChanged));

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register("Hint", typeof(string), typeof(HesabPicker), new PropertyMetadata("انتخاب حساب"));
    #endregion

    #region Public Properties
    public IEnumerable<Hesab> AllAccounts
    {
        get => (IEnumerable<Hesab>)GetValue(AllAccountsProperty);
        set => SetValue(AllAccountsProperty, value);
    }

    public Hesab SelectedAccount
    {
        get => (Hesab)GetValue(SelectedAccountProperty);
        set => SetValue(SelectedAccountProperty, value);
    }

    public string Hint
    {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    private ICollectionView _accountsView;

    public ICollectionView AccountsView
    {
        get => _accountsView;
        private set
        {
            _accountsView = value;
            OnPropertyChanged(nameof(AccountsView));
        }
    }

    private string _hesabFilterText = "";

    public string HesabFilterText
    {
        get => _hesabFilterText;
        set
        {
            // Before AllAccounts is set the view is null: the text is stored, but nothing is
            // filtered or opened.
            if (_hesabFilterText != value)
            {
                _hesabFilterText = value;
                OnPropertyChanged(nameof(HesabFilterText));
                if (AccountsView != null)
                {
                    AccountsView.Refresh();
                    // Example: with filter "12" and no title, code or path containing "12",
                    // IsEmpty is true, so the drop-down closes.
                    IsComboBoxOpen = !string.IsNullOrWhiteSpace(_hesabFilterText) && !AccountsView.IsEmpty;
                }
            }
        }
    }

    private bool _isComboBoxOpen;

    public bool IsComboBoxOpen
    {
        get => _isComboBoxOpen;
        set
        {
            if (_isComboBoxOpen != value)
            {
                _isComboBoxOpen = value;
                OnPropertyChanged(nameof(IsComboBoxOpen));
            }
        }
    }
    #endregion

    #region Methods_PropertyChanged

    private static void OnAllAccountsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HesabPicker picker && e.NewValue is IEnumerable<Hesab> newAccounts)
        {
            // An IList source is wrapped directly rather than copied; any other enumerable gets a
            // plain CollectionView. A null value is ignored and leaves the old view.
            picker.AccountsView = newAccounts is IList list ? new ListCollectionView(list) : new CollectionView(newAccounts);
            picker.AccountsView.Filter = picker.AccountFilter;
            picker.AccountsView.Refresh();
            // A new list always starts with the drop-down closed.
            picker.IsComboBoxOpen = false;
        }
    }

    private static void OnSelectedAccountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null selection, such as clearing, leaves the filter and drop-down as they are.
        if (d is HesabPicker picker && e.NewValue != null)
        {
            if (!string.IsNullOrEmpty(picker.HesabFilterText))
            {
                // Clearing the filter refreshes the view to all accounts, and through its setter
                // already closes the drop-down. The line below also closes it when the filter was
                // already empty.
                picker.HesabFilterText = string.Empty;
            }
            picker.IsComboBoxOpen = false;
        }
    }

    #endregion

    private bool AccountFilter(object obj)
    {
        if (obj is not Hesab hesab)
            return false;
        // The filter is not trimmed, so a trailing space must also appear in the field. A null
        // field yields null, which compares false, so that field is skipped.
        if (string.IsNullOrWhiteSpace(HesabFilterText)) return true;
        string filter = HesabFilterText;
        return
            hesab.Title?.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            hesab.Code?.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0 ||
            hesab.FullPath?.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
