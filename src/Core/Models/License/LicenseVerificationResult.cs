using System;

namespace Lantavia.Core.Models.License
{
    public class LicenseVerificationResult
    {
        public bool IsValid { get; set; }   // ✅ نتیجه اعتبار
        public string Message { get; set; }       // ✅ پیام اختیاری (خطا یا موفقیت)
        public DateTime? ExpiryDate { get; set; }
    }
}
