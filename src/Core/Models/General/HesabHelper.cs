/*
 * Static helpers that walk an account's ParentAccount chain toward the root: two build a title
 * path joined with " / ", one maps a level to the next lower level, and one finds the nearest
 * account at a given level.
 */
using System;
using System.Linq;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Models.General
{
    public static class HesabHelper
    {
        /// <summary>
        /// Collects titles from the account up to the root and then reverses them, so "Cash" under
        /// "Assets" gives "Assets / Cash"; a null account gives an empty string.
        /// </summary>
        public static string BuildFullPath(Hesab account)
        {
            if (account == null) return "";
            var path = new System.Collections.Generic.List<string>();

            var current = account;
            while (current != null)
            {
                path.Add(current.Title);
                current = current.ParentAccount;
            }

            path.Reverse();
            return string.Join(" / ", path);
        }

        /// <summary>
        /// Gives the same string as BuildFullPath, but inserts each title at the front instead of
        /// reversing at the end.
        /// </summary>
        public static string BuildAccountPath(Hesab hesab)
        {
            if (hesab == null) return "";

            var path = new System.Collections.Generic.List<string>();
            var current = hesab;

            while (current != null)
            {
                path.Insert(0, current.Title);
                current = current.ParentAccount;
            }

            return string.Join(" / ", path);
        }

        /// <summary>
        /// Kol maps to Moein and Moein to Tafsili; any other level, Tafsili included, throws
        /// InvalidOperationException.
        /// </summary>
        public static HesabLevel GetChildLevel(HesabLevel currentLevel) =>
                  currentLevel switch
                  {
                      HesabLevel.Kol => HesabLevel.Moein,
                      HesabLevel.Moein => HesabLevel.Tafsili,
                      _ => throw new InvalidOperationException("امکان ایجاد سطحی پایین‌تر وجود ندارد.")
                  };

        /// <summary>
        /// The account itself is checked first, so one already at desiredLevel is returned
        /// unchanged; a null account or no matching ancestor gives null.
        /// </summary>
        public static Hesab GetAncestorByLevel(Hesab account, HesabLevel desiredLevel)
        {
            var current = account;
            while (current != null)
            {
                if (current.Level == desiredLevel)
                    return current;
                current = current.ParentAccount;
            }
            return null;
        }

    }
}
