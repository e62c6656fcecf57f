/*
 * Holds one shop's fixed id, name and optional address, with HasAddress true only for a non-blank
 * address; Position is the only changeable value, and it raises change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SalesPortal.MAUI.ViewModels;

/// <summary>
/// One shop on a beat's itinerary.
/// </summary>
public partial class BeatShop : ObservableObject
{
    public BeatShop(int shopId, string shopName, string? address)
    {
        ShopId = shopId;
        ShopName = shopName;
        Address = address;
    }

    public int ShopId { get; }
    public string ShopName { get; }
    public string? Address { get; }
    public bool HasAddress => !string.IsNullOrWhiteSpace(Address);

    [ObservableProperty] private int _position;
}
