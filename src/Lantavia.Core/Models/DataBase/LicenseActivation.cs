/*
 * Records one machine activation under a LicenseInfo. IsActive starts true and the fingerprint is
 * stored exactly as given.
 */
using System;

namespace Lantavia.Core.Models.DataBase;

public class LicenseActivation
{
    public int Id { get; set; }

    public string MachineFingerprint { get; set; }

    public DateTime ActivatedAt { get; set; }

    public bool IsActive { get; set; } = true;

    // relation
    public int LicenseInfoId { get; set; }
    public LicenseInfo LicenseInfo { get; set; }
}
