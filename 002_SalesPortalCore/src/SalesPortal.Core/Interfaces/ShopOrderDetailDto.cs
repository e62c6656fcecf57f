namespace SalesPortal.Core.Interfaces;

public record ShopOrderDetailDto(
    ShopOrderListItemDto Order,
    IReadOnlyList<ShopOrderLineDto> Items,
    OrderDeliveryDto? Delivery = null,
    int? ShopId = null,
    string? ShopName = null,
    string? ShopPhone = null,
    string? ShopAddress = null,
    string? ShopGstNumber = null);
