/*
 * Severity levels for progress messages, ordered from Info (0) to Error (2).
 */
namespace Lantavia.Core.Enums
{
    public enum ProgressMessageType
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }
}
