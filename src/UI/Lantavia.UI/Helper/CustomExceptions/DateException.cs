namespace Lantavia.UI.Helper.CustomExceptions
{
    /// <summary>
    /// خطای تاریخ نامعتبر (مثلا تاریخ شمسی با فرمت اشتباه)
    /// </summary>
    public class DateException : Exception
    {
        public DateException(string message) : base(message)
        {
        }
    }
}
