/*
 * Builds the pack options shown for a cached product. Variant rows are parsed from VariantsJson, a
 * price is resolved from PricesJson for the shop's category, and each variant is mapped to a
 * VariantOption ordered by sort order and then MRP. When no variants parse, a single option is
 * returned using the product's own unit, SKU, MRP and resolved price. Both JSON readers catch
 * every exception and fall back to an empty list or to product.SellingPrice, so malformed sync
 * data yields defaults instead of throwing.
 */
using System.Text.Json;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Enums;
using SalesPortal.MAUI.Field;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// Central packs for the catalogue SKU heading. Variants are the choices; if
/// none are parseable, we fall back to one standard line at the resolved scoped price.
/// </summary>
public static class ProductPackOptions
{
    public static List<VariantOption> Build(CachedProduct? product, string? shopCategory)
    {
        // A null product yields an empty list rather than null, so callers can bind the result
        // directly.
        if (product is null)
            return new List<VariantOption>();

        var scopedPrice = ResolvePrice(product, shopCategory);
        var variants = ParseVariants(product);
        var productUnit = Clean(product.Unit);

        if (variants.Count == 0)
        {
            return new List<VariantOption>
            {
                // No variant rows (or unparseable JSON) — one line with the same scoped price the header uses.
                new()
                {
                    VariantId = null,
                    Label = productUnit ?? "Standard",
                    Unit = productUnit,
                    Sku = product.Sku,
                    Mrp = product.Mrp,
                    SellingPrice = scopedPrice,
                }
            };
        }

        // A variant's own SellingPrice wins. Otherwise the resolved price is used when it is above
        // zero, else the variant's MRP: with MRP 50, no variant price and a scoped price of 0, the
        // option sells at 50.
        return variants
            .OrderBy(v => v.SortOrder)
            .ThenBy(v => v.Mrp)
            .Select(v => new VariantOption
            {
                VariantId = v.Id,
                Label = v.VariantLabel,
                Unit = Clean(v.Unit) ?? productUnit,
                Sku = v.Sku ?? product.Sku,
                Mrp = v.Mrp,
                SellingPrice = v.SellingPrice ?? (scopedPrice > 0 ? scopedPrice : v.Mrp),
            })
            .ToList();
    }

    /// <summary>
    /// Highest-priority price, skipping category prices for other categories. PricesJson from sync (product-level).
    /// </summary>
    public static decimal ResolvePrice(CachedProduct product, string? shopCategory)
    {
        if (string.IsNullOrEmpty(product.PricesJson))
            return product.SellingPrice;
        try
        {
            var all = JsonSerializer.Deserialize<List<SyncProductPriceDto>>(
                          product.PricesJson,
                          new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                      ?? new List<SyncProductPriceDto>();
            // Non-category prices always qualify, and category prices qualify only when ScopeValue
            // matches shopCategory ignoring case. The highest Priority wins, and because the sort
            // is stable, ties go to the earlier JSON entry: given a base price at priority 1 and a
            // "grocery" price at priority 5, a grocery shop gets the latter and any other shop
            // gets the former.
            var best = all
                .Where(p => p.Scope != PriceScope.Category
                            || string.Equals(p.ScopeValue, shopCategory, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(p => p.Priority)
                .FirstOrDefault();
            // An empty list or no qualifying entry falls back to the product's own SellingPrice.
            return best?.SellingPrice ?? product.SellingPrice;
        }
        catch
        {
            return product.SellingPrice;
        }
    }

    public static List<CachedVariant> ParseVariants(CachedProduct product)
    {
        if (string.IsNullOrEmpty(product.VariantsJson))
            return new();
        try
        {
            return JsonSerializer.Deserialize<List<CachedVariant>>(
                       product.VariantsJson,
                       new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
                   ?? new();
        }
        catch
        {
            return new();
        }
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null so the ?? fallbacks above take over: a variant
    /// unit of "  " inherits the product unit, and "Standard" is used if that is blank too.
    /// </summary>
    private static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
