/*
 * A license record holding the key, plan, company and installation limits, optional expiry, holder
 * and signature, with its machine activations collected in Activations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase;

public class LicenseInfo
{
    public int Id { get; set; }

    public string LicenseKey { get; set; }

    public LicensePlan Plan { get; set; }
    public int BaseAllowedCompanies { get; set; }


    /// <summary>
    /// Computed and not stored. For example, 3 base slots plus 2 extra allow 5 companies.
    /// ExtraCompanySlots defaults to 0, so a new record allows only the base number.
    /// </summary>
    [NotMapped]
    public int AllowedCompanies => BaseAllowedCompanies + ExtraCompanySlots;
    public int? MaxDocsPerCompany { get; set; }

    public int ExtraCompanySlots { get; set; } = 0;
    public int AllowedInstallations { get; set; } = 1;
    public DateTime? ExpirationDate { get; set; }
    public string RegisteredTo { get; set; }
    public string Signature { get; set; }
    public bool IsFullVersion { get; set; } = false;

    public virtual ICollection<LicenseActivation> Activations { get; set; } = new List<LicenseActivation>();
}
