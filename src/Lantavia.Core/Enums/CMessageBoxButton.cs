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
