using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase;

public class FloatingTafsil // جدول تفصیلی‌های شناور
{
    [Key]
    public int Id { get; set; }

    [Required]
    public int CompanyId { get; set; } // هر شرکت تفصیلی‌های خودش را دارد

    /// <summary>کد تفصیلی شناور</summary>
    [MaxLength(50)]
    public string Code { get; set; } = string.Empty;

    /// <summary>عنوان تفصیلی شناور</summary>
    [Required]
    [MaxLength(200)]
    public string Title { get; set; } = string.Empty;

    /// <summary>نوع تفصیلی شناور</summary>
    public FloatingTafsilType Type { get; set; } = FloatingTafsilType.Other;

    /// <summary>فعال/غیرفعال</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>اختیاری: فیلد داخلی برای ذخیره اطلاعات کاربر مانند معرف شخص یا توضیحات</summary>
    public string ExtraInfo { get; set; } = string.Empty;

    // Navigation properties
    public virtual ICollection<SanadItem> SanadItemsAsTafsil1 { get; set; } = new List<SanadItem>();

    public virtual ICollection<SanadItem> SanadItemsAsTafsil2 { get; set; } = new List<SanadItem>();

    public virtual ICollection<SanadItem> SanadItemsAsTafsil3 { get; set; } = new List<SanadItem>();

    // --- Audit ---
    [MaxLength(100)]
    public string CreatedBy { get; set; }

    public DateTime CreatedDate { get; set; }

    [MaxLength(100)]
    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedDate { get; set; }
}
