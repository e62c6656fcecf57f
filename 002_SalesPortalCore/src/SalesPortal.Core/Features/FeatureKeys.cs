/*
 * Lowercase string keys, one constant per feature, giving callers a single shared spelling of each
 * feature's name.
 */
namespace SalesPortal.Core.Features;

/// <summary>
/// Well-known feature keys.
/// </summary>
public static class FeatureKeys
{
    /// <summary>
    /// These are const, so their values are compiled into every calling assembly; changing one
    /// means rebuilding those callers too.
    /// </summary>
    public const string Quotations = "quotations";
    public const string Clients = "clients";
    /// <summary>
    /// Written without an underscore, whereas keys like field_sales and quote_columns separate
    /// their words with one.
    /// </summary>
    public const string FollowUps = "followups";
    public const string FieldSales = "field_sales";
    public const string Inbox = "inbox";
    public const string Products = "products";
    public const string QuoteColumns = "quote_columns";
    public const string Branding = "branding";
    public const string WhatsApp = "whatsapp";
    public const string Email = "email";
    public const string Accounting = "accounting";
    public const string FieldOrders = "field_orders";
    public const string Delivery = "delivery";
    public const string Routes = "routes";
    public const string ShopRegister = "shop_register";
    public const string OrderCapture = "order_capture";
    public const string PaymentCollect = "payment_collect";
    public const string ReturnsRaise = "returns_raise";
    public const string Reports = "reports";
    public const string LocationTracking = "location_tracking";
    public const string DeliveryFailureReason = "delivery_failure_reason";
    public const string Stock = "stock";
    public const string Attendance = "attendance";
}
