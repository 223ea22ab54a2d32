/*
 * One display row of an account's turnover listing, bound to the UI through ViewModelBase. It
 * carries the document number, the date as Shamsi text, descriptions, type and status, the account
 * and the opposite account as code and title strings, up to three Tafsil titles, debit and credit
 * amounts, and a Balance with a text BalanceType. Every value property except IsTransactionRow
 * goes through SetProperty, and every string field starts as an empty string, so bound text never
 * starts out null.
 */
using Lantavia.Core.Enums;
using Lantavia.UI.ViewModels;

namespace Lantavia.Core.Models.UI
{
    public class GardashHasabDisplay : ViewModelBase
    {
        private int _id;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        private string _shomareSanad = string.Empty;

        public string ShomareSanad
        {
            get => _shomareSanad;
            set => SetProperty(ref _shomareSanad, value);
        }

        private string _tarikhSanadShamsi = string.Empty;

        public string TarikhSanadShamsi
        {
            get => _tarikhSanadShamsi;
            set => SetProperty(ref _tarikhSanadShamsi, value);
        }

        private string _sharhSanad = string.Empty;

        public string SharhSanad
        {
            get => _sharhSanad;
            set => SetProperty(ref _sharhSanad, value);
        }

        private NoeSanadEnum _noeSanad;

        public NoeSanadEnum NoeSanad
        {
            get => _noeSanad;
            set => SetProperty(ref _noeSanad, value);
        }

        private VaziatSanadEnum _vaziatSanad;

        public VaziatSanadEnum VaziatSanad
        {
            get => _vaziatSanad;
            set => SetProperty(ref _vaziatSanad, value);
        }

        // HesapMoein
        private string _hesabCodeSnapshot = string.Empty;

        /// <summary>
        /// The account's code and title are held as plain strings on the row, not as a reference to
        /// an account object.
        /// </summary>
        public string HesabCodeSnapshot
        {
            get => _hesabCodeSnapshot;
            set => SetProperty(ref _hesabCodeSnapshot, value);
        }

        private string _hesabTitleSnapshot = string.Empty;

        public string HesabTitleSnapshot
        {
            get => _hesabTitleSnapshot;
            set => SetProperty(ref _hesabTitleSnapshot, value);
        }

        private decimal _mablaghBedehkar;

        /// <summary>
        /// Debit and credit are kept as two separate properties rather than one signed amount.
        /// </summary>
        public decimal MablaghBedehkar
        {
            get => _mablaghBedehkar;
            set => SetProperty(ref _mablaghBedehkar, value);
        }

        private decimal _mablaghBestankar;

        public decimal MablaghBestankar
        {
            get => _mablaghBestankar;
            set => SetProperty(ref _mablaghBestankar, value);
        }

        private string _sharhRadif = string.Empty;

        public string SharhRadif
        {
            get => _sharhRadif;
            set => SetProperty(ref _sharhRadif, value);
        }

        private string _oppositeHesabCode = string.Empty;

        /// <summary>
        /// The opposite account is held the same way, as code and title strings.
        /// </summary>
        public string OppositeHesabCode
        {
            get => _oppositeHesabCode;
            set => SetProperty(ref _oppositeHesabCode, value);
        }

        private string _oppositeHesabTitle = string.Empty;

        public string OppositeHesabTitle
        {
            get => _oppositeHesabTitle;
            set => SetProperty(ref _oppositeHesabTitle, value);
        }

        private string _tafsil1TitleSnapshot = string.Empty;

        public string Tafsil1TitleSnapshot
        {
            get => _tafsil1TitleSnapshot;
            set => SetProperty(ref _tafsil1TitleSnapshot, value);
        }

        private string _tafsil2TitleSnapshot = string.Empty;

        public string Tafsil2TitleSnapshot
        {
            get => _tafsil2TitleSnapshot;
            set => SetProperty(ref _tafsil2TitleSnapshot, value);
        }

        private string _tafsil3TitleSnapshot = string.Empty;

        public string Tafsil3TitleSnapshot
        {
            get => _tafsil3TitleSnapshot;
            set => SetProperty(ref _tafsil3TitleSnapshot, value);
        }

        private decimal _balance;

        /// <summary>
        /// Balance is a stored value set by the caller; nothing in this class recomputes it when
        /// MablaghBedehkar or MablaghBestankar changes.
        /// </summary>
        public decimal Balance
        {
            get => _balance;
            set => SetProperty(ref _balance, value);
        }

        private string _balanceType = string.Empty;

        // "بستانکاری / بدهکاری"
        public string BalanceType
        {
            get => _balanceType;
            set => SetProperty(ref _balanceType, value);
        }

        /// <summary>
        /// An auto-property that defaults to true; because it does not go through SetProperty,
        /// changing it after binding raises no change event.
        /// </summary>
        public bool IsTransactionRow { get; set; } = true;
    }
}
