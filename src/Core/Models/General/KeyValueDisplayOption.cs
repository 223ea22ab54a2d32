/*
 * Pairs a stored key with the text displayed for it.
 */
namespace Lantavia.Core.Models.General
{
    public class KeyValueDisplayOption
    {
        public string Key { get; set; }
        public string Display { get; set; }
    }
}
