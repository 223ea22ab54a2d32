// Stand-in for the JalaliDatePicker package (not served here): only what Lantavia uses.

using System.Globalization;

namespace JalaliDatePicker;

/// <summary>A Persian (Jalali) date with hour and minute. ToString gives yyyy/MM/dd, e.g. 1403/12/01.</summary>
public readonly struct JalaliDateTime : IEquatable<JalaliDateTime>
{
    internal static readonly PersianCalendar Calendar = new();

    public JalaliDateTime(int year, int month, int day, int hour, int minute)
    {
        Year = year;
        Month = month;
        Day = day;
        Hour = hour;
        Minute = minute;
    }

    public int Year { get; }

    public int Month { get; }

    public int Day { get; }

    public int Hour { get; }

    public int Minute { get; }

    /// <summary>The Persian date of <paramref name="date"/> with the given hour and minute.</summary>
    internal static JalaliDateTime FromDateTime(DateTime date, int hour, int minute)
    {
        return new JalaliDateTime(
            Calendar.GetYear(date), Calendar.GetMonth(date), Calendar.GetDayOfMonth(date), hour, minute);
    }

    /// <summary>True if year, month and day make a date of the Persian calendar.</summary>
    internal static bool IsValidDate(int year, int month, int day)
    {
        try
        {
            // Throws if the month is not 1-12, the day is not within the month, or the year is out of range.
            Calendar.ToDateTime(year, month, day, 0, 0, 0, 0);
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
    }

    public bool Equals(JalaliDateTime other)
    {
        return Year == other.Year && Month == other.Month && Day == other.Day
            && Hour == other.Hour && Minute == other.Minute;
    }

    public override bool Equals(object obj)
    {
        return obj is JalaliDateTime other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Year, Month, Day, Hour, Minute);
    }

    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:D4}/{1:D2}/{2:D2}", Year, Month, Day);
    }
}
