// Stand-in for the JalaliDatePicker package (not served here): only what Lantavia uses.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalaliDatePicker;

/// <summary>
/// Picks a Persian date: a text box for yyyy/MM/dd (Enter or leaving it applies, Escape undoes),
/// combo boxes for day, month and year, and a button for today. Hour and minute are kept
/// from the current value. Starts at the current date and time.
/// </summary>
public class JalaliDatePickerControl : UserControl
{
    public static readonly DependencyProperty JalaliDateProperty = DependencyProperty.Register(
        nameof(JalaliDate), typeof(JalaliDateTime), typeof(JalaliDatePickerControl),
        new FrameworkPropertyMetadata(default(JalaliDateTime), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnJalaliDateChanged));

    private const int FirstListedYear = 1300;
    private const int LastListedYear = 1500;

    private static readonly string[] MonthNames =
    [
        "فروردین", "اردیبهشت", "خرداد", "تیر", "مرداد", "شهریور",
        "مهر", "آبان", "آذر", "دی", "بهمن", "اسفند"
    ];

    private readonly TextBox dateText = new();
    private readonly ComboBox dayBox = new();
    private readonly ComboBox monthBox = new();
    private readonly ComboBox yearBox = new();
    private bool updatingParts;

    public JalaliDatePickerControl()
    {
        FlowDirection = FlowDirection.RightToLeft;

        dateText.Width = 84;
        dateText.FlowDirection = FlowDirection.LeftToRight;
        dateText.HorizontalContentAlignment = HorizontalAlignment.Center;
        dateText.VerticalContentAlignment = VerticalAlignment.Center;
        dateText.KeyDown += OnDateTextKeyDown;
        dateText.LostKeyboardFocus += (sender, e) => ApplyDateText();

        dayBox.Width = 52;
        monthBox.Width = 88;
        yearBox.Width = 68;
        monthBox.ItemsSource = MonthNames;
        dayBox.SelectionChanged += OnPartSelectionChanged;
        monthBox.SelectionChanged += OnPartSelectionChanged;
        yearBox.SelectionChanged += OnPartSelectionChanged;

        var todayButton = new Button { Content = "امروز", Padding = new Thickness(6, 0, 6, 0) };
        todayButton.Click += (sender, e) => SetDateFromUser(JalaliDateTime.FromDateTime(DateTime.Today, JalaliDate.Hour, JalaliDate.Minute));

        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (FrameworkElement part in new FrameworkElement[] { dateText, dayBox, monthBox, yearBox, todayButton })
        {
            part.Margin = new Thickness(0, 0, 4, 0);
            panel.Children.Add(part);
        }

        Content = panel;

        DateTime now = DateTime.Now;
        SetCurrentValue(JalaliDateProperty, JalaliDateTime.FromDateTime(now, now.Hour, now.Minute));
    }

    /// <summary>Raised whenever the date changes, by the user or by setting JalaliDate.</summary>
    public event Action<JalaliDatePickerControl> DateChanged;

    public JalaliDateTime JalaliDate
    {
        get => (JalaliDateTime)GetValue(JalaliDateProperty);
        set => SetValue(JalaliDateProperty, value);
    }

    private static void OnJalaliDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var picker = (JalaliDatePickerControl)d;
        picker.ShowDate();
        picker.DateChanged?.Invoke(picker);
    }

    private void SetDateFromUser(JalaliDateTime date)
    {
        // SetCurrentValue keeps a binding on JalaliDate and still updates its source.
        SetCurrentValue(JalaliDateProperty, date);
        ShowDate();
    }

    /// <summary>Makes the text box and combo boxes show JalaliDate.</summary>
    private void ShowDate()
    {
        JalaliDateTime date = JalaliDate;
        bool valid = JalaliDateTime.IsValidDate(date.Year, date.Month, date.Day);

        updatingParts = true;
        try
        {
            dateText.Text = date.ToString();
            dateText.ClearValue(BorderBrushProperty);
            dateText.ClearValue(ToolTipProperty);

            int firstYear = valid ? Math.Min(FirstListedYear, date.Year) : FirstListedYear;
            int lastYear = valid ? Math.Max(LastListedYear, date.Year) : LastListedYear;
            if (yearBox.Items.Count != lastYear - firstYear + 1 || (int)yearBox.Items[0] != firstYear)
            {
                yearBox.ItemsSource = Enumerable.Range(firstYear, lastYear - firstYear + 1).ToList();
            }

            ListDays(valid ? date.Year : 0, valid ? date.Month : 0);
            yearBox.SelectedItem = valid ? date.Year : null;
            monthBox.SelectedIndex = valid ? date.Month - 1 : -1;
            dayBox.SelectedItem = valid ? date.Day : null;
        }
        finally
        {
            updatingParts = false;
        }
    }

    /// <summary>Fills the day combo box with the days of the month (31 if the month is unknown).</summary>
    private void ListDays(int year, int month)
    {
        int days = JalaliDateTime.IsValidDate(year, month, 1) ? JalaliDateTime.Calendar.GetDaysInMonth(year, month) : 31;
        if (dayBox.Items.Count != days)
        {
            dayBox.ItemsSource = Enumerable.Range(1, days).ToList();
        }
    }

    private void OnPartSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (updatingParts || yearBox.SelectedItem is not int year || monthBox.SelectedIndex < 0)
        {
            return;
        }

        int month = monthBox.SelectedIndex + 1;
        if (!JalaliDateTime.IsValidDate(year, month, 1))
        {
            return;
        }

        int daysInMonth = JalaliDateTime.Calendar.GetDaysInMonth(year, month);
        int day = dayBox.SelectedItem is int selectedDay ? Math.Min(selectedDay, daysInMonth) : 1;
        if (JalaliDateTime.IsValidDate(year, month, day))
        {
            SetDateFromUser(new JalaliDateTime(year, month, day, JalaliDate.Hour, JalaliDate.Minute));
        }
    }

    private void OnDateTextKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            ApplyDateText();
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            ShowDate();
            e.Handled = true;
        }
    }

    /// <summary>Applies the typed date if valid, else marks the text box red.</summary>
    private void ApplyDateText()
    {
        if (TryParseDate(dateText.Text, out int year, out int month, out int day))
        {
            SetDateFromUser(new JalaliDateTime(year, month, day, JalaliDate.Hour, JalaliDate.Minute));
        }
        else
        {
            dateText.BorderBrush = Brushes.Red;
            dateText.ToolTip = "تاریخ نامعتبر است؛ به شکل ۱۴۰۳/۱۲/۰۱ بنویسید";
        }
    }

    /// <summary>Reads year/month/day (separated by / - or .), accepting Persian and Arabic digits.</summary>
    private static bool TryParseDate(string text, out int year, out int month, out int day)
    {
        year = month = day = 0;
        string[] parts = (text ?? string.Empty).Split('/', '-', '.');
        if (parts.Length != 3)
        {
            return false;
        }

        int[] numbers = new int[3];
        for (int i = 0; i < 3; i++)
        {
            string part = parts[i].Trim();
            if (part.Length == 0 || part.Length > 4 || !part.All(char.IsDigit))
            {
                return false;
            }

            foreach (char c in part)
            {
                numbers[i] = numbers[i] * 10 + (int)char.GetNumericValue(c);
            }
        }

        (year, month, day) = (numbers[0], numbers[1], numbers[2]);
        return JalaliDateTime.IsValidDate(year, month, day);
    }
}
