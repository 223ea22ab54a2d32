/*
 * Maps AccountGroupType values to Persian display titles in two ways. Code-behind uses a static
 * helper, and XAML bindings use a value converter that can also map those titles back to enum
 * values.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lantavia.Core.Enums;


namespace Lantavia.UI.Helper;

public class CodeBehindConverters
{
    /// <summary>
    /// Values outside the five named groups fall back to the enum member's own name.
    /// </summary>
    public static string GetAccountGroupTypeTitle(AccountGroupType group)
    {
        return group switch
        {
            AccountGroupType.Daraeeha => "دارایی ‌ها",
            AccountGroupType.Bedehi => "بدهی ها",
            AccountGroupType.HoghooghSahebanSaham=> "حقوق صاحبان سهام",
            AccountGroupType.Daramad => "درآمد ‌ها",
            AccountGroupType.Hazineh => "هزینه ‌ها",
            _ => group.ToString()
        };
    }
}

public class AccountGroupToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {

        // The bound value must be a boxed AccountGroupType, because a null or any other type makes
        // this cast throw.
        var accountGroup = (AccountGroupType)value;

        return accountGroup switch
        {
            AccountGroupType.Daraeeha => "دارایی ‌ها",
            AccountGroupType.Bedehi => "بدهی ها",
            AccountGroupType.HoghooghSahebanSaham=> "حقوق صاحبان سهام",
            AccountGroupType.Daramad => "درآمد ‌ها",
            AccountGroupType.Hazineh => "هزینه ‌ها",
            _=>value.ToString()
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var enumString = value as string;
        // Only the exact strings produced by Convert match, character for character including
        // invisible joiners, so the three mappings must be edited together. Any other input,
        // including null, returns Binding.DoNothing and leaves the source property unchanged.
        return enumString switch
        {
            "دارایی ‌ها" => AccountGroupType.Daraeeha,
            "بدهی ها" => AccountGroupType.Bedehi,
            "حقوق صاحبان سهام"=> AccountGroupType.HoghooghSahebanSaham,
            "درآمد ‌ها" => AccountGroupType.Daramad,
            "هزینه ‌ها" => AccountGroupType.Hazineh,
            _ => Binding.DoNothing
        };
    }
}
