/*
 * The part each quote column plays; values are explicit, so member order does not change them.
 */
namespace SalesPortal.Core.Enums;

public enum QuoteColumnRole
{
    Serial = 1,
    Area = 2,
    ProductName = 3,
    ProductImage = 4,
    Description = 5,
    Length = 6,
    Width = 7,
    Quantity = 8,
    Sqft = 9,
    UnitRate = 10,
    DiscountPercent = 11,
    NetRate = 12,
    LineTotal = 13,
    CustomText = 14,
    CustomNumber = 15,
    ProductCode = 16
}
