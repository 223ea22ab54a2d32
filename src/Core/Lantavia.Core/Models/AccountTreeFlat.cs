/*
 * One flattened path through the account tree held as plain strings: a group title followed by
 * code and title pairs for Kol, Moein, Tafsili and three further Tafsili levels, with no behaviour
 * of its own.
 */
namespace Lantavia.Core.Models
{
    // مدل سبک برای نایل و مقایسه سریع
    public class AccountTreeFlat
    {
        public string GroupTitle { get; set; }

        public string KolCode { get; set; }
        public string KolTitle { get; set; }

        public string MoeinCode { get; set; }
        public string MoeinTitle { get; set; }

        public string TafsiliCode { get; set; }
        public string TafsiliTitle { get; set; }

        public string Tafsili1Code { get; set; }
        public string Tafsili1Title { get; set; }

        public string Tafsili2Code { get; set; }
        public string Tafsili2Title { get; set; }

        public string Tafsili3Code { get; set; }
        public string Tafsili3Title { get; set; }
    }
}
