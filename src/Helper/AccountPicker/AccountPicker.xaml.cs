/*
 * A searchable picker that lets the user choose one Hesab from a list supplied by the host, with
 * the choice bound two-way through SelectedAccount. The list is wrapped in a ListCollectionView.
 * Its filter keeps only accounts whose code, title and full path, joined and normalized, contain
 * every search term. Typed text goes into DisplayText, which copies it into FilterText; FilterText
 * turns it into _currentSearchTerms and refreshes the view; DisplayText then decides whether the
 * popup opens. A pick from the results list is committed by Enter or mouse-up. When
 * SelectedAccount is set from outside, the text is rewritten with _suppressPopup set, so the popup
 * stays as it was.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.UI.Views.Helper.AccountPicker;

public partial class AccountPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
{
    #region Dependency Properties
    public AccountPicker()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Assigning a new list rebuilds AccountsView through OnAllAccountsChanged; assigning null
    /// leaves the previous view in place.
    /// </summary>
    public static readonly DependencyProperty AllAccountsProperty =
        DependencyProperty.Register("AllAccounts", typeof(System.Collections.Generic.IEnumerable<Hesab>),
            typeof(AccountPicker),
            new PropertyMetadata(null, OnAllAccountsChanged));

    /// <summary>
    /// Each change rewrites DisplayText through OnSelectedAccountChanged.
    /// </summary>
    public static readonly DependencyProperty SelectedAccountProperty =
        DependencyProperty.Register(
            "SelectedAccount",
            typeof(Hesab),
            typeof(AccountPicker),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedAccountChanged));


    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register("Hint", typeof(string), typeof(AccountPicker), new PropertyMetadata("انتخاب حساب"));
    #endregion

    #region Properties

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

    /// <summary>
    /// CollectionView برای نمایش لیست فیلتر‌شده حساب‌ها
    /// </summary>
    public ICollectionView AccountsView
    {
        get => _accountsView;
        private set
        {
            _accountsView = value;
            OnPropertyChanged(nameof(AccountsView));
        }
    }

    private string _displayText;

    /// <summary>
    /// متنی که در TextBox نمایش داده می‌شود (مسیر کامل وقتی حساب انتخاب شده)
    /// </summary>
    public string DisplayText
    {
        get => _displayText;
        set
        {
            // Because of this guard, CommitSelection's second write of the full path is a no-op:
            // setting SelectedAccount has already written the same text.
            if (_displayText == value) return;
            _displayText = value;
            OnPropertyChanged(nameof(DisplayText));
            // Clearing the box, or leaving only whitespace, also clears SelectedAccount and closes
            // the popup.
            if (string.IsNullOrWhiteSpace(_displayText))
            {
                SelectedAccount = null;
                FilterText = string.Empty;
                IsPopupOpen = false;
            }
            else
            {
                // FilterText is set first so that _currentSearchTerms and the view are current
                // before the popup check. The popup opens only if at least one term survives
                // stop-word removal and at least one account passes the filter; typing only "و",
                // for example, gives zero terms, so the popup stays closed.
                FilterText = _displayText;
                if (!_suppressPopup)
                    IsPopupOpen = _currentSearchTerms.Length > 0 && AccountsView?.Cast<object>().Any() == true;
            }
        }
    }

    private string _filterText;

    /// <summary>
    /// متن جستجوی فعلی کاربر
    /// </summary>
    public string FilterText
    {
        get => _filterText;
        set
        {
            if (_filterText == value) return;
            _filterText = value;
            OnPropertyChanged(nameof(FilterText));

            // Example: "Cash  Box" becomes {"cash","box"}. RemoveEmptyEntries drops the empty
            // piece between the two spaces, and NormalizeFa has already turned zero-width
            // non-joiners into spaces, so they split words too.
            if (string.IsNullOrWhiteSpace(_filterText))
                _currentSearchTerms = Array.Empty<string>();
            else
                _currentSearchTerms = NormalizeFa(_filterText)
                    .ToLowerInvariant()
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(w => !StopWords.Contains(w))
                    .ToArray();

            // Refresh reruns AccountFilter on every item; AccountsView is null until AllAccounts
            // has been assigned.
            AccountsView?.Refresh();
        }
    }
    
    private bool _isPopupOpen;

    /// <summary>
    /// آیا popup فعال است یا نه
    /// </summary>
    public bool IsPopupOpen
    {
        get => _isPopupOpen;
        set
        {
            // There is no equality check, so every assignment raises PropertyChanged, even with an
            // unchanged value.
            _isPopupOpen = value;
            OnPropertyChanged(nameof(IsPopupOpen));
        }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// فیلترکردن آیتم‌ها بر اساس کلمات کلیدی (stopword removal فارسی)
    /// </summary>
    private bool AccountFilter(object obj)
    {
        // Items that are not Hesab are hidden; an empty term list shows every account.
        if (obj is not Hesab acct) return false;
        if (_currentSearchTerms.Length == 0) return true;

        // ترکیب چند فیلد و نرمالایز برای جستجوی راحت
        var content = NormalizeFa(acct.Code + " " + acct.Title + " " + acct.FullPath);

        // اگر همه‌ی کلمه‌ها در متن یافت شدند → آیتم نمایش داده شود
        return _currentSearchTerms.All(term => content.Contains(term));
    }


    /// <summary>
    /// Maps Arabic-script variant letters onto one form and turns the zero-width non-joiner into a
    /// space, so search text and account text compare alike. Returns an empty string for null or
    /// whitespace input.
    /// </summary>
    private static string NormalizeFa(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return string.Empty;
        return input.Replace('ي', 'ی')
            .Replace('ئ', 'ی')
            .Replace('ك', 'ک')
            .Replace('ة', 'ه')
            .Replace('\u200C', ' ')
            .ToLowerInvariant();
    }

    #endregion
    /// <summary>
    /// Written only by the FilterText setter and read by AccountFilter and DisplayText. It starts
    /// empty, so the view initially shows every account.
    /// </summary>
    private string[] _currentSearchTerms = System.Array.Empty<string>();
    /// <summary>
    /// Stop words are removed only from the search terms, never from the account text being
    /// searched.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "و", "به", "از", "در", "با", "را"
    };

    private static void OnAllAccountsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AccountPicker picker && e.NewValue is IEnumerable<Hesab> list)
        {
            // ToList takes a snapshot, so later changes to the source collection are not seen
            // until AllAccounts is assigned again.
            var view = new ListCollectionView(list.ToList())
            {
                Filter = picker.AccountFilter
            };
            picker.AccountsView = view;
            picker.AccountsView.Refresh();
        }
    }
    /// <summary>
    /// True only while OnSelectedAccountChanged rewrites the text, so a selection made in code does
    /// not pop the list open.
    /// </summary>
    private bool _suppressPopup = false;

    private static void OnSelectedAccountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is AccountPicker picker)
        {
            picker._suppressPopup = true;              
            // A null selection sets DisplayText to empty, and its setter closes the popup.
            // FilterText is cleared afterwards so the next opening shows every account.
            picker.DisplayText  = e.NewValue is Hesab acct ? acct.FullPath : string.Empty;
            picker.FilterText   = string.Empty;
            picker._suppressPopup = false;
        }
    }
    
    private void ListBox_KeyDown(object sender, KeyEventArgs e)
    {
        // نمونهٔ ساده: کاربر با Enter همان آیتم را انتخاب می‌کند
        if (e.Key == Key.Return)
        {
            CommitSelection();
            e.Handled = true;
        }
    }

    private void CommitSelection()
    {
        // Does nothing when no list item is selected.
        if (ResultsList.SelectedItem is Hesab acct)
        {
            SelectedAccount = acct;
            DisplayText = acct.FullPath;
            FilterText = string.Empty;
            IsPopupOpen = false;
            SearchBox.Focus();
            // Moves the caret past the full path just written.
            SearchBox.CaretIndex = SearchBox.Text.Length;   // کرسر به انتهای متن
        }
    }

    private void TextBox_LostFocus(object sender,
        RoutedEventArgs e)
    {
        // The popup stays open when focus moves to an element inside PopupRoot; focus moving
        // anywhere else closes it.
        if (!PopupRoot.IsKeyboardFocusWithin)
            IsPopupOpen = false;
    }
    private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Keys are handled only while the popup is open. Down is not marked handled.
        if (!IsPopupOpen) return;

        switch (e.Key)
        {
            case Key.Down:
                ResultsList.Focus();
                // Selects the first result if none is selected, so a following Enter has something
                // to commit.
                if (ResultsList.SelectedIndex < 0)
                    ResultsList.SelectedIndex = 0;
                break;

            case Key.Return:
                CommitSelection();
                e.Handled = true;
                break;
        }
    }

    private void DropDownButton_Click(object sender, RoutedEventArgs e)
    {
        if (IsPopupOpen)
        {
            IsPopupOpen = false;
            SearchBox.Focus();
            return;
        }
        // Opening always starts from the unfiltered list. The explicit Refresh covers the case
        // where FilterText was already empty and its setter returned early.
        FilterText = string.Empty;
        AccountsView?.Refresh();

        IsPopupOpen = true;
        SearchBox.Focus();
    }
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string prop = null) =>
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(prop));

    /// <summary>
    /// Commits whichever item is selected when the mouse button is released.
    /// </summary>
    private void ResultsList_MouseUp(object sender, MouseButtonEventArgs e)
    {
        CommitSelection();
    }
}
