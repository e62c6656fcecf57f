namespace SalesPortal.Core.Interfaces;

public record ShopOrderDetailDto(
    ShopOrderListItemDto Order,
    IReadOnlyList<ShopOrderLineDto> Items,
    OrderDeliveryDto? Delivery = null,
    int? ShopId = null,
    string? ShopName = null,
    string? ShopPhone = null,
    string? ShopAddress = null,
    string? ShopGstNumber = null)
{
    // The order editor reads these off the detail itself; they are the order's own.
    public string Reference => Order.OrderNumber;
    public string? Notes => Order.Notes;
    public DateTime? DeliveryDate => Order.DeliveryDate;
}
