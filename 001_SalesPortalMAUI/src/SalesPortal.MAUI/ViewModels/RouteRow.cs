namespace SalesPortal.MAUI.ViewModels;

/// <summary>One beat in the admin list, carrying its shops so the beat can be mapped without another request.</summary>
public class RouteRow
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string? Code { get; init; }
    public string? AssignedUserName { get; init; }
    public bool IsActive { get; init; }
    public int ShopCount { get; init; }
    public IReadOnlyList<int> Days { get; init; } = [];
    public IReadOnlyList<AdminRoutesViewModel.RouteShopDto> Shops { get; init; } = [];

    /// <summary>The shops with a saved position: the only ones the map can draw.</summary>
    public int LocatedCount => Shops.Count(s => s.Latitude.HasValue && s.Longitude.HasValue);

    public bool HasNoShops => ShopCount == 0;

    public bool CanMap => LocatedCount > 0;
}
