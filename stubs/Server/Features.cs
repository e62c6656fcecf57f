// Stand-in for the SalesPortal REST API: the features each person and each role may use (contract E7-E9, features/role).
using SalesPortal.Core.Enums;
using SalesPortal.Core.Features;
using SalesPortal.Core.Interfaces;

namespace SalesPortal.Server;

public record FeaturesResponse(IReadOnlyList<string> Features);

public static class FeaturesApi
{
    public static void MapFeatures(this IEndpointRouteBuilder api)
    {
        var signedIn = api.SignedIn();
        signedIn.MapGet("features/me", Mine);
        signedIn.MapGet("features/user/{userId:int}", ForUser);
        signedIn.MapPut("features/user/{userId:int}", SetOverrides);
        signedIn.MapGet("features/role/{role:int}", ForRole);
        signedIn.MapPut("features/role/{role:int}", SetRole);
    }

    /// <summary>
    /// The keys in effect for a person, in catalogue order. Administrators hold everything their tenant has on.
    /// Anyone else holds the tenant's features their role allows (<paramref name="role"/>, else their role now),
    /// with their own exceptions on top; the tenant-wide ones nobody is given one by one come with the tenant.
    /// </summary>
    public static List<string> EffectiveKeys(Store store, UserAccount user, UserRole? role = null) =>
        Rows(store, user, role ?? user.Role, FeatureCatalog.All).Where(r => r.Effective).Select(r => r.Feature.Key).ToList();

    /// <summary>The per-person keys a role gets in a tenant: all of them until an admin sets the role's ceiling.</summary>
    public static IReadOnlySet<string> RoleKeys(Store store, int? tenantId, UserRole role) =>
        store.RoleFeatures.GetValueOrDefault((tenantId ?? 0, role)) ?? FeatureCatalog.UserAssignableKeys;

    /// <summary>E7. The caller's enabled keys, for the role this device signed in with.</summary>
    private static FeaturesResponse Mine(HttpContext http, Store store)
    {
        var me = http.Me();
        lock (store.Gate)
            return new(EffectiveKeys(store, me.User, me.Session.Role));
    }

    /// <summary>E8. The per-person features with the role's default, the exception and the result.</summary>
    private static IResult ForUser(int userId, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Target(http, store, userId, out var user) is { } refused)
                return refused;
            return Results.Ok(Rows(store, user!, user!.Role, FeatureCatalog.All.Where(f => f.UserAssignable))
                .Select(r => new UserFeatureItemDto(r.Feature.Key, r.Feature.Name, r.Feature.Group,
                    r.Override, r.RoleDefault, r.Effective))
                .ToList());
        }
    }

    /// <summary>E9. Replaces the person's whole set of exceptions; <c>{}</c> has them follow their role.</summary>
    private static IResult SetOverrides(int userId, SetUserFeatureOverridesRequest req, HttpContext http, Store store)
    {
        var overrides = req.Overrides ?? [];
        if (overrides.Keys.FirstOrDefault(k => !FeatureCatalog.UserAssignableKeys.Contains(k)) is { } key)
            return ApiError.Result(400, $"\"{key}\" cannot be set for one person.");
        lock (store.Gate)
        {
            if (Target(http, store, userId, out var user) is { } refused)
                return refused;
            user!.FeatureOverrides = new(overrides);
        }
        return Results.NoContent();
    }

    /// <summary>features/role/{role}: every feature the caller's tenant has on, with whether the role gets it.</summary>
    private static IResult ForRole(int role, HttpContext http, Store store)
    {
        var me = http.Me();
        if (Refused(me, (UserRole)role) is { } refused)
            return refused;
        lock (store.Gate)
        {
            var tenant = store.TenantFeatures.GetValueOrDefault(me.TenantId ?? 0) ?? [];
            var keys = RoleKeys(store, me.TenantId, (UserRole)role);
            return Results.Ok(FeatureCatalog.All.Where(f => tenant.Contains(f.Key))
                .Select(f => new FeatureItemDto(f.Key, f.Name, f.Group, f.UserAssignable, f.AdminOnly,
                    !f.UserAssignable || keys.Contains(f.Key)))
                .ToList());
        }
    }

    /// <summary>Sets a role's ceiling: the per-person keys listed are on for everyone in it, the rest off.</summary>
    private static IResult SetRole(int role, SetFeaturesRequest req, HttpContext http, Store store)
    {
        var me = http.Me();
        if (Refused(me, (UserRole)role) is { } refused)
            return refused;
        var keys = req.EnabledKeys ?? [];
        if (keys.FirstOrDefault(k => !FeatureCatalog.UserAssignableKeys.Contains(k)) is { } key)
            return ApiError.Result(400, $"\"{key}\" is not given by role.");
        lock (store.Gate)
            store.RoleFeatures[(me.TenantId ?? 0, (UserRole)role)] = [.. keys];
        return Results.NoContent();
    }

    private record Row(FeatureDef Feature, bool? Override, bool RoleDefault, bool Effective);

    /// <summary>Features the person's tenant has on, each with the role's default and the person's exception.</summary>
    private static IEnumerable<Row> Rows(Store store, UserAccount user, UserRole role, IEnumerable<FeatureDef> features)
    {
        var tenant = store.TenantFeatures.GetValueOrDefault(user.TenantId ?? 0) ?? [];
        var admin = !FeatureCatalog.IsConfigurableRole(role);
        var keys = RoleKeys(store, user.TenantId, role);
        return features.Where(f => tenant.Contains(f.Key)).Select(f =>
        {
            bool? exception = user.FeatureOverrides.TryGetValue(f.Key, out var on) ? on : null;
            var roleDefault = admin || !f.UserAssignable || keys.Contains(f.Key);
            return new Row(f, exception, roleDefault, admin || (exception ?? roleDefault));
        });
    }

    /// <summary>A manager or administrator may set what a role gets; only the roles a client configures have one.</summary>
    private static IResult? Refused(Caller me, UserRole role)
    {
        if (FeatureCatalog.IsConfigurableRole(me.User.Role) && me.User.Role != UserRole.Manager)
            return ApiError.Result(403, "Only a manager or an administrator can change what a role may use.");
        return FeatureCatalog.IsConfigurableRole(role) ? null
            : ApiError.Result(404, "Only sales people, managers and delivery people have permissions to set.");
    }

    /// <summary>A manager or administrator may look at people of their own tenant only.</summary>
    private static IResult? Target(HttpContext http, Store store, int userId, out UserAccount? user)
    {
        var me = http.Me();
        user = null;
        if (FeatureCatalog.IsConfigurableRole(me.User.Role) && me.User.Role != UserRole.Manager)
            return ApiError.Result(403, "Only a manager or an administrator can change what a person may use.");
        user = store.Users.FirstOrDefault(u => u.Id == userId && !u.IsDeleted && u.TenantId == me.TenantId);
        return user is null ? ApiError.Result(404, "That person was not found.") : null;
    }
}

public sealed partial class Store
{
    /// <summary>Each tenant's role ceilings (per-person keys a role gets); a role not here gets them all.</summary>
    public Dictionary<(int TenantId, UserRole Role), HashSet<string>> RoleFeatures { get; } = [];
}
