// Stand-in for the SalesPortal REST API: the features each person may use (contract E7-E9).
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
    }

    /// <summary>
    /// The keys in effect for a person, in catalogue order. Administrators hold everything their tenant has on.
    /// Anyone else holds the tenant's features, less the per-person ones their exceptions switch off: no role
    /// ceiling can be set yet, so a role allows every per-person feature its tenant has on.
    /// </summary>
    public static List<string> EffectiveKeys(Store store, UserAccount user) =>
        Rows(store, user, FeatureCatalog.All).Where(r => r.Effective).Select(r => r.Feature.Key).ToList();

    /// <summary>E7. The caller's enabled keys.</summary>
    private static FeaturesResponse Mine(HttpContext http, Store store)
    {
        lock (store.Gate)
            return new(EffectiveKeys(store, http.Me().User));
    }

    /// <summary>E8. The per-person features with the role's default, the exception and the result.</summary>
    private static IResult ForUser(int userId, HttpContext http, Store store)
    {
        lock (store.Gate)
        {
            if (Target(http, store, userId, out var user) is { } refused)
                return refused;
            return Results.Ok(Rows(store, user!, FeatureCatalog.All.Where(f => f.UserAssignable))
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

    private record Row(FeatureDef Feature, bool? Override, bool RoleDefault, bool Effective);

    /// <summary>Features the person's tenant has on, each with the role's default and the person's exception.</summary>
    private static IEnumerable<Row> Rows(Store store, UserAccount user, IEnumerable<FeatureDef> features)
    {
        var tenant = store.TenantFeatures.GetValueOrDefault(user.TenantId ?? 0) ?? [];
        var admin = !FeatureCatalog.IsConfigurableRole(user.Role);
        return features.Where(f => tenant.Contains(f.Key)).Select(f =>
        {
            bool? exception = user.FeatureOverrides.TryGetValue(f.Key, out var on) ? on : null;
            return new Row(f, exception, true, admin || (exception ?? true));
        });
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
