/*
 * GetAncestorByLevel walks ParentAccount upward and returns the account itself or the nearest
 * ancestor whose Level equals targetLevel; a null input or no match gives null, the same result as
 * HesabHelper.GetAncestorByLevel.
 */
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Models.General
{
    public class ModelHelper
    {
        public static Hesab GetAncestorByLevel(Hesab hesab, HesabLevel targetLevel)
        {
            if (hesab == null) return null;

            var current = hesab;
            while (current != null)
            {
                if (current.Level == targetLevel)
                    return current;
                current = current.ParentAccount;
            }

            return null;
        }
    }

}
