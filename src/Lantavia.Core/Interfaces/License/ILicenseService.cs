/*
 * License contract: verify license data against a Base64 signature, and produce a client key.
 */
using Lantavia.Core.Models.License;

namespace Lantavia.Core.Interfaces.License
{
    public interface ILicenseService
    {
        LicenseVerificationResult VerifyLicense(string licenseData, string signatureBase64);
        string GenerateClientKey();
    }
}
