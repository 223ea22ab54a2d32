/*
 * Two members with implicit values: Excel is 0 and Csv is 1.
 */
namespace Lantavia.Core.Enums
{
    public enum ImportFileType
    {
        Excel,
        Csv
    }
}
