using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase;

public class Sanad
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(50)]
    public string ShomareSanad { get; set; } // شماره سند نمایشی

    /// <summary>شماره سند نهایی ثبت شده در دفتر قطعی.</summary>
    public int? ShomareSanadFinal { get; set; }
    [Required]
    public long TarikhSanadUnix { get; set; } // تاریخ سند به صورت استاندارد miladi

    [Required]
    [MaxLength(10)]
    public string TarikhSanadShamsi { get; set; } // تاریخ سند به صورت شمسی (برای سازگاری)

    [MaxLength(500)]
    public string? SharhSanad { get; set; }

    [Required]
    public VaziatSanadEnum VaziatSanad { get; set; } // وضعیت سند (موقت/قطعی)

    [Required]
    public NoeSanadEnum NoeSanad { get; set; } = NoeSanadEnum.Normal; // نوع سند

    public bool IsReversed { get; set; } = false; // آیا این سند توسط یک سند معکوس باطل شده است؟

    public bool IsAdjustingEntry { get; set; } = false; // آیا این سند جزو اسناد تعدیل در آستانه اختتامیه است؟

    [Required]
    public int FinancialYearId { get; set; }

    [ForeignKey("FinancialYearId")]
    public virtual FinancialYear FinancialYear { get; set; }

    public SanadSourceSystemEnum SourceSystem { get; set; } = SanadSourceSystemEnum.Manual; // سیستم ایجادکننده سند

    [MaxLength(100)]
    public string ReferenceNumber { get; set; } = string.Empty; // شماره فاکتور/سند خارجی در قالب حسابداری مالی

    public int? Mah { get; set; } // ماه سند: تعداد ماه‌های سپری‌شده از ابتدای سال مالی (۱=ماه اول سال مالی، ۲=دوم، ...)؛ مثال: سند تیر در سال مالی فروردین-اسفند=۴

    // Navigation property
    public virtual ICollection<SanadItem> SanadItems { get; set; } = new List<SanadItem>();

    // مشخصات مالک سند
    [Required]
    public int CompanyId { get; set; }

    // --- Audit ---
    [MaxLength(100)]
    public string CreatedBy { get; set; }

    public DateTime CreatedDate { get; set; }

    [MaxLength(100)]
    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedDate { get; set; }

    // Computed properties for UI display
    [NotMapped]
    public decimal JamBedehkar => SanadItems?.Sum(r => r.MablaghBedehkar) ?? 0;

    [NotMapped]
    public decimal JamBestankar => SanadItems?.Sum(r => r.MablaghBestankar) ?? 0;

    [NotMapped]
    public decimal Ekhtelaf => JamBedehkar - JamBestankar;
}
