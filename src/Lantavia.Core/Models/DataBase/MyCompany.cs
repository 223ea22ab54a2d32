/*
 * A company entity that owns financial years, accounts, documents, floating details and account
 * groups. Each collection starts as an empty list, so items can be added without null checks.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Lantavia.Core.Models.DataBase;

public class MyCompany
{
    [Key]
    public int Id { get; set; }

    [Required]
    [MaxLength(200)]
    public string Name { get; set; }

    [MaxLength(500)]
    public string? Description { get; set; }

    public string? Address { get; set; }

    /// <summary>
    /// Tins is required but, unlike Name and Description, has no MaxLength attribute.
    /// </summary>
    [Required]
    public string Tins { get; set; }

    public bool IsActive { get; set; } = true;

    public bool IsDefault { get; set; } = false;

    // Navigation properties
    public virtual ICollection<FinancialYear> FinancialYears { get; set; } = new List<FinancialYear>();

    public virtual ICollection<Hesab> Hesabs { get; set; } = new List<Hesab>();

    public virtual ICollection<Sanad> Sanads { get; set; } = new List<Sanad>();

    public virtual ICollection<FloatingTafsil> FloatingTafsils { get; set; } = new List<FloatingTafsil>();

    public virtual ICollection<AccountGroup> AccountGroups { get; set; } = new List<AccountGroup>();
}
