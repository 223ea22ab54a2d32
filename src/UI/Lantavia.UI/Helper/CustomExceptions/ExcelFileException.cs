namespace Lantavia.UI.Helper.CustomExceptions
{
    /// <summary>
    /// خطای خواندن یا پردازش فایل اکسل / CSV
    /// </summary>
    public class ExcelFileException : Exception
    {
        public ExcelFileException(string message) : base(message)
        {
        }

        public ExcelFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
