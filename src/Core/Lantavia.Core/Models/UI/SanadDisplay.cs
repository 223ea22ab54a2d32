/*
 * Carries one Sanad record as editable, change-notifying state and converts it back with ToModel.
 * The model constructor copies every field and keeps the original instance in SanadModel. The
 * parameterless constructor leaves SanadModel null and every field at its default. TarikhSanadUnix
 * is the one stored timestamp: TarikhShamsi and HourSand are derived from it on each read, and its
 * setter raises notices for both. ToModel builds a fresh Sanad instead of updating SanadModel.
 */
using System.ComponentModel.DataAnnotations;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.DataBase;
using Lantavia.UI.Helper;

namespace Lantavia.Core.Models.UI
{
    public class SanadDisplay : NotifyDataErrorBase
    {
        public int RowNumber { get; set; }

        public int Id { get; set; }

        private string _shomareSanad;

        public string ShomareSanad
        {
            get => _shomareSanad;
            set => SetProperty(ref _shomareSanad, value);
        }

        private int? _shomareSanadFinal;

        public int? ShomareSanadFinal
        {
            get => _shomareSanadFinal;
            set => SetProperty(ref _shomareSanadFinal, value);
        }

        private long _tarikhSanadUnix;

        public long TarikhSanadUnix
        {
            get => _tarikhSanadUnix;
            set
            {
                // The extra notices for the two derived strings are raised only when SetProperty
                // returns true for the new timestamp.
                if (SetProperty(ref _tarikhSanadUnix, value))
                {
                    OnPropertyChanged(nameof(TarikhShamsi));
                    OnPropertyChanged(nameof(HourSand));
                }
            }
        }

        /// <summary>
        /// Both strings are recomputed from TarikhSanadUnix through DateConverter on every read,
        /// and nothing is cached.
        /// </summary>
        public string TarikhShamsi => DateConverter.ConvertUnixToPersianDate(TarikhSanadUnix);
        public string HourSand => DateConverter.ConvertUnixToTime(TarikhSanadUnix);

        private string _sharhSanad;

        public string SharhSanad
        {
            get => _sharhSanad;
            set => SetProperty(ref _sharhSanad, value);
        }

        private VaziatSanadEnum _vaziatSanad;

        public VaziatSanadEnum VaziatSanad
        {
            get => _vaziatSanad;
            set => SetProperty(ref _vaziatSanad, value);
        }

        private NoeSanadEnum _noeSanad;

        public NoeSanadEnum NoeSanad
        {
            get => _noeSanad;
            set => SetProperty(ref _noeSanad, value);
        }

        /// <summary>
        /// These five are plain auto-properties with no change notice. The constructor copies them
        /// in and ToModel copies them out.
        /// </summary>
        public int CompanyId { get; set; }
        public int FinancialYearId { get; set; }
        public int? Mah { get; set; }
        public bool IsReversed { get; set; }
        public bool IsAdjustingEntry { get; set; }

        private decimal _jamBedehkar;

        public decimal JamBedehkar
        {
            get => _jamBedehkar;
            set => SetProperty(ref _jamBedehkar, value);
        }

        private decimal _jamBestankar;

        public decimal JamBestankar
        {
            get => _jamBestankar;
            set => SetProperty(ref _jamBestankar, value);
        }

        /// <summary>
        /// Stored as given and not computed from JamBedehkar and JamBestankar, so setting either
        /// sum leaves it unchanged.
        /// </summary>
        private decimal _ekhtelaf;

        public decimal Ekhtelaf
        {
            get => _ekhtelaf;
            set => SetProperty(ref _ekhtelaf, value);
        }

        public Sanad SanadModel { get; }

        /// <summary>
        /// A null model throws NullReferenceException at the first field read. The same instance
        /// stays reachable through SanadModel.
        /// </summary>
        public SanadDisplay(Sanad model)
        {
            SanadModel = model;
            Id = model.Id;
            ShomareSanad = model.ShomareSanad;
            ShomareSanadFinal = model.ShomareSanadFinal;
            TarikhSanadUnix = model.TarikhSanadUnix;
            SharhSanad = model.SharhSanad;
            VaziatSanad = model.VaziatSanad;
            NoeSanad = model.NoeSanad;
            CompanyId = model.CompanyId;
            FinancialYearId = model.FinancialYearId;
            Mah = model.Mah;
            IsReversed = model.IsReversed;
            IsAdjustingEntry = model.IsAdjustingEntry;
            JamBedehkar = model.JamBedehkar;
            JamBestankar = model.JamBestankar;
            Ekhtelaf = model.Ekhtelaf;
        }
        public SanadDisplay() { }
        /// <summary>
        /// Copies the header fields into a new Sanad and fills TarikhSanadShamsi from TarikhShamsi.
        /// JamBedehkar, JamBestankar, Ekhtelaf and RowNumber are not set on it, and SanadModel is
        /// not touched.
        /// </summary>
        public Sanad ToModel()
        {
            return new Sanad
            {
                Id = Id,
                ShomareSanad = ShomareSanad,
                ShomareSanadFinal = ShomareSanadFinal,
                TarikhSanadUnix = TarikhSanadUnix,
                TarikhSanadShamsi = TarikhShamsi,
                SharhSanad = SharhSanad,
                VaziatSanad = VaziatSanad,
                NoeSanad = NoeSanad,
                CompanyId = CompanyId,
                FinancialYearId = FinancialYearId,
                Mah = Mah,
                IsReversed = IsReversed,
                IsAdjustingEntry = IsAdjustingEntry
            };
        }
    }
}
