/*
 * Ties a license to a machine and validates it. GenerateClientKey takes the hardware id from the
 * injected IMachineInfoProvider, puts the Salt constant in front, hashes the result with SHA-256
 * and returns it as Base64. VerifyLicense splits the pipe-separated license text, checks the
 * optional expiry and verifies the RSA signature with the public key, which the constructor
 * converts once from PEM to XML. It then compares any embedded client key with this machine's key.
 * Failures come back as a LicenseVerificationResult with a message instead of being thrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Lantavia.Core.Interfaces.License;
using Lantavia.Core.Models.License;

namespace Lantavia.Business.License
{
    public class LicenseService : ILicenseService
    {
        private readonly string _publicXml;
        private readonly IMachineInfoProvider _machineInfoProvider;
        private const string Salt = "LICENSE_SALT_PLACEHOLDER";

        public LicenseService()
            : this(new MachineInfoProvider())
        {
        }

        public LicenseService(IMachineInfoProvider machineInfoProvider)
        {
            _machineInfoProvider = machineInfoProvider ?? throw new ArgumentNullException(nameof(machineInfoProvider));

            // حتماً همون public key همسان با private-key.pem اینجا هست:
            _publicXml = PemConverter.ConvertPublicPemToXml(PublicKeyStore.PublicKeyPem);
        }

        public string GenerateClientKey()
        {
            string hwId = _machineInfoProvider.GetMachineHardwareId();
            string combined = Salt + hwId;
            using (var sha = SHA256.Create())
            {
                // SHA-256 always yields 32 bytes, so the key is always 44 Base64 characters and
                // ends in a single '='.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(combined));
                return Convert.ToBase64String(hash);
            }
        }

        public LicenseVerificationResult VerifyLicense(string licenseData, string signatureBase64)
        {
            if (string.IsNullOrWhiteSpace(licenseData) || string.IsNullOrWhiteSpace(signatureBase64))
            {
                return new LicenseVerificationResult
                {
                    IsValid = false,
                    Message = "داده یا امضای لایسنس خالی است."
                };
            }

            // مرحله تفکیک: ClientKey (اگر بود),،ExpiryDate
            string[] lines = licenseData.Split('|');
            if (lines.Length == 0)
            {
                return new LicenseVerificationResult { IsValid = false, Message = "فرمت لایسنس نامعتبر است." };
            }

            // The first field is the client key: for "abc|x" it is "abc", and text with no '|'
            // becomes the key as a whole.
            string reconstructedKey = lines[0];
            DateTime? expiry = null;
            // A missing or unparseable second field leaves expiry null, so no expiry check
            // happens; parsing follows the current culture.
            if (lines.Length > 1 && DateTime.TryParse(lines[1], out var parsedDate))
            {
                expiry = parsedDate;
            }

            // چک انقضا:
            if (expiry.HasValue && expiry.Value < DateTime.Now)
            {
                return new LicenseVerificationResult
                {
                    IsValid = false,
                    Message = "لایسنس منقضی شده است.",
                    ExpiryDate = expiry
                };
            }

            // امضا را دیکد کن (بررسی فرمت هر چه زودتر):
            byte[] signatureBytes;
            try
            {
                // Malformed Base64 makes FromBase64String throw a FormatException, which this
                // block reports as an invalid signature.
                signatureBytes = Convert.FromBase64String(signatureBase64);
            }
            catch
            {
                return new LicenseVerificationResult { IsValid = false, Message = "امضای لایسنس نامعتبر است." };
            }

            // آماده سازی داده برای verify
            byte[] dataBytes = Encoding.UTF8.GetBytes(licenseData);

            // اینجا فقط از public key برای verify استفاده می\u200Cکنیم.
            try
            {
                using (var rsaPub = new RSACryptoServiceProvider())
                {
                    rsaPub.FromXmlString(_publicXml);
                    // The signature covers the UTF-8 bytes of the whole license string, separators
                    // and any extra fields included, hashed with SHA-256 under PKCS#1 v1.5. The
                    // issuer must therefore sign exactly the same text.
                    bool ok = rsaPub.VerifyData(dataBytes, CryptoConfig.MapNameToOID("SHA256"), signatureBytes);
                    if (!ok)
                    {
                        return new LicenseVerificationResult
                        {
                            IsValid = false,
                            Message = "امضای دیجیتال لایسنس معتبر نیست."
                        };
                    }

                    // اگر ClientKey در لایسنس آمده باشد، باید با کلید همین سیستم یکی باشد
                    string licensedKey = reconstructedKey.Trim();
                    // A first field that is empty or all whitespace skips the machine check.
                    // Otherwise the trimmed key must match GenerateClientKey() exactly,
                    // case-sensitive.
                    if (licensedKey.Length > 0 &&
                        !string.Equals(licensedKey, GenerateClientKey(), StringComparison.Ordinal))
                    {
                        return new LicenseVerificationResult
                        {
                            IsValid = false,
                            Message = "این لایسنس برای این سیستم صادر نشده است.",
                            ExpiryDate = expiry
                        };
                    }

                    return new LicenseVerificationResult
                    {
                        IsValid = true,
                        Message = "لایسنس معتبر است.",
                        ExpiryDate = expiry
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions from key import, verification or client key generation end up here,
                // with their message appended.
                return new LicenseVerificationResult
                {
                    IsValid = false,
                    Message = "خطا در اعتبارسنجی: " + ex.Message
                };
            }
        }
    }
}
