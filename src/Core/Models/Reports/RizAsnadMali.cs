/*
 * A detail row of a financial document: the document number, account code and path, debit and
 * credit amounts, a Unix timestamp, the document and row descriptions, and a status. The Shamsi
 * date and time strings are not stored; DateConverter computes them from TarikhSanadUnix on every
 * read.
 */
using Lantavia.UI.Helper;
using Lantavia.Core.Enums;
using Lantavia.Core.Models.UI;

namespace Lantavia.Core.Models.Reports

{
    public class RizAsnadMali
    {
        public string ShomareSanad { get; set; }
        public string Code { get; set; }
        public string HesabPath { get; set; }
        public decimal MablaghBedehkar { get; set; }
        public decimal MablaghBestankar { get; set; }
        public long TarikhSanadUnix { get; set; }
        /// <summary>
        /// Both derived strings follow TarikhSanadUnix, so setting the timestamp alone updates
        /// them.
        /// </summary>
        public string TarikhSanadShamsi => DateConverter.ConvertUnixToPersianDate(TarikhSanadUnix);
        public string HourSanad => DateConverter.ConvertUnixToTime(TarikhSanadUnix);
        public string SharhSanad { get; set; }
        public string SharhRadif { get; set; }
        public VaziatSanadEnum VaziatSanad { get; set; }
        public RizAsnadMali() { }


        /// <summary>
        /// Assigns every stored property; the date and hour strings need no argument because they
        /// are derived.
        /// </summary>
        public RizAsnadMali(string shomareSanad, string code, string hesabPath, decimal mablaghBedehkar, decimal mablaghBestankar, long tarikhSanadUnix, string sharhSanad,
            string sharhRadif, VaziatSanadEnum vaziatSanad)
        {
            ShomareSanad = shomareSanad;
            Code = code;
            HesabPath = hesabPath;
            MablaghBedehkar = mablaghBedehkar;
            MablaghBestankar = mablaghBestankar;
            TarikhSanadUnix = tarikhSanadUnix;
            SharhSanad = sharhSanad;
            SharhRadif = sharhRadif;

            VaziatSanad = vaziatSanad;
        }
    }
}
