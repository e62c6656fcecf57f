namespace SalesPortal.Core.Enums;

/// <summary>
/// Aliases share their target's number, so stored values stay the same.
/// </summary>
public enum PaymentMode
{
    Cash = 1,
    Credit = 2,
    Online = 3,
    Upi = 4,
    Cheque = 5,

    // The app's names for the same modes.
    BankTransfer = Online,
    BankOnline = Online,
    UpiIndia = Upi,
    UpiGateway = Upi
}
