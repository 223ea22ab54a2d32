/*
 * Adds a Contains overload that takes a StringComparison; a null source returns false instead of
 * throwing.
 */
using System;

namespace Lantavia.UI.Helper
{
    public static class ExtentionMethod
    {
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            if(source==null)
                return false;
            
            return source.IndexOf(value, comparisonType) != -1;
        }
    }
}
