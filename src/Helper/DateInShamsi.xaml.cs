/*
 * Keeps a Jalali date picker and a nullable Unix-milliseconds dependency property in step in both
 * directions. A picker change is read as Persian calendar fields, turned into a DateTime and then
 * into Unix milliseconds. A property change is converted to local time and split back into Persian
 * calendar fields. _isUpdating stops the write made by one direction from re-entering the other
 * handler. Only minute precision survives either way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using JalaliDatePicker;

namespace Lantavia.UI.Views.Helper;

public partial class DateInShamsi : UserControl
{
    public DateInShamsi()
    {
        InitializeComponent();
    }

    private bool _isUpdating;

    private void MyJalaliDatePicker_OnDateChanged(JalaliDatePickerControl obj)
    {
        if (_isUpdating) return;
        _isUpdating = true;
        try
        {
            JalaliDateTime jalaliDate = MyJalaliDatePicker.JalaliDate;
            // PersianCalendar makes the constructor read year, month and day as Persian values;
            // seconds are set to zero.
            DateTime miladiDate =
                new DateTime(jalaliDate.Year, jalaliDate.Month, jalaliDate.Day, jalaliDate.Hour,
                    jalaliDate.Minute, 0, new System.Globalization.PersianCalendar());
            DateTimeUnixMs = MiladiToUnixTimeMilliseconds(miladiDate);
        }
        finally
        {
            _isUpdating = false;
        }
    }

    /// <summary>
    /// Defaults to null; a null value never updates the picker, which keeps its last date.
    /// </summary>
    public static readonly DependencyProperty DateTimeUnixMsProperty =
        DependencyProperty.Register(
            nameof(DateTimeUnixMs),
            typeof(long?),              
            typeof(DateInShamsi),
            new PropertyMetadata(null, OnDateTimeUnixMsChanged));

    private static void OnDateTimeUnixMsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        DateInShamsi control = d as DateInShamsi;
        if (control is not null && e.NewValue != null && !control._isUpdating)
        {
            control._isUpdating = true;
            try
            {
                long unixTime = (long)e.NewValue;
                // Converted to the machine's local time, so the shown date depends on its time
                // zone.
                DateTime miladiDate = FromUnixTimeMillisecondsToMiladi(unixTime);
                control.MyJalaliDatePicker.JalaliDate = MiladiToJalali(miladiDate);
            }
            finally
            {
                control._isUpdating = false;
            }
        }
    }

    public long? DateTimeUnixMs           
    {
        get => (long?)GetValue(DateTimeUnixMsProperty);
        set => SetValue(DateTimeUnixMsProperty, value);
    }

    private static DateTime FromUnixTimeMillisecondsToMiladi(long unixTime)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(unixTime).LocalDateTime;
    }

    private static long MiladiToUnixTimeMilliseconds(DateTime miladiDate)
    {
        // The DateTime built from the picker has unspecified kind, which DateTimeOffset treats as
        // local time, matching the reverse conversion.
        return new DateTimeOffset(miladiDate).ToUnixTimeMilliseconds();
    }

    public static JalaliDateTime MiladiToJalali(DateTime miladiDate)
    {
        PersianCalendar persianCalendar = new PersianCalendar();
        int year = persianCalendar.GetYear(miladiDate);
        int month = persianCalendar.GetMonth(miladiDate);
        int day = persianCalendar.GetDayOfMonth(miladiDate);
        int hour = persianCalendar.GetHour(miladiDate);
        int minute = persianCalendar.GetMinute(miladiDate);
        int second = persianCalendar.GetSecond(miladiDate);
        // The result carries year through minute only.
        return new JalaliDateTime(year, month, day, hour, minute);
    }
}
