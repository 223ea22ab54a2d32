/*
 * An editable view of one document line for the UI, with change-notifying properties. It is built
 * either from a SanadItem, which it keeps as SanadItemModel and copies fields from, or from raw
 * values, in which case SanadItemModel stays null. The date and time properties read the timestamp
 * from the kept model, so rows built from raw values report TarikhSanadUnix as 0. ToModel builds a
 * new SanadItem from the current edited values rather than returning the kept one.
 */
using System;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;

namespace Lantavia.Core.Models.UI
{
    public class SanadItemDisplay : NotifyDataErrorBase
    {
        private int _rowNumber;
        private int _hesabId;
        private string _hesabFullPath;
        private string _hesabCode;
        private string _hesabTitle;
        private string _sharhRadif;
        private decimal _mablaghBedehkar;
        private decimal _mablaghBestankar;

        /// <summary>
        /// Neither constructor sets RowNumber, so it stays 0 until it is assigned.
        /// </summary>
        public int RowNumber { get => _rowNumber; set => SetProperty(ref _rowNumber, value); }

        /// <summary>
        /// SanadItemModel is get-only and is assigned only by the constructor that takes a
        /// SanadItem.
        /// </summary>
        public SanadItem SanadItemModel { get; }
        public int HesabId { get => _hesabId; set => SetProperty(ref _hesabId, value); }
        public string HesabFullPath { get => _hesabFullPath; set => SetProperty(ref _hesabFullPath, value); }
        public string HesabCode { get => _hesabCode; set => SetProperty(ref _hesabCode, value); }
        public string HesabTitle { get => _hesabTitle; set => SetProperty(ref _hesabTitle, value); }
        public string SharhRadif { get => _sharhRadif; set => SetProperty(ref _sharhRadif, value); }
        public decimal MablaghBedehkar { get => _mablaghBedehkar; set => SetProperty(ref _mablaghBedehkar, value); }
        public decimal MablaghBestankar { get => _mablaghBestankar; set => SetProperty(ref _mablaghBestankar, value); }
        /// <summary>
        /// The null-conditional makes this 0 when no model is attached, which is always the case
        /// for rows built by the manual constructor.
        /// </summary>
        public long TarikhSanadUnix => SanadItemModel?.TarikhSanadUnix ?? 0;
        public string TarikhShamsi => DateConverter.ConvertUnixToPersianDate(TarikhSanadUnix);
        public string HourSanad => DateConverter.ConvertUnixToTime(TarikhSanadUnix);

        public SanadItemDisplay(SanadItem item)
        {

            // A null item throws ArgumentNullException before any field is copied.
            SanadItemModel = item ?? throw new ArgumentNullException(nameof(item));

            HesabId = item.HesabId;
            // Uses the linked account's code and title when Hesab is set, and falls back to the
            // snapshot values stored on the line when Hesab is null.
            HesabCode = item.Hesab?.Code ?? item.HesabCodeSnapshot;
            HesabTitle = item.Hesab?.Title ?? item.HesabTitleSnapshot;

            // There is no snapshot for the path, so a null Hesab gives an empty string.
            HesabFullPath = item.Hesab?.FullPath ?? "";
            SharhRadif = item.SharhRadif;
            MablaghBedehkar = item.MablaghBedehkar;
            MablaghBestankar = item.MablaghBestankar;
        }

        // سازنده دستی بدون import مستقیم SanadItem
        public SanadItemDisplay(
            int hesabId,
            string hesabCode,
            string hesabTitle,
            string hesabFullPath,
            string sharhRadif,
            decimal bedehkar,
            decimal bestankar)
        {
            HesabId = hesabId;
            HesabCode = hesabCode;
            HesabTitle = hesabTitle;
            HesabFullPath = hesabFullPath;
            SharhRadif = sharhRadif;
            MablaghBedehkar = bedehkar;
            MablaghBestankar = bestankar;
        }
        /// <summary>
        /// The new SanadItem receives the account id, row description, both amounts, and the
        /// displayed code and title as snapshots; HesabFullPath, RowNumber and the date are not
        /// carried over.
        /// </summary>
        public SanadItem ToModel()
        {
            return new SanadItem
            {
                HesabId = this.HesabId,
                SharhRadif = this.SharhRadif,
                MablaghBedehkar = this.MablaghBedehkar,
                MablaghBestankar = this.MablaghBestankar,
                HesabCodeSnapshot = this.HesabCode,
                HesabTitleSnapshot = this.HesabTitle
            };
        }
    }
}
