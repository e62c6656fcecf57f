namespace SalesPortal.MAUI.Field;

/// <param name="IntentUri">UPI deep-link URI (QR payload)</param>
/// <param name="PngBytes">PNG graphic of the QR</param>
/// <param name="Amount">amount.</param>
/// <param name="PayeeName">payee name.</param>
public record UpiQr(string IntentUri, byte[] PngBytes, decimal Amount, string PayeeName);
