/*
 * A rule row that links one Hesab, by HesabId, to a floating-detail type, marks it required or
 * optional, and orders it by Position.
 */
using Lantavia.Core.Enums;

namespace Lantavia.Core.Models.DataBase;

public class HesabFloatingTafsil
{
    public int Id { get; set; }

    public int HesabId { get; set; }

    public virtual Hesab Hesab { get; set; }

    public FloatingTafsilType FloatingTafsilType { get; set; }

    public bool IsRequired { get; set; }

    public int Position { get; set; }
}
