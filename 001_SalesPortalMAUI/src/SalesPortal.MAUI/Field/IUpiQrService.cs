namespace SalesPortal.MAUI.Field;

/// <summary>
/// Generates a UPI payment-request QR for receiving payment from a shop in the field.
/// </summary>
public interface IUpiQrService
{
    /// <summary>True if QR generation is available on this device.</summary>
    Task<bool> IsAvailableAsync();

    /// <summary>
    /// Build the QR for the given amount, with an optional note shown to the payer.
    /// </summary>
    Task<UpiQr> CreateAsync(decimal amount, string? note);
}
