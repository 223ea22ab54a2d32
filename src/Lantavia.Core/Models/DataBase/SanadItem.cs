using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Lantavia.Core.Models.DataBase;

public class SanadItem
{
    [Key]
    public int Id { get; set; }

    [Required]
    public int SanadId { get; set; }
    [ForeignKey("SanadId")]
    public virtual Sanad Sanad { get; set; }

    [Required]
    public int HesabId { get; set; }
    [ForeignKey("HesabId")]
    public virtual Hesab Hesab { get; set; }

    [MaxLength(50)]
    public string? HesabCodeSnapshot { get; set; } //کد حساب در زمان ثبت سند (برای حفظ سابقه)

    [MaxLength(200)]
    public string? HesabTitleSnapshot { get; set; } //عنوان حساب در زمان ثبت سند (برای حفظ سابقه)

    [MaxLength(500)]
    public string? SharhRadif { get; set; }

    [Required]
    [Column(TypeName = "decimal(18,2)")]
    public decimal MablaghBedehkar { get; set; }

    [Required]
    [Column(TypeName = "decimal(18,2)")]
    public decimal MablaghBestankar { get; set; }

    [MaxLength(50)] //کد آیتم همان ردیف مفصل سند می باشد
    public string? ReferenceCode { get; set; }

    [MaxLength(50)]
    public string? ProjectCode { get; set; }

    // --- Audit ---
    [MaxLength(100)]
    public string CreatedBy { get; set; }

    public DateTime CreatedDate { get; set; }

    [MaxLength(100)]
    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedDate { get; set; }

    [NotMapped]
    public long TarikhSanadUnix => Sanad?.TarikhSanadUnix ?? 0;

    [NotMapped]
    public int RowNumber { get; set; }

    [NotMapped]
    public int DisplayOrder
    {
        get
        {
            if (int.TryParse(ReferenceCode, out int order))
                return order;
            return Id;
        }
        set => ReferenceCode = value.ToString();
    }

    // --- تفصیلی شناور (پویا از جدول) ---
    /// <summary>شناسه تفصیلی شماره 1 از جدول FloatingTafsils (نوع آن بر اساس Type خود رکورد تعیین می‌شود)</summary>
    public int? FloatingTafsil1Id { get; set; }

    /// <summary>شناسه تفصیلی شماره 2 از جدول FloatingTafsils</summary>
    public int? FloatingTafsil2Id { get; set; }

    /// <summary>شناسه تفصیلی شماره 3 از جدول FloatingTafsils</summary>
    public int? FloatingTafsil3Id { get; set; }

    [ForeignKey("FloatingTafsil1Id")]
    public virtual FloatingTafsil? Tafsil1 { get; set; }

    [ForeignKey("FloatingTafsil2Id")]
    public virtual FloatingTafsil? Tafsil2 { get; set; }

    [ForeignKey("FloatingTafsil3Id")]
    public virtual FloatingTafsil? Tafsil3 { get; set; }

    /// <summary>اسناپ‌شات عنوان تفصیلی 1</summary>
    [MaxLength(200)]
    public string? Tafsil1TitleSnapshot { get; set; }

    /// <summary>اسناپ‌شات عنوان تفصیلی 2</summary>
    [MaxLength(200)]
    public string? Tafsil2TitleSnapshot { get; set; }

    /// <summary>اسناپ‌شات عنوان تفصیلی 3</summary>
    [MaxLength(200)]
    public string? Tafsil3TitleSnapshot { get; set; }
}
