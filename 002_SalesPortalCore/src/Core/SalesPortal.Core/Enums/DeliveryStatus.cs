namespace SalesPortal.Core.Enums;

public enum DeliveryStatus
{
    Pending = 1,
    OutForDelivery = 2,
    Delivered = 3,
    Failed = 4,
    PartiallyDelivered = 5
}
