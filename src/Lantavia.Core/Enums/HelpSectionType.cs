namespace Lantavia.Core.Enums
{
    public enum HelpSectionType
    {
        Paragraph = 0,   // پاراگراف
        Step = 1,        // گام / قدم
        Example = 2,     // مثال
        Warning = 3,     // هشدار
        Tip = 4          // نکته
    }
}
