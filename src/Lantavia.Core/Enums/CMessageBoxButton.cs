namespace Lantavia.Core.Enums
{
    public enum CMessageBoxButton
    {
        OK,
        OKCancel,
        YesNoCancel,
        YesNo
    }
    /// <summary>
    /// آیکن پیام‌باکس (I: اطلاعات، W: هشدار، E: خطا، S: موفقیت، Q: پرسش)
    /// </summary>
    public enum CMessageBoxIcon
    {
        I,
        W,
        E,
        S,
        Q
    }
    /// <summary>
    /// نتیجه پیام‌باکس
    /// </summary>
    public enum CMessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }
}
