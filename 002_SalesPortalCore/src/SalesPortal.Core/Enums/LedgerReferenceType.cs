namespace SalesPortal.Core.Enums;

public enum LedgerReferenceType
{
    /// <summary>
    /// Manual is 0, so an unset reference type reads as Manual.
    /// </summary>
    Manual = 0,
    Delivery = 1,
    DeliveryPayment = 2,
    ReturnNote = 3,
    FieldOrder = 4,
    ShopPayment = 5,
    /// <summary>
    /// A void of a prior ShopPayment — posted as its own offsetting
    /// ledger entry rather than hard-deleting the original.
    /// </summary>
    ShopPaymentReversal = 6,
    /// <summary>
    /// An entry posted when a sale's amount is edited afterwards, so it
    /// can be told apart from the original sale entry.
    /// </summary>
    FieldOrderEdit = 7,
    /// <summary>
    /// Each reversal has its own value, so an offsetting entry can be told apart from the entry it
    /// undoes.
    /// </summary>
    ShopWriteOff = 8,
    ShopWriteOffReversal = 9,
    /// <summary>
    /// A void of a prior DeliveryPayment — offsetting entry, same
    /// rule as ShopPaymentReversal above.
    /// </summary>
    DeliveryPaymentReversal = 10
}
