/*
 * Persian labels for the three hesab levels, Kol, Moein and Tafsili, kept as compile-time
 * constants.
 */
using System.ComponentModel.DataAnnotations;

namespace Lantavia.UI.Helper
{
    public static class Constant
    {
        public const string HesabKolName = "کل";
        public const string HesabMoeinName = "معین";
        public const string HesabTafsiliName = "تفصیلی";
    }
}
