using System.Threading.Tasks;
using Lantavia.Core.Models.DataBase;

namespace Lantavia.Core.Interfaces.Validation
{
    /// <summary>
    /// Contract for account checks. An implementation returns normally when the account passes and
    /// throws when a rule is broken.
    /// </summary>
    public interface IHesabValidator
    {
        /// <summary>
        /// بررسی برای ایجاد و یا بروزرسانی یک حساب جدید
        /// </summary>
        /// <exception cref="ValidationException">در صورت خطا پرتاب می‌شود.</exception>
        Task ValidateForCreateOrUpdateAsync(Hesab hesab);

        /// <summary>
        /// بررسی برای حذف یک حساب
        /// </summary>
        /// <exception cref="ValidationException">در صورت خطا پرتاب می‌شود.</exception>
        Task ValidateBeforeDeleteAsync(int hesabId);
    }
}
