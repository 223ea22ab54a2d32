/*
 * Lets the user pick a date range either as raw Unix-millisecond values or by a year and season,
 * and exposes the range through two two-way dependency properties. A year or season change first
 * validates the year. If it is valid, the start and end are computed through DateConverter's
 * Persian date conversion and written through the internal properties, which push the values into
 * the dependency properties. Outside changes to the dependency properties flow back into the
 * internal fields without touching the season. A manual date change resets the season to the
 * placeholder unless the change came from a season calculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using Lantavia.UI.Helper;

namespace Lantavia.UI.Views.Helper;

public partial class DateFilterControl : UserControl, INotifyPropertyChanged, INotifyDataErrorInfo
{
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    #region Dependency Properties

    public static readonly DependencyProperty StartDateProperty =
        DependencyProperty.Register(nameof(StartDate), typeof(long), typeof(DateFilterControl),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnStartDateChanged));

    public long StartDate
    {
        get => (long)GetValue(StartDateProperty);
        set => SetValue(StartDateProperty, value);
    }

    /// <summary>
    /// Writes the backing field rather than StartDateUnixMs, so an update from a binding neither
    /// pushes back into StartDate nor resets the selected season; it only notifies the internal
    /// binding.
    /// </summary>
    private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        DateFilterControl control = (DateFilterControl)d;
        control._startDateUnixMs = (long)e.NewValue;
        control.OnPropertyChanged(nameof(StartDateUnixMs));
    }

    public static readonly DependencyProperty EndDateProperty =
        DependencyProperty.Register(nameof(EndDate), typeof(long), typeof(DateFilterControl),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnEndDateChanged));

    public long EndDate
    {
        get => (long)GetValue(EndDateProperty);
        set => SetValue(EndDateProperty, value);
    }

    private static void OnEndDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        DateFilterControl control = (DateFilterControl)d;
        control._endDateUnixMs = (long)e.NewValue;
        control.OnPropertyChanged(nameof(EndDateUnixMs));
    }

    #endregion

    #region Internal Binding Properties

    private string _selectedYear;

    public string SelectedYear
    {
        get => _selectedYear;
        set
        {
            if (_selectedYear != value)
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
                // Validation runs before the update so that an invalid year blocks recalculation
                // through HasErrors.
                ValidateYear();
                UpdateDatesIfValid();
            }
        }
    }

    private string _selectedSeason;

    public string SelectedSeason
    {
        get => _selectedSeason;
        set
        {
            if (_selectedSeason != value)
            {
                _selectedSeason = value;
                OnPropertyChanged(nameof(SelectedSeason));
                UpdateDatesIfValid();
            }
        }
    }

    private long _startDateUnixMs;

    public long StartDateUnixMs
    {
        get => _startDateUnixMs;
        set
        {
            if (_startDateUnixMs != value)
            {
                _startDateUnixMs = value;
                OnPropertyChanged(nameof(StartDateUnixMs));
                // Setting StartDate re-enters OnStartDateChanged, which rewrites the field with
                // the same value and raises the notification once more; no loop follows because
                // that callback bypasses this setter.
                StartDate = _startDateUnixMs;
                // A manual edit marks the season as the placeholder; setting the placeholder
                // reruns UpdateDatesIfValid, which returns early on it, so the typed dates are
                // kept.
                if (!_isUpdatingFromSeason)
                    SelectedSeason = "—";
            }
        }
    }

    private long _endDateUnixMs;

    public long EndDateUnixMs
    {
        get => _endDateUnixMs;
        set
        {
            if (_endDateUnixMs != value)
            {
                _endDateUnixMs = value;
                OnPropertyChanged(nameof(EndDateUnixMs));
                EndDate = _endDateUnixMs;
                if (!_isUpdatingFromSeason)
                    SelectedSeason = "—";
            }
        }
    }

    /// <summary>
    /// The first entry is the placeholder meaning no season; the logic matches entries by their
    /// text in UpdateDatesByYearAndSeason, not by position.
    /// </summary>
    public List<string> Seasons { get; } = new List<string>
    {
        "—",
        "بهار",
        "تابستان",
        "پاییز",
        "زمستان",
        "کل سال"
    };

    // For controlling dates update from season, so seasons won't reset accidentally.
    private bool _isUpdatingFromSeason = false;

    // Error collection
    private readonly Dictionary<string, List<string>> _errors = new();

    #endregion

    public DateFilterControl()
    {
        InitializeComponent();

        // Initialize internal values from props
        StartDateUnixMs = StartDate;
        // When StartDate and EndDate still hold their default 0, these values equal the fields'
        // defaults, so the setters' equality checks make the assignments change nothing.
        EndDateUnixMs = EndDate;
    }

    #region Validation

    /// <summary>
    /// Clears before checking, so at most one message exists for the year: empty or whitespace
    /// gives the first message, and anything not exactly four characters that parse as an int gives
    /// the second.
    /// </summary>
    private void ValidateYear()
    {
        ClearErrors(nameof(SelectedYear));
        if (string.IsNullOrWhiteSpace(SelectedYear))
        {
            AddError(nameof(SelectedYear), "سال نباید خالی باشد");
        }
        else if (SelectedYear.Length != 4 || !int.TryParse(SelectedYear, out _))
        {
            AddError(nameof(SelectedYear), "سال باید یک عدد 4 رقمی باشد");
        }
    }

    private void AddError(string propertyName, string error)
    {
        if (!_errors.ContainsKey(propertyName))
            _errors[propertyName] = new List<string>();

        // A message already present is ignored and raises no event.
        if (!_errors[propertyName].Contains(error))
        {
            _errors[propertyName].Add(error);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }

    private void ClearErrors(string propertyName)
    {
        if (_errors.ContainsKey(propertyName))
        {
            _errors.Remove(propertyName);
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Counts errors for any property, though only SelectedYear ever receives them, so any year
    /// error blocks date updates.
    /// </summary>
    public bool HasErrors => _errors.Count > 0;

    /// <summary>
    /// Returns null, not an empty list, for an empty name or a property without errors.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        if (!string.IsNullOrEmpty(propertyName) && _errors.ContainsKey(propertyName))
            return _errors[propertyName];
        return null;
    }

    #endregion

    #region Logic

    /// <summary>
    /// Needs a valid year and a non-empty season; for example, year "1402" with no season selected
    /// changes nothing.
    /// </summary>
    private void UpdateDatesIfValid()
    {
        if (!HasErrors && int.TryParse(SelectedYear, out int year)
                       && !string.IsNullOrEmpty(SelectedSeason))
        {
            UpdateDatesByYearAndSeason(year, SelectedSeason);
        }
    }

    private void UpdateDatesByYearAndSeason(int year, string season)
    {
        if (season == "—")
            return; 

        // Raised so the two setters below keep the chosen season instead of resetting it to the
        // placeholder.
        _isUpdatingFromSeason = true;
        
    // Fallback bounds, used only when the season matches no case: month 1 day 1 through month 12
    // day 29.
    int startM = 1, startD = 1;
    int endM = 12, endD = 29;

    switch (season)
    {
        case "بهار":
            startM = 1; startD = 1;
            endM = 3; endD = 31; 
            break;
        case "تابستان":
            startM = 4; startD = 1;
            endM = 6; endD = 31;
            break;
        case "پاییز":
            startM = 7; startD = 1;
            endM = 9; endD = 30;
            break;
        case "زمستان":
            startM = 10; startD = 1;
            endM = 12; 
            
            // The last month's length depends on the year, so it is taken from DateConverter
            // rather than fixed.
            endD = DateConverter.GetLastDayOfMonth(year, 12);
            break;
        case "کل سال":
            startM = 1; startD = 1;
            endM = 12; 
            
            endD = DateConverter.GetLastDayOfMonth(year, 12);
            break;
    }
        
        // Example: year 1402 with the third named season gives month 7 day 1 with time parts 0, 1,
        // 0 as the start and month 9 day 30 with 23, 59, 0 as the end.
        StartDateUnixMs = DateConverter.ConvertPersianDateToUnixMilliseconds(year, startM, startD, 0, 1, 0);
        
        EndDateUnixMs = DateConverter.ConvertPersianDateToUnixMilliseconds(year, endM, endD, 23, 59, 0);

        // Start is assigned before end, so each assignment fires its own notifications and
        // StartDate and EndDate update separately.
        _isUpdatingFromSeason = false;
    }

    #endregion

    protected void OnPropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
