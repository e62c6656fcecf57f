namespace SalesPortal.MAUI.ViewModels;

/// <summary>What the deliveries map needs from a drop.</summary>
public static class DeliveryMapping
{
    /// <summary>Only a shop with a saved position can be put on the map.</summary>
    public static bool HasLocation(DeliveryListItem drop) =>
        drop.ShopLatitude.HasValue && drop.ShopLongitude.HasValue;
}
