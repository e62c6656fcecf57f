using QRCoder;

namespace SalesPortal.MAUI.Field;

/// <summary>
/// Builds the UPI QR for a single payment; see <see cref="IUpiQrService"/>.
/// </summary>
public class UpiQrService : IUpiQrService
{
    private readonly IReferenceData _reference;

    public UpiQrService(IReferenceData reference) => _reference = reference;

    public async Task<bool> IsAvailableAsync()
    {
        var c = (await _reference.GetAsync(IReferenceData.Settled)).Settings;
        return c.IsUpiEnabled && !string.IsNullOrWhiteSpace(c.UpiVpa);
    }

    public async Task<UpiQr?> CreateAsync(decimal amount, string? note)
    {
        var c = (await _reference.GetAsync(IReferenceData.Settled)).Settings;
        if (!c.IsUpiEnabled || string.IsNullOrWhiteSpace(c.UpiVpa)) return null;
        // A zero or negative amount gives no QR, e.g. 0.00 returns null.
        if (amount <= 0) return null;

        var payee = string.IsNullOrWhiteSpace(c.PayeeName) ? "Merchant" : c.PayeeName;
        var uri = BuildIntentUri(c.UpiVpa, payee, amount, note);

        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.Q);
        var png = new PngByteQRCode(data);
        // 20 is the pixel size of each QR module in the PNG.
        return new UpiQr(uri, png.GetGraphic(20), amount, payee);
    }

    private static string BuildIntentUri(string vpa, string payeeName, decimal amount, string? note)
    {
        var sb = new System.Text.StringBuilder("upi://pay");
        // 1) payee address, payee name
        sb.Append("?pa=").Append(Uri.EscapeDataString(vpa.Trim()));
        sb.Append("&pn=").Append(Uri.EscapeDataString(payeeName.Trim()));

        // 2) amount and currency
        sb.Append("&am=").Append(Uri.EscapeDataString(amount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
        sb.Append("&cu=INR");

        // 3) transaction note (optional)
        if (!string.IsNullOrWhiteSpace(note))
            sb.Append("&tn=").Append(Uri.EscapeDataString(Trunc50(note)));
        return sb.ToString();
    }

    /// <summary>
    /// Cuts before escaping, so the escaped note can run past 50 characters.
    /// </summary>
    private static string Trunc50(string s) => s.Length > 50 ? s[..50] : s;
}
