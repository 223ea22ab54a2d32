using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Lantavia.Core.Enums;

namespace Lantavia.Core.OldModel
{
    //   سربرگ سند حسابداری - نسخه قدیمی
    public class OldSanadHeader
    {
        [Key]
        public int SanadID { get; set; } // شماره سند

        [Required]
        [MaxLength(50)]
        public string ShomareSanad { get; set; } // شماره سند

        [Required]
        public long TarikhSanadUnix { get; set; } // تاریخ عملیات به صورت UNIX

        [MaxLength(500)]
        public string SharhSanad { get; set; } // شرح کلی سند

        [Required]
        public VaziatSanadEnum VaziatSanad { get; set; } // وضعیت سند در مراحل گردش

        [NotMapped]
        public NoeSanadEnum NoeSanad { get; set; } = NoeSanadEnum.Normal;

        // جمع بدهکار سند - محاسبه در سطح برنامه
        [NotMapped]
        public decimal JamBedehkar => RadifHa?.Sum(r => r.MablaghBedehkar) ?? 0;

        // جمع بستانکار سند - محاسبه در سطح برنامه
        [NotMapped]
        public decimal JamBestankar => RadifHa?.Sum(r => r.MablaghBestankar) ?? 0;

        // مغایرت بین بدهکار و بستانکار - محاسبه در سطح برنامه
        [NotMapped]
        public decimal Ekhtelaf => JamBedehkar - JamBestankar;

        public virtual ICollection<OldSanadRadif> RadifHa { get; set; } = new List<OldSanadRadif>();
    }
}
