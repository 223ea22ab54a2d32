/*
 * Turns an enum value into its DisplayAttribute Name, falling back to ToString when the member has
 * no attribute or the attribute has no name.
 */
using System;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace Lantavia.UI.Helper
{
    public static class EnumHelper
    {
        public static string GetDisplayName(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DisplayAttribute>();
            return attribute?.Name ?? value.ToString();
        }

        public static string ToDisplayName(this Enum value) => GetDisplayName(value);
    }


}
