using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase;

public class Hesab
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(50)]
    public string Code { get; set; } //کد حساب

    [Required]
    [MaxLength(200)]
    public string Title { get; set; } //عنوان حساب

    // === نسبت‌های مادر/فرزند ===
    public int? ParentId { get; set; }
    [ForeignKey("ParentId")]
    public virtual Hesab? ParentAccount { get; set; }

    public virtual ICollection<Hesab> Children { get; set; } = new List<Hesab>();

    public virtual ICollection<SanadItem> SanadItems { get; set; } = new List<SanadItem>();

    // === سطح سه‌گانه حساب در فرم تفصیلی ===
    [Required]
    public HesabLevel Level { get; set; }          // حساب کل / معین / تفصیلی

    /// <summary>
    /// true = حساب سند‌پذیر
    /// فقط حساب‌های با این فلگ روشن می‌توانند در سند حسابداری استفاده شوند.
    /// حساب‌های کل و معین شما می‌توانند false باشند و فقط به‌عنوان سطح اصلی گروه‌بندی استفاده می‌شوند.
    /// </summary>
    public bool CanPost { get; set; } = false;

    public int? AccountGroupId { get; set; }
    public AccountGroup? AccountGroup { get; set; }

    // --- Audit ---
    [MaxLength(100)]
    public string CreatedBy { get; set; }

    public DateTime CreatedDate { get; set; }

    [MaxLength(100)]
    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedDate { get; set; }

    // Computed properties
    [NotMapped]
    public AccountGroup? AccountGroupEffective => AccountGroup ?? ParentAccount?.AccountGroup;

    [NotMapped]
    public string CodeSnapshot => Code; // برای ثبت در SanadItem هنگام پست

    [NotMapped]
    public string TitleSnapshot => Title; // برای ثبت در SanadItem هنگام پست

    public bool IsActive { get; set; } = true;

    [Required]
    public int CompanyId { get; set; }

    [Required]
    public int FinancialYearId { get; set; }

    /// <summary>مسیر کامل کد حساب از سطح کل تا حساب فعلی (مثلاً "101-01-020")</summary>
    [MaxLength(500)]
    public string? FullPath { get; set; }

    /// <summary>عمق حساب در سلسله‌مراتب: 1=کل, 2=معین, 3=تفصیلی</summary>
    public int LevelDepth { get; set; }                // 1=کل, 2=معین, 3=تفصیلی

    /// <summary>
    /// ماهیت حساب (بدهکار یا بستانکار).
    /// - اگر Null باشد → ماهیت از گروه حساب یا حساب والد به ارث می‌رسد.
    /// </summary>
    public MahiyatHesab? Mahiyat { get; set; }

    /// <summary>ماهیت مؤثر حساب: اگر خودشان مقدار دارد همان را برمی‌گردانیم، وگرنه از گروه یا والد بالاتر به ارث می‌بریم</summary>
    [NotMapped]
    public MahiyatHesab MahiyatEffective
    {
        get
        {
            if (Mahiyat.HasValue)
                return Mahiyat.Value;
            if (AccountGroup != null && AccountGroup.DefaultMahiyat != MahiyatHesab.None)
                return AccountGroup.DefaultMahiyat;
            if (ParentAccount != null)
                return ParentAccount.MahiyatEffective;
            throw new InvalidOperationException(
                $"حساب (ID={Id}, Code={Code}, Title={Title}) فاقد ماهیت است و نمی‌توان ماهیت مؤثر را تعیین کرد.");
        }
    }

    /// <summary>
    /// نوع الزام تفصیلی برای حساب (الزامی/اختیاری/غیرمجاز).
    /// </summary>
    public TafsilFloatingRequirement TafsilFloatingRequirement { get; set; } = TafsilFloatingRequirement.None;

    /// <summary>
    /// تنظیمات تفصیلی شناور اختیاری/اجباری برای این حساب.
    /// </summary>
    public virtual ICollection<HesabFloatingTafsil> FloatingTafsilRules { get; set; } = new List<HesabFloatingTafsil>();
}
