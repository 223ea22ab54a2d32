/*
 * One line of an old-format accounting document, mapped by Entity Framework data annotations and
 * bound to the UI through NotifyDataErrorBase. It belongs to an OldSanadHeader through SanadID,
 * and it points by id to a required Moein account and an optional Tafsili account while also
 * keeping code and title text for each. Every editable setter compares with the current value and
 * raises a change event only when the value differs. TarikhSanadUnix has no setter and reads the
 * date from ParentSanad, giving 0 when ParentSanad is null, and RowNumber lives only in memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Lantavia.UI.Helper;

namespace Lantavia.Core.OldModel
{
    //  ردیف های سند حسابداری - نسخه قدیمی
    public class OldSanadRadif : NotifyDataErrorBase
    {
        [Key] public int Id { get; set; }

        /// <summary>
        /// ParentSanad on the next line uses this value as its foreign key.
        /// </summary>
        [Required] public int SanadID { get; set; }

        [ForeignKey("SanadID")] public virtual OldSanadHeader ParentSanad { get; set; }

        private int _hesabMoeinID;

        [Required]
        public int HesabMoeinID
        {
            get => _hesabMoeinID;
            set
            {
                if (_hesabMoeinID != value)
                {
                    _hesabMoeinID = value;
                    OnPropertyChanged(nameof(HesabMoeinID));
                }
            }
        }

        /// <summary>
        /// Kept as text beside HesabMoeinID; nothing in this class keeps the text in step with the
        /// account that the id points to.
        /// </summary>
        private string _codeMoein;

        [MaxLength(50)]
        public string CodeMoein
        {
            get => _codeMoein;
            set
            {
                if (_codeMoein != value)
                {
                    _codeMoein = value;
                    OnPropertyChanged(nameof(CodeMoein));
                }
            }
        }

        private string _titleMoein;

        [MaxLength(200)]
        public string TitleMoein
        {
            get => _titleMoein;
            set
            {
                if (_titleMoein != value)
                {
                    _titleMoein = value;
                    OnPropertyChanged(nameof(TitleMoein));
                }
            }
        }

        /// <summary>
        /// Nullable because a line may have no Tafsili account; the != check compares nullable
        /// ints, so assigning null over null raises no event.
        /// </summary>
        private int? _hesabTafsiliID;

        public int? HesabTafsiliID
        {
            get => _hesabTafsiliID;
            set
            {
                if (_hesabTafsiliID != value)
                {
                    _hesabTafsiliID = value;
                    OnPropertyChanged(nameof(HesabTafsiliID));
                }
            }
        }

        private string _codeTafsili;

        [MaxLength(50)]
        public string CodeTafsili
        {
            get => _codeTafsili;
            set
            {
                if (_codeTafsili != value)
                {
                    _codeTafsili = value;
                    OnPropertyChanged(nameof(CodeTafsili));
                }
            }
        }

        private string _titleTafsili;

        [MaxLength(200)]
        public string TitleTafsili
        {
            get => _titleTafsili;
            set
            {
                if (_titleTafsili != value)
                {
                    _titleTafsili = value;
                    OnPropertyChanged(nameof(TitleTafsili));
                }
            }
        }

        private string _sharhRadif;

        [MaxLength(500)]
        public string SharhRadif
        {
            get => _sharhRadif;
            set
            {
                if (_sharhRadif != value)
                {
                    _sharhRadif = value;
                    OnPropertyChanged(nameof(SharhRadif));
                }
            }
        }

        private decimal _mablaghBedehkar;

        /// <summary>
        /// Mapped to decimal(18,2), which holds at most 16 digits before the point and 2 after.
        /// </summary>
        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal MablaghBedehkar
        {
            get => _mablaghBedehkar;
            set
            {
                if (_mablaghBedehkar != value)
                {
                    _mablaghBedehkar = value;
                    OnPropertyChanged(nameof(MablaghBedehkar));
                }
            }
        }

        private decimal _mablaghBestankar;

        [Required]
        [Column(TypeName = "decimal(18,2)")]
        public decimal MablaghBestankar
        {
            get => _mablaghBestankar;
            set
            {
                if (_mablaghBestankar != value)
                {
                    _mablaghBestankar = value;
                    OnPropertyChanged(nameof(MablaghBestankar));
                }
            }
        }

        // تاریخ سند به صورت UNIX - همیشه با تغییر سند هم بروز میشود
        public long TarikhSanadUnix => ParentSanad?.TarikhSanadUnix ?? 0;

        /// <summary>
        /// HesabTafsiliID is nullable, so this relation is optional, while OldHesabMoein below
        /// relies on the required HesabMoeinID.
        /// </summary>
        [ForeignKey("HesabTafsiliID")]
        public virtual OldHesabTafsili OldHesabTafsili { get; set; }

        [ForeignKey("HesabMoeinID")]
        public virtual OldHesabMoein OldHesabMoein { get; set; }

        /// <summary>
        /// RowNumber and its field are excluded from the table, so the value exists only in memory.
        /// </summary>
        [NotMapped] private int _rowNumber;

        [NotMapped]
        public int RowNumber
        {
            get => _rowNumber;
            set
            {
                if (_rowNumber != value)
                {
                    _rowNumber = value;
                    OnPropertyChanged(nameof(RowNumber));
                }
            }
        }

        // کپی ردیف سند
        public OldSanadRadif Clone()
        {
            // Id and SanadID are copied as well, so the copy refers to the same row and header
            // unless they are reset. ParentSanad, both account navigations and RowNumber are left
            // unset, so TarikhSanadUnix on the copy reads 0 until ParentSanad is assigned.
            return new OldSanadRadif
            {
                Id = Id,
                SanadID = SanadID,
                HesabMoeinID = HesabMoeinID,
                CodeMoein = CodeMoein,
                TitleMoein = TitleMoein,
                HesabTafsiliID = HesabTafsiliID,
                CodeTafsili = CodeTafsili,
                TitleTafsili = TitleTafsili,
                SharhRadif = SharhRadif,
                MablaghBedehkar = MablaghBedehkar,
                MablaghBestankar = MablaghBestankar
            };
        }
    }
}
