/*
 * Unit tests of the rules behind pricing, pack options, mandatory SKUs, no-sale reasons and UPI QR
 * codes. They are built from cached data: a CachedProduct with JSON price and variant lists, or
 * HeldReference settings.
 */
using System.Text.Json;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Tests;

/// <summary>The rules an order, a no-sale call and a UPI collection rest on, from the data the phone holds.</summary>
public class FieldRuleTests
{
    /// <summary>
    /// Web defaults write the price DTOs with camelCase names, matching how the variant objects
    /// below are spelled.
    /// </summary>
    static readonly JsonSerializerOptions Camel = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Selling price 100 and MRP 120 are the fallbacks. A null list leaves its JSON null.
    /// </summary>
    static CachedProduct Product(IEnumerable<SyncProductPriceDto>? prices = null, object? variants = null) => new()
    {
        Id = 5, Name = "Tea 250 g", Sku = "TEA250", Unit = "pkt", Mrp = 120m, SellingPrice = 100m,
        PricesJson = prices is null ? null : JsonSerializer.Serialize(prices, Camel),
        VariantsJson = variants is null ? null : JsonSerializer.Serialize(variants, Camel),
    };

    [Fact]
    public void The_price_is_the_highest_priority_line_the_shops_category_may_use()
    {
        var product = Product([
            new(PriceScope.Region, "North", 96m, 1),
            new(PriceScope.ShopCategory, "Wholesale", 90m, 5),
            new(PriceScope.ShopCategory, "Pharmacy", 80m, 9)]);

        // "wholesale" matches Wholesale regardless of case, and its priority 5 beats the region
        // line's 1. Pharmacy does not apply. Grocery matches no category line, so it falls to the
        // region's 96.
        Assert.Equal(90m, ProductPackOptions.ResolvePrice(product, "wholesale"));
        Assert.Equal(96m, ProductPackOptions.ResolvePrice(product, "Grocery"));
        // Without price lines, or when the JSON cannot be parsed, the product's own 100 selling
        // price is used.
        Assert.Equal(100m, ProductPackOptions.ResolvePrice(Product(), "Grocery"));
        Assert.Equal(100m, ProductPackOptions.ResolvePrice(new CachedProduct { SellingPrice = 100m, PricesJson = "{broken" }, null));
    }

    [Fact]
    public void Packs_are_the_variants_in_order_or_one_standard_line_at_the_scoped_price()
    {
        var prices = new SyncProductPriceDto[] { new(PriceScope.ShopCategory, "Wholesale", 90m, 5) };
        // The variants are given out of order and come back sorted by sortOrder. Single keeps its
        // own 99 and falls back to the product's unit and SKU. The case has no selling price, so
        // it takes the scoped 90.
        var packs = ProductPackOptions.Build(Product(prices, new object[]
        {
            new { id = 2, variantLabel = "Case of 12", sku = "TEA250-12", mrp = 1400m, sortOrder = 2, unit = "case" },
            new { id = 1, variantLabel = "Single", mrp = 120m, sellingPrice = 99m, sortOrder = 1 },
        }), "Wholesale");
        // With no variants there is one standard pack. It has a null variant id, is labelled with
        // the unit, and carries the scoped 90 and the product's 120 MRP.
        var single = Assert.Single(ProductPackOptions.Build(Product(prices), "Wholesale"));

        Assert.Equal([(1, "Single", "pkt", "TEA250", 99m), (2, "Case of 12", "case", "TEA250-12", 90m)],
            packs.Select(p => (p.VariantId!.Value, p.Label, p.Unit!, p.Sku!, p.SellingPrice)));
        Assert.Equal((null, "pkt", 90m, 120m), (single.VariantId, single.Label, single.SellingPrice, single.Mrp));
        Assert.Empty(ProductPackOptions.Build(null, null));
    }

    [Fact]
    public async Task A_mandatory_sku_is_asked_for_where_its_rule_applies_and_it_is_not_on_the_order()
    {
        var reference = new HeldReference();
        reference.MandatorySkus.AddRange([
            new CachedMandatorySku { ProductId = 1, AppliesTo = (int)RuleAppliesTo.AllShops },
            new CachedMandatorySku { ProductId = 2, AppliesTo = (int)RuleAppliesTo.ShopCategory, AppliesToValue = "Grocery" },
            new CachedMandatorySku { ProductId = 3, AppliesTo = (int)RuleAppliesTo.Route, AppliesToValue = "7" },
            new CachedMandatorySku { ProductId = 4, AppliesTo = (int)RuleAppliesTo.Route, AppliesToValue = "8" }]);
        var capture = new OrderCaptureService(reference, new CaptureSender(new PushApi(_ => null)));

        // "grocery" meets the Grocery rule regardless of case, and route 7 meets product 3's rule.
        // Product 1 is already on the order, and product 4's route 8 does not apply, leaving 2 and
        // 3 unmet.
        var unmet = await capture.GetUnmetMandatorySkusAsync("grocery", 7, [1]);

        Assert.Equal([2, 3], unmet.Select(m => m.ProductId));
    }

    [Fact]
    public void A_no_sale_reason_is_picked_by_its_label_and_travels_as_the_servers_value()
    {
        Assert.Equal(VisitNoSaleReason.OwnerUnavailable, NoSaleReasons.FromLabel("Owner not available"));
        Assert.Equal(VisitNoSaleReason.StockSufficient, NoSaleReasons.FromLabel("Still has enough stock"));
        Assert.Null(NoSaleReasons.FromLabel("Cancel"));
        // Each label maps to a reason and back to the same label. A label outside the list, such
        // as "Cancel", maps to null.
        Assert.All(NoSaleReasons.Labels, label => Assert.Equal(label, NoSaleReasons.LabelFor(NoSaleReasons.FromLabel(label)!.Value)));
        Assert.Equal("Something else", NoSaleReasons.Labels[^1]);
    }

    [Fact]
    public async Task The_upi_qr_asks_for_the_amount_to_the_companys_vpa()
    {
        // The VPA carries spaces and the payee name an ampersand, to check trimming and escaping.
        var upi = new UpiQrService(new HeldReference(new CachedSettings { IsUpiEnabled = true, UpiVpa = " shop@okbank ", PayeeName = "Sai & Sons" }));

        var qr = await upi.CreateAsync(1234.5m, "Bill 42 for the whole of last week's order and more");

        Assert.NotNull(qr);
        // The VPA is trimmed and @ becomes %40, the amount is written with two decimals, and the
        // currency is INR. The note is cut to its first 50 characters before it is escaped.
        Assert.Equal("upi://pay?pa=shop%40okbank&pn=Sai%20%26%20Sons&am=1234.50&cu=INR&tn=Bill%2042%20for%20the%20whole%20of%20last%20week%27s%20order%20and%20mor",
            qr.IntentUri);
        // The image bytes begin with the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, qr.PngBytes[..4]);
        Assert.True(await upi.IsAvailableAsync());
    }

    [Fact]
    public async Task No_upi_qr_without_a_vpa_or_an_amount()
    {
        var off = new UpiQrService(new HeldReference(new CachedSettings { IsUpiEnabled = true }));
        var on = new UpiQrService(new HeldReference(new CachedSettings { IsUpiEnabled = true, UpiVpa = "shop@okbank" }));

        Assert.False(await off.IsAvailableAsync());
        // Without a VPA the service is unavailable and no QR is made. An amount of 0 also gives no
        // QR, and a missing payee name becomes "Merchant".
        Assert.Null(await off.CreateAsync(10m, null));
        Assert.Null(await on.CreateAsync(0m, null));
        Assert.Equal("Merchant", (await on.CreateAsync(10m, null))!.PayeeName);
    }
}
