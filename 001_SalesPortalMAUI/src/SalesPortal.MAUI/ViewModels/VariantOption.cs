/*
 * Describes one unit-of-measure choice for a product and builds its display text from label, unit
 * and MRP.
 */
namespace SalesPortal.MAUI.ViewModels;

/// <summary>A unit-of-measure option offered for a product.</summary>
public class VariantOption
{
    public int?     VariantId     { get; init; }
    public string   Label         { get; init; } = "";
    public string?  Unit          { get; init; }
    public string?  Sku           { get; init; }
    public decimal  Mrp           { get; init; }
    public decimal  SellingPrice  { get; init; }

    public string Display
    {
        get
        {
            var head = string.IsNullOrWhiteSpace(Unit) ? Label : Label + " · " + Unit;
            // MRP is appended only when positive, so Label "Box", Unit "12 pcs", Mrp 120 shows
            // "Box · 12 pcs · MRP 120.00"; a blank Unit drops its part.
            return Mrp > 0 ? $"{head} · MRP {Mrp:N2}" : head;
        }
    }
}
