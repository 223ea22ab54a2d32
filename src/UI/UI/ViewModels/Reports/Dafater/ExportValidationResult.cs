namespace Lantavia.UI.ViewModels.Reports.Dafater
{
    /// <summary>
    /// نتیجه اعتبارسنجی ردیف‌های سند پیش از خروجی گرفتن
    /// </summary>
    public class ExportValidationResult
    {
        public bool IsValid => Errors.Count == 0;

        public List<string> Errors { get; private set; } = new List<string>();

        public static ExportValidationResult Success() => new ExportValidationResult();

        public static ExportValidationResult Failure(List<string> errors) => new ExportValidationResult { Errors = errors };
    }
}
