/*
 * Holds the fixed list of features that a client can switch on or off, each with a stable key, a
 * display name, a group and two flags, and builds lookup sets from that list. All is the single
 * source, and AllKeys and UserAssignableKeys are computed from it once, when the class is first
 * used. Editing All therefore changes both sets. IsValid checks a key against AllKeys.
 * IsConfigurableRole checks a role against the three configurable roles.
 */
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Features;

/// <summary>
/// One feature a client can be switched on or off, shown as a plain sentence.
/// </summary>
public sealed record FeatureDef(
    string Key,
    string Name,
    string Group,
    bool UserAssignable,
    bool AdminOnly);

/// <summary>
/// The features the platform can do, written as the sentences a client sees.
/// The names are deliberately plain ("Take orders"), while the keys stay
/// stable and are what role permissions key off.
/// </summary>
public static class FeatureCatalog
{
    /// <summary>Display order and the only place a feature's words are written.</summary>
    public static readonly IReadOnlyList<FeatureDef> All =
    [
        new("quotations",    "Quotations",                 "Sales",   UserAssignable: true,  AdminOnly: false),
        new("clients",       "Clients",                    "Sales",   UserAssignable: true,  AdminOnly: false),
        new("followups",     "Follow-ups & Calendar",      "Sales",   UserAssignable: true,  AdminOnly: false),
        new("field_sales",   "Field Sales",                "Sales",   UserAssignable: true,  AdminOnly: false),
        new("inbox",         "Quotation Inbox",            "Sales",   UserAssignable: true,  AdminOnly: false),
        new("products",      "Products",                   "Admin",   UserAssignable: false, AdminOnly: true),
        new("quote_columns", "Quote Columns",              "Admin",   UserAssignable: false, AdminOnly: true),
        new("branding",      "Branding",                   "Admin",   UserAssignable: false, AdminOnly: true),
        new("whatsapp",      "WhatsApp",                   "Admin",   UserAssignable: false, AdminOnly: true),
        new("email",         "Email",                      "Admin",   UserAssignable: false, AdminOnly: true),
        new("accounting",    "Accounting Integration",     "Admin",   UserAssignable: false, AdminOnly: true),
        new("stock",         "Stock",                      "Admin",   UserAssignable: false, AdminOnly: true),
        new("attendance",    "Attendance",                 "Admin",   UserAssignable: false, AdminOnly: true),
        new("field_orders",  "Field Orders",               "Sales",   UserAssignable: true,  AdminOnly: false),
        new("delivery",      "Delivery",                   "Sales",   UserAssignable: true,  AdminOnly: false),
        new("routes",        "Routes & Beats",             "Admin",   UserAssignable: false, AdminOnly: true),
        new("shop_register", "Register shops",             "Field work", UserAssignable: true, AdminOnly: false),
        new("order_capture", "Take orders",                "Field work", UserAssignable: true, AdminOnly: false),
        new("payment_collect", "Collect payments",         "Field work", UserAssignable: true, AdminOnly: false),
        new("returns_raise", "Raise returns",              "Field work", UserAssignable: true, AdminOnly: false),
        new("location_tracking", "Track location",         "Field work", UserAssignable: true, AdminOnly: false),
        new("delivery_failure_reason", "See why a delivery failed", "Field work", UserAssignable: true, AdminOnly: false),
        new("reports",       "See reports",                "Reports", UserAssignable: true,  AdminOnly: false),
    ];

    /// <summary>The roles whose features a client can configure.</summary>
    public static readonly IReadOnlyList<UserRole> ConfigurableRoles =
        [UserRole.SalesPerson, UserRole.DeliveryPerson, UserRole.Manager];

    /// <summary>
    /// This must stay below All, because static fields initialize in textual order. If it moved
    /// above, All would still be null when Select runs, and type initialization would throw. A key
    /// repeated in All would collapse into one entry here without any error.
    /// </summary>
    public static readonly IReadOnlySet<string> AllKeys =
        All.Select(f => f.Key).ToHashSet();

    /// <summary>
    /// Filters on the UserAssignable flag alone. In the current list these are exactly the entries
    /// with AdminOnly false, so "quotations" is included and "products" is not.
    /// </summary>
    public static readonly IReadOnlySet<string> UserAssignableKeys =
        All.Where(f => f.UserAssignable).Select(f => f.Key).ToHashSet();

    /// <summary>
    /// Linear scan of the three-item list; any role other than SalesPerson, DeliveryPerson or
    /// Manager returns false.
    /// </summary>
    public static bool IsConfigurableRole(UserRole role) =>
        ConfigurableRoles.Contains(role);

    /// <summary>
    /// Uses the default string comparer from ToHashSet, so the match is exact and case-sensitive:
    /// "quotations" passes, while "Quotations" or " quotations" fail.
    /// </summary>
    public static bool IsValid(string key) => AllKeys.Contains(key);
}
