using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Lantavia.UI.Helper;

namespace Lantavia.Core.Models.DataBase;

public class FinancialYear // جدول سال مالی
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(50)]
    public string Title { get; set; } // عنوان سال مالی (مثلاً سال 1404)

    [Required] // تاریخ شروع دوره مالی (میلادی)
    public long StartDateUnix { get; set; }

    [Required] // تاریخ پایان دوره مالی (میلادی)
    public long EndDateUnix { get; set; }

    public bool IsActive { get; set; } = true; // فعال/غیرفعال

    public bool IsDefault { get; set; } = false; // پیش‌فرض

    public bool IsClosed { get; set; } = false; // مختومه شده است یا خیر

    [Required]
    public int CompanyId { get; set; } // شرکت مالک

    // Navigation properties
    public virtual ICollection<Sanad> Sanads { get; set; } = new List<Sanad>();

    public virtual ICollection<Hesab> Hesabs { get; set; } = new List<Hesab>();

    public virtual ICollection<AccountGroup> AccountGroups { get; set; } = new List<AccountGroup>();

    [NotMapped]
    public string StartDateShamsi => DateConverter.ConvertUnixToPersianDate(StartDateUnix);

    [NotMapped]
    public string EndDateShamsi => DateConverter.ConvertUnixToPersianDate(EndDateUnix);
}
