// Stand-in for the SalesPortal REST API: the catalogue and field settings (contract E54-E55, E88-E103, E108-E109).
using SalesPortal.Core.Entities;
using SalesPortal.Core.Enums;
using SalesPortal.Core.Interfaces;
using SalesPortal.Core.Time;
using static SalesPortal.Server.Input;

namespace SalesPortal.Server;

/// <summary>
/// A product of a tenant's catalogue. Core's <see cref="Product"/> has no members yet, so they sit here; its packs
/// are Core's <see cref="ProductVariant"/> rows in <see cref="Store.ProductVariants"/>.
/// </summary>
public sealed class CatalogueProduct : Product
{
    public int TenantId { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public string? ImageUrl { get; set; }
    public string? Unit { get; set; }
    public string? Sku { get; set; }
    public decimal Mrp { get; set; }
    public decimal? SellingPrice { get; set; }
    public decimal DefaultDiscountPercent { get; set; }
    public string? HsnCode { get; set; }
    public decimal GstRatePercent { get; set; }
    public bool IsGstApplicable { get; set; }
    public int? CasePackSize { get; set; }
    public bool IsActive { get; set; } = true;
}

/// <summary>An offer salesmen are shown when a shop asks; Core holds only its DTOs.</summary>
public sealed class FieldOffer : BaseEntity
{
    public int TenantId { get; set; }
    public string Title { get; set; } = "";
    public string? Description { get; set; }
    public decimal? Price { get; set; }
    public string Currency { get; set; } = "INR";
    public string? ImageUrl { get; set; }
    public DateTime? ValidUntil { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
}

/// <summary>An uploaded picture, served to anyone at its relative URL.</summary>
public sealed record MediaFile(byte[] Bytes, string ContentType);

public sealed partial class Store
{
    /// <summary>Deleted products stay, marked <c>IsDeleted</c>: past orders keep them.</summary>
    public List<CatalogueProduct> Products { get; } = [];
    /// <summary>The products' packs; a pack taken off its product is marked <c>IsDeleted</c>.</summary>
    public List<ProductVariant> ProductVariants { get; } = [];
    public List<ProductPrice> ProductPrices { get; } = [];
    public List<MandatorySku> MandatorySkus { get; } = [];
    public List<FieldOffer> Offers { get; } = [];
    /// <summary>Read a tenant's through <see cref="ReturnReasonsOf"/>, which gives a new tenant Core's defaults.</summary>
    public List<TenantReturnReason> ReturnReasons { get; } = [];
    /// <summary>Read a tenant's through <see cref="FieldSettingsOf"/>, which gives a new tenant the defaults.</summary>
    public List<FieldSalesSettings> FieldSettings { get; } = [];
    /// <summary>Uploaded pictures by the relative URL the upload answered (<c>SP_Img/….jpg</c>).</summary>
    public Dictionary<string, MediaFile> Media { get; } = [];

    /// <summary>
    /// A tenant's return reasons in their order, active or not. Reasons are never deleted, so a tenant with none
    /// has never had any: it starts with <see cref="ReturnReasonLabels.Defaults"/>. Call it holding <see cref="Gate"/>.
    /// </summary>
    public List<TenantReturnReason> ReturnReasonsOf(int tenantId)
    {
        if (!ReturnReasons.Any(r => r.TenantId == tenantId))
            ReturnReasons.AddRange(ReturnReasonLabels.Defaults.Select((d, i) => new TenantReturnReason
            {
                Id = NextId<TenantReturnReason>(), TenantId = tenantId, Name = d.Name,
                IsResaleableByDefault = d.Resaleable, LegacyReason = d.Reason, SortOrder = i + 1,
            }));
        return [.. ReturnReasons.Where(r => r.TenantId == tenantId).OrderBy(r => r.SortOrder)];
    }

    /// <summary>A tenant's field settings, the entity's defaults until an admin saves them. Hold <see cref="Gate"/>.</summary>
    public FieldSalesSettings FieldSettingsOf(int tenantId)
    {
        if (FieldSettings.FirstOrDefault(s => s.TenantId == tenantId) is { } settings)
            return settings;
        settings = new FieldSalesSettings { Id = NextId<FieldSalesSettings>(), TenantId = tenantId };
        FieldSettings.Add(settings);
        return settings;
    }
}

public record ProductListItem(int Id, string Name, string? Sku, string? Unit, decimal Mrp, decimal? SellingPrice,
    decimal DefaultDiscountPercent, decimal GstRatePercent, bool IsGstApplicable, int? CasePackSize, bool IsActive, string? ImageUrl);
public record ProductDetail(int Id, string Name, string? Description, string? ImageUrl, string? Unit, string? Sku,
    decimal Mrp, decimal DefaultDiscountPercent, bool IsActive, decimal? SellingPrice, string? HsnCode,
    decimal GstRatePercent, bool IsGstApplicable, int? CasePackSize, List<ProductVariantDto> Variants);
public record SaveProductRequest(string? Name, string? ImageUrl, string? Description, string? Unit, string? Sku,
    decimal Mrp, decimal DefaultDiscountPercent, bool IsActive, decimal? SellingPrice, string? HsnCode,
    decimal GstRatePercent, bool IsGstApplicable, int? CasePackSize, List<SavePackRequest>? Variants);
/// <summary>A pack as the product screen sends it (<c>label</c>); Core's request says <c>variantLabel</c>, so both count.</summary>
public record SavePackRequest(int Id, string? Label, string? VariantLabel, string? Unit, string? Sku, decimal Mrp,
    decimal? SellingPrice, int? CasePackSize, int SortOrder, bool IsActive);
public record UploadResult(string Url);
/// <summary>Core's <see cref="MandatorySkuDto"/> plus what the edit screen reads: the SKU and <c>appliesValue</c>.</summary>
public record MandatorySkuItem(int Id, int ProductId, string ProductName, string? ProductSku, decimal MinQuantity,
    string? Message, RuleAppliesTo AppliesTo, string? AppliesToValue, string? AppliesValue, MandatorySkuMode Mode,
    DateTime? ValidFrom, DateTime? ValidTo, bool IsActive);
/// <summary>The rule screen sends <c>appliesValue</c>; Core's request says <c>appliesToValue</c>, so both count.</summary>
public record SaveMandatorySkuBody(int? Id, int ProductId, decimal MinQuantity, string? Message, RuleAppliesTo AppliesTo,
    string? AppliesValue, string? AppliesToValue, MandatorySkuMode Mode, DateTime? ValidFrom, DateTime? ValidTo, bool IsActive);
/// <summary>The field-settings screen leaves out the retention; Core's request would default it to 30.</summary>
public record SaveFieldSettingsBody(int OrderGeofenceRadiusMetres, int ShopMatchRadiusMetres, int PingIntervalSeconds,
    bool TrackingEnabled, int? LocationPingRetentionDays);

public static class CatalogueApi
{
    private const StringComparison AnyCase = StringComparison.OrdinalIgnoreCase;

    public static void MapCatalogue(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("products", Products);
        signedIn.MapGet("products/{id:int}", ProductById);
        signedIn.MapPost("products", (SaveProductRequest req, HttpContext http, Store store) => SaveProduct(null, req, http, store));
        signedIn.MapPut("products/{id:int}", (int id, SaveProductRequest req, HttpContext http, Store store) => SaveProduct(id, req, http, store));
        signedIn.MapDelete("products/{id:int}", DeleteProduct);
        signedIn.MapPost("products/image", Upload);
        signedIn.MapGet("field/admin/product-prices", Prices);
        signedIn.MapPost("field/admin/product-prices", SavePrice);
        signedIn.MapDelete("field/admin/product-prices/{id:int}", (int id, HttpContext http, Store store) =>
            Remove(id, http, store, s => s.ProductPrices, p => p.TenantId, "That price was not found."));
        signedIn.MapGet("field/admin/mandatory-skus", MandatorySkus);
        signedIn.MapPost("field/admin/mandatory-skus", SaveMandatorySku);
        signedIn.MapDelete("field/admin/mandatory-skus/{id:int}", (int id, HttpContext http, Store store) =>
            Remove(id, http, store, s => s.MandatorySkus, m => m.TenantId, "That rule was not found."));
        signedIn.MapGet("fieldsales/offers", Offers);
        signedIn.MapPost("fieldsales/offers", SaveOffer);
        signedIn.MapDelete("fieldsales/offers/{id:int}", DeleteOffer);
        signedIn.MapPost("fieldsales/offers/image", Upload);
        signedIn.MapGet("field/return-reasons", ReturnReasons);
        signedIn.MapPost("field/return-reasons", SaveReturnReason);
        signedIn.MapGet("field/admin/settings", (HttpContext http, Store store) => Settings(http, store));
        signedIn.MapPost("field/admin/settings", SaveSettings);
    }

    /// <summary>Uploaded pictures at the server root, with no token: the app's images fetch them as they are.</summary>
    public static void MapMedia(this IEndpointRouteBuilder app) =>
        app.MapGet("SP_Img/{name}", (string name, Store store) =>
        {
            lock (store.Gate)
                return store.Media.TryGetValue("SP_Img/" + name, out var file)
                    ? Results.File(file.Bytes, file.ContentType) : ApiError.Result(404, "No such picture.");
        });

    /// <summary>Everyone signed in reads the catalogue; only administrators and managers change it.</summary>
    private static IResult? Refused(HttpContext http) =>
        http.Me().IsOffice
            ? null : ApiError.Result(403, "Only a manager or an administrator can change the catalogue and field settings.");


    /// <summary>Two date windows share a day; an open end reaches forever.</summary>
    private static bool Overlap(DateTime? fromA, DateTime? toA, DateTime? fromB, DateTime? toB) =>
        (fromA ?? DateTime.MinValue) <= (toB ?? DateTime.MaxValue) && (fromB ?? DateTime.MinValue) <= (toA ?? DateTime.MaxValue);

    // ---- Products (E88-E93)

    private static IEnumerable<CatalogueProduct> Catalogue(Store store, int tenantId) =>
        store.Products.Where(p => p.TenantId == tenantId && !p.IsDeleted);

    private static IEnumerable<ProductVariant> PacksOf(Store store, int productId) =>
        store.ProductVariants.Where(v => v.ProductId == productId && !v.IsDeleted).OrderBy(v => v.SortOrder);

    /// <summary>E88. The whole catalogue, products not on sale included.</summary>
    private static List<ProductListItem> Products(HttpContext http, Store store)
    {
        lock (store.Gate)
            return [.. Catalogue(store, http.TenantOf()).OrderBy(p => p.Name).Select(p => new ProductListItem(p.Id, p.Name,
                p.Sku, p.Unit, p.Mrp, p.SellingPrice, p.DefaultDiscountPercent, p.GstRatePercent, p.IsGstApplicable,
                p.CasePackSize, p.IsActive, p.ImageUrl))];
    }

    /// <summary>E89. One product with its packs.</summary>
    private static IResult ProductById(int id, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Catalogue(store, http.TenantOf()).FirstOrDefault(p => p.Id == id) is not { } p)
                return ApiError.Result(404, "That product was not found.");
            return Results.Ok(new ProductDetail(p.Id, p.Name, p.Description, p.ImageUrl, p.Unit, p.Sku, p.Mrp,
                p.DefaultDiscountPercent, p.IsActive, p.SellingPrice, p.HsnCode, p.GstRatePercent, p.IsGstApplicable,
                p.CasePackSize, [.. PacksOf(store, p.Id).Select(v => new ProductVariantDto(v.Id, v.VariantLabel, v.Sku!,
                    v.Mrp, v.SellingPrice, v.CasePackSize, v.SortOrder, v.IsActive, v.Unit))]));
        }
    }

    /// <summary>
    /// E90, E91. Names are unique in the catalogue, and a SKU names one product or pack. On an update, packs left
    /// out of the list were removed on the phone.
    /// </summary>
    private static IResult SaveProduct(int? id, SaveProductRequest req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var tenantId = http.TenantOf();
        var packs = (req.Variants ?? []).Select(v => v with { Label = Clean(v.Label ?? v.VariantLabel), Sku = Clean(v.Sku) }).ToList();
        lock (store.Gate)
        {
            var product = id is null ? new CatalogueProduct { TenantId = tenantId }
                : Catalogue(store, tenantId).FirstOrDefault(p => p.Id == id);
            if (product is null)
                return ApiError.Result(404, "That product was not found.");
            var kept = PacksOf(store, product.Id).ToList();
            if (ProductProblem(req, packs, product, kept, store) is { } problem)
                return ApiError.Result(400, problem);

            product.Name = req.Name!.Trim();
            product.ImageUrl = Clean(req.ImageUrl);
            product.Description = Clean(req.Description);
            product.Unit = Clean(req.Unit);
            product.Sku = Clean(req.Sku);
            product.Mrp = req.Mrp;
            product.SellingPrice = req.SellingPrice;
            product.DefaultDiscountPercent = req.DefaultDiscountPercent;
            product.HsnCode = Clean(req.HsnCode);
            product.GstRatePercent = req.GstRatePercent;
            product.IsGstApplicable = req.IsGstApplicable;
            product.CasePackSize = req.CasePackSize;
            product.IsActive = req.IsActive;
            if (id is null)
            {
                product.Id = store.NextId<CatalogueProduct>();
                store.Products.Add(product);
            }
            else
                product.UpdatedAt = DateTime.UtcNow;

            foreach (var gone in kept.Where(v => !packs.Any(p => p.Id == v.Id)))
                gone.IsDeleted = true;
            foreach (var pack in packs)
            {
                var variant = kept.FirstOrDefault(v => v.Id == pack.Id);
                if (variant is null)
                {
                    variant = new ProductVariant { Id = store.NextId<ProductVariant>(), TenantId = tenantId, ProductId = product.Id };
                    store.ProductVariants.Add(variant);
                }
                variant.VariantLabel = pack.Label!;
                variant.Unit = Clean(pack.Unit);
                variant.Sku = pack.Sku;
                variant.Mrp = pack.Mrp;
                variant.SellingPrice = pack.SellingPrice;
                variant.CasePackSize = pack.CasePackSize;
                variant.SortOrder = pack.SortOrder;
                variant.IsActive = pack.IsActive;
            }
            return Results.Ok(new { product.Id });
        }
    }

    private static string? ProductProblem(SaveProductRequest req, List<SavePackRequest> packs, CatalogueProduct product,
        List<ProductVariant> kept, Store store)
    {
        var name = Clean(req.Name);
        if (name is null)
            return "A name is required.";
        var others = Catalogue(store, product.TenantId).Where(p => p.Id != product.Id).ToList();
        if (others.FirstOrDefault(p => p.Name.Equals(name, AnyCase)) is { } same)
            return $"There is already a product called {same.Name}.";
        if (PriceProblem(req.Mrp, req.SellingPrice, req.CasePackSize, "") is { } price)
            return price;
        if (req.GstRatePercent is < 0 or > 100)
            return "GST rate must be between 0 and 100.";
        if (req.DefaultDiscountPercent is < 0 or > 100)
            return "Default discount must be between 0 and 100.";
        foreach (var pack in packs)
        {
            if (pack.Label is null)
                return "Every pack needs a name.";
            if (pack.Id != 0 && !kept.Any(v => v.Id == pack.Id))
                return $"The pack {pack.Label} is not one of this product's.";
            if (packs.Count(p => p.Label!.Equals(pack.Label, AnyCase)) > 1)
                return $"Two packs are called {pack.Label}.";
            if (PriceProblem(pack.Mrp, pack.SellingPrice, pack.CasePackSize, $" of {pack.Label}") is { } packPrice)
                return packPrice;
        }
        var skus = packs.Select(p => p.Sku).Prepend(Clean(req.Sku)).OfType<string>().ToList();
        if (skus.FirstOrDefault(s => skus.Count(o => o.Equals(s, AnyCase)) > 1) is { } twice)
            return $"SKU {twice} is given twice.";
        var taken = others.Select(p => (p.Sku, p.Name)).Concat(others.SelectMany(p =>
            PacksOf(store, p.Id).Select(v => (v.Sku, Name: $"{p.Name} ({v.VariantLabel})"))));
        return taken.FirstOrDefault(t => t.Sku is not null && skus.Contains(t.Sku, StringComparer.OrdinalIgnoreCase)) is { Sku: { } sku } owner
            ? $"SKU {sku} already belongs to {owner.Name}." : null;
    }

    /// <summary>MRP is the most a shop may be charged, so a selling price above a given MRP makes no sense.</summary>
    private static string? PriceProblem(decimal mrp, decimal? selling, int? casePackSize, string of) =>
        mrp < 0 || selling < 0 ? $"The prices{of} cannot be negative."
        : mrp > 0 && selling > mrp ? $"The selling price{of} cannot be above the MRP."
        : casePackSize < 1 ? $"Units per case{of} must be at least 1."
        : null;

    /// <summary>E92. The product leaves the catalogue and phone sync; past orders keep it.</summary>
    private static IResult DeleteProduct(int id, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        lock (store.Gate)
        {
            if (Catalogue(store, http.TenantOf()).FirstOrDefault(p => p.Id == id) is not { } product)
                return ApiError.Result(404, "That product was not found.");
            product.IsDeleted = true;
            product.UpdatedAt = DateTime.UtcNow;
        }
        return Results.NoContent();
    }

    /// <summary>E93, E103. Keeps a picture (multipart part <c>file</c>) and answers its relative URL.</summary>
    private static async Task<IResult> Upload(HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var file = http.Request.HasFormContentType ? (await http.Request.ReadFormAsync()).Files["file"] : null;
        if (file is null || file.Length == 0)
            return ApiError.Result(400, "Send the picture as the file part of a form.");
        if (!file.ContentType.StartsWith("image/", AnyCase))
            return ApiError.Result(400, "Only a picture can be uploaded here.");
        using var bytes = new MemoryStream();
        await file.CopyToAsync(bytes);
        var extension = new string(Path.GetExtension(file.FileName).Where(char.IsAsciiLetterOrDigit).ToArray()).ToLowerInvariant();
        var url = $"SP_Img/{Guid.NewGuid():N}.{(extension.Length > 0 ? extension : "jpg")}";
        lock (store.Gate)
            store.Media[url] = new MediaFile(bytes.ToArray(), file.ContentType);
        return Results.Ok(new UploadResult(url));
    }

    // ---- Scoped prices (E94-E96)

    /// <summary>E94. One product's scoped prices.</summary>
    private static IResult Prices(int productId, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Catalogue(store, http.TenantOf()).FirstOrDefault(p => p.Id == productId) is not { } product)
                return ApiError.Result(404, "That product was not found.");
            return Results.Ok(store.ProductPrices.Where(p => p.ProductId == productId)
                .OrderBy(p => p.Scope).ThenBy(p => p.ScopeValue).ThenByDescending(p => p.Priority)
                .Select(p => new ProductPriceDto(p.Id, p.ProductId, product.Name, p.Scope, p.ScopeValue, p.SellingPrice,
                    p.ValidFrom, p.ValidTo, p.Priority, p.IsActive))
                .ToList());
        }
    }

    /// <summary>
    /// E95. Creates (no id) or updates a price. One scope value has one price on any day, or the phone could not
    /// tell which applies; and the shop is never charged above the product's MRP.
    /// </summary>
    private static IResult SavePrice(SaveProductPriceRequest req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var value = Clean(req.ScopeValue);
        if (!Enum.IsDefined(req.Scope))
            return ApiError.Result(400, "Choose whether the price is for a region, a shop category or a rating band.");
        if (value is null)
            return ApiError.Result(400, "Name what this price applies to.");
        if (req.SellingPrice <= 0)
            return ApiError.Result(400, "The selling price must be more than zero.");
        if (req.ValidFrom > req.ValidTo)
            return ApiError.Result(400, "The end date is before the start date.");
        lock (store.Gate)
        {
            var tenantId = http.TenantOf();
            if (Catalogue(store, tenantId).FirstOrDefault(p => p.Id == req.ProductId) is not { } product)
                return ApiError.Result(404, "That product was not found.");
            var price = req.Id is { } id ? store.ProductPrices.FirstOrDefault(p => p.Id == id && p.ProductId == product.Id)
                : new ProductPrice { Id = store.NextId<ProductPrice>(), TenantId = tenantId, ProductId = product.Id };
            if (price is null)
                return ApiError.Result(404, "That price was not found.");
            if (product.Mrp > 0 && req.SellingPrice > product.Mrp)
                return ApiError.Result(400, $"The price cannot be above {product.Name}'s MRP of {product.Mrp:0.##}.");
            if (store.ProductPrices.Any(p => p.ProductId == product.Id && p.Id != price.Id && p.Scope == req.Scope
                    && p.ScopeValue.Equals(value, AnyCase) && Overlap(p.ValidFrom, p.ValidTo, req.ValidFrom, req.ValidTo)))
                return ApiError.Result(400, $"{product.Name} already has a price for {value} on those dates. Edit that one instead.");

            price.Scope = req.Scope;
            price.ScopeValue = value;
            price.SellingPrice = req.SellingPrice;
            price.ValidFrom = req.ValidFrom;
            price.ValidTo = req.ValidTo;
            price.Priority = req.Priority;
            price.IsActive = req.IsActive;
            if (req.Id is null)
                store.ProductPrices.Add(price);
            return Results.Ok(new { price.Id });
        }
    }

    /// <summary>E96, E99. A scoped price (its scope goes back to the product's own price) or a push rule goes outright.</summary>
    private static IResult Remove<T>(int id, HttpContext http, Store store, Func<Store, List<T>> rows, Func<T, int> tenantOf, string missing)
        where T : BaseEntity
    {
        if (Refused(http) is { } refused)
            return refused;
        lock (store.Gate)
            return rows(store).RemoveAll(r => r.Id == id && tenantOf(r) == http.TenantOf()) > 0
                ? Results.NoContent() : ApiError.Result(404, missing);
    }

    // ---- Mandatory SKUs (E97-E99)

    /// <summary>E97. The push list, for products still in the catalogue.</summary>
    private static List<MandatorySkuItem> MandatorySkus(HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            var products = Catalogue(store, http.TenantOf()).ToDictionary(p => p.Id);
            return [.. store.MandatorySkus.Where(m => products.ContainsKey(m.ProductId)).Select(m => new MandatorySkuItem(
                m.Id, m.ProductId, products[m.ProductId].Name, products[m.ProductId].Sku, m.MinQuantity, m.Message,
                m.AppliesTo, m.AppliesToValue, m.AppliesToValue, m.Mode, m.ValidFrom, m.ValidTo, m.IsActive))];
        }
    }

    /// <summary>
    /// E98. A category rule names the category; a beat rule the route's id. One product has one rule per scope.
    /// </summary>
    private static IResult SaveMandatorySku(SaveMandatorySkuBody req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var value = req.AppliesTo == RuleAppliesTo.AllShops ? null : Clean(req.AppliesValue ?? req.AppliesToValue);
        if (!Enum.IsDefined(req.AppliesTo) || !Enum.IsDefined(req.Mode))
            return ApiError.Result(400, "Choose where the rule applies and how strongly it asks.");
        if (req.MinQuantity <= 0)
            return ApiError.Result(400, "The minimum quantity must be more than zero.");
        if (req.AppliesTo == RuleAppliesTo.ShopCategory && value is null)
            return ApiError.Result(400, "Name the shop category this applies to.");
        if (req.AppliesTo == RuleAppliesTo.Route && !int.TryParse(value, out _))
            return ApiError.Result(400, "Give the beat number this applies to.");
        if (req.ValidFrom > req.ValidTo)
            return ApiError.Result(400, "The end date is before the start date.");
        lock (store.Gate)
        {
            var tenantId = http.TenantOf();
            if (Catalogue(store, tenantId).FirstOrDefault(p => p.Id == req.ProductId) is not { } product)
                return ApiError.Result(404, "That product was not found.");
            var rule = req.Id is { } id ? store.MandatorySkus.FirstOrDefault(m => m.Id == id && m.TenantId == tenantId)
                : new MandatorySku { Id = store.NextId<MandatorySku>(), TenantId = tenantId };
            if (rule is null)
                return ApiError.Result(404, "That rule was not found.");
            if (store.MandatorySkus.Any(m => m.TenantId == tenantId && m.Id != rule.Id && m.ProductId == product.Id
                    && m.AppliesTo == req.AppliesTo && string.Equals(m.AppliesToValue, value, AnyCase)))
                return ApiError.Result(400, $"{product.Name} already has a rule for {value ?? "every shop"}. Edit that one instead.");

            rule.ProductId = product.Id;
            rule.MinQuantity = req.MinQuantity;
            rule.Message = Clean(req.Message);
            rule.AppliesTo = req.AppliesTo;
            rule.AppliesToValue = value;
            rule.Mode = req.Mode;
            rule.ValidFrom = req.ValidFrom;
            rule.ValidTo = req.ValidTo;
            rule.IsActive = req.IsActive;
            if (req.Id is null)
                store.MandatorySkus.Add(rule);
            return Results.Ok(new { rule.Id });
        }
    }

    // ---- Offers (E100-E103)

    /// <summary>E100. Every offer, switched off and expired ones included: the admin list shows their state.</summary>
    private static List<OfferDto> Offers(HttpContext http, Store store)
    {
        lock (store.Gate)
            return [.. store.Offers.Where(o => o.TenantId == http.TenantOf() && !o.IsDeleted)
                .OrderBy(o => o.SortOrder).ThenBy(o => o.Title)
                .Select(o => new OfferDto(o.Id, o.Title, o.Description, o.Price, o.Currency, o.ImageUrl, o.ValidUntil, o.IsActive, o.SortOrder))];
    }

    /// <summary>
    /// E101. Creates an offer, or updates <c>?id=</c>. Titles are unique, and an end date must not already have
    /// passed (in India) unless it is the one the offer already had.
    /// </summary>
    private static IResult SaveOffer(int? id, UpsertOfferRequest req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var title = Clean(req.Title);
        if (title is null)
            return ApiError.Result(400, "An offer needs a title.");
        if (req.Price < 0)
            return ApiError.Result(400, "The price cannot be negative.");
        lock (store.Gate)
        {
            var tenantId = http.TenantOf();
            var offers = store.Offers.Where(o => o.TenantId == tenantId && !o.IsDeleted).ToList();
            var offer = id is null ? new FieldOffer { TenantId = tenantId } : offers.FirstOrDefault(o => o.Id == id);
            if (offer is null)
                return ApiError.Result(404, "That offer was not found.");
            if (offers.Any(o => o.Id != offer.Id && o.Title.Equals(title, AnyCase)))
                return ApiError.Result(400, $"There is already an offer called {title}.");
            if (req.ValidUntil is { } until && until != offer.ValidUntil && until.ToIst().Date < Ist.Today)
                return ApiError.Result(400, "The end date has already passed.");

            offer.Title = title;
            offer.Description = Clean(req.Description);
            offer.Price = req.Price;
            offer.Currency = Clean(req.Currency)?.ToUpperInvariant() ?? "INR";
            offer.ImageUrl = Clean(req.ImageUrl);
            offer.ValidUntil = req.ValidUntil;
            offer.IsActive = req.IsActive;
            offer.SortOrder = req.SortOrder;
            if (id is null)
            {
                offer.Id = store.NextId<FieldOffer>();
                store.Offers.Add(offer);
            }
            return Results.Ok(new { offer.Id });
        }
    }

    /// <summary>E102.</summary>
    private static IResult DeleteOffer(int id, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        lock (store.Gate)
        {
            if (store.Offers.FirstOrDefault(o => o.Id == id && o.TenantId == http.TenantOf() && !o.IsDeleted) is not { } offer)
                return ApiError.Result(404, "That offer was not found.");
            offer.IsDeleted = true;
        }
        return Results.NoContent();
    }

    // ---- Return reasons (E54-E55)

    /// <summary>E54. In their order; the delivery screens get the active ones only.</summary>
    private static List<ReturnReasonDto> ReturnReasons(bool? includeInactive, HttpContext http, Store store)
    {
        lock (store.Gate)
            return [.. store.ReturnReasonsOf(http.TenantOf()).Where(r => r.IsActive || includeInactive == true)
                .Select(r => new ReturnReasonDto(r.Id, r.Name, r.IsResaleableByDefault, r.SortOrder, r.IsActive))];
    }

    /// <summary>
    /// E55. Names are unique. The sort order is a position from 1: a reason given one moves there and the others
    /// close up behind it; a new reason without one goes last.
    /// </summary>
    private static IResult SaveReturnReason(SaveReturnReasonRequest req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        var name = Clean(req.Name);
        if (name is null)
            return ApiError.Result(400, "A reason needs a name.");
        lock (store.Gate)
        {
            var tenantId = http.TenantOf();
            var reasons = store.ReturnReasonsOf(tenantId);
            var reason = req.Id is { } id ? reasons.FirstOrDefault(r => r.Id == id) : new TenantReturnReason { TenantId = tenantId };
            if (reason is null)
                return ApiError.Result(404, "That reason was not found.");
            if (reasons.Any(r => r.Id != reason.Id && r.Name.Equals(name, AnyCase)))
                return ApiError.Result(400, $"There is already a reason called {name}.");

            var at = reasons.IndexOf(reason);
            reasons.Remove(reason);
            at = req.SortOrder is { } position ? Math.Clamp(position, 1, reasons.Count + 1) - 1 : at < 0 ? reasons.Count : at;
            reasons.Insert(at, reason);
            for (var i = 0; i < reasons.Count; i++)
                reasons[i].SortOrder = i + 1;
            reason.Name = name;
            reason.IsResaleableByDefault = req.IsResaleableByDefault;
            reason.IsActive = req.IsActive;
            if (req.Id is null)
            {
                reason.Id = store.NextId<TenantReturnReason>();
                store.ReturnReasons.Add(reason);
            }
            return Results.Ok(new { reason.Id });
        }
    }

    // ---- Field settings (E108-E109)

    /// <summary>E108.</summary>
    private static FieldSettingsDto Settings(HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            var s = store.FieldSettingsOf(http.TenantOf());
            return new(s.OrderGeofenceRadiusMetres, s.ShopMatchRadiusMetres, s.PingIntervalSeconds, s.TrackingEnabled,
                s.LocationPingRetentionDays);
        }
    }

    /// <summary>
    /// E109. Phones report at most once a minute (a shorter interval is saved as a minute) and at least once an
    /// hour. A body without the retention keeps the stored one.
    /// </summary>
    private static IResult SaveSettings(SaveFieldSettingsBody req, HttpContext http, Store store)
    {
        if (Refused(http) is { } refused)
            return refused;
        if (req.OrderGeofenceRadiusMetres < 1 || req.ShopMatchRadiusMetres < 1)
            return ApiError.Result(400, "The radii must be at least one metre.");
        if (req.PingIntervalSeconds > 3600)
            return ApiError.Result(400, "Phones must report at least once an hour (3600 seconds).");
        if (req.LocationPingRetentionDays is < 1 or > 180)
            return ApiError.Result(400, "Locations can be kept for 1 to 180 days.");
        lock (store.Gate)
        {
            var s = store.FieldSettingsOf(http.TenantOf());
            s.OrderGeofenceRadiusMetres = req.OrderGeofenceRadiusMetres;
            s.ShopMatchRadiusMetres = req.ShopMatchRadiusMetres;
            s.PingIntervalSeconds = Math.Max(60, req.PingIntervalSeconds);
            s.TrackingEnabled = req.TrackingEnabled;
            s.LocationPingRetentionDays = req.LocationPingRetentionDays ?? s.LocationPingRetentionDays;
            s.UpdatedAt = DateTime.UtcNow;
        }
        return Results.Ok(Settings(http, store));
    }
}
