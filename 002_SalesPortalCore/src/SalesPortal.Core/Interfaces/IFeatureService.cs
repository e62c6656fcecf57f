namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Features resolve in layers: the tenant's on/off set, a role ceiling scoped to a tenant, then
/// sparse per-user overrides. SetUserFeatureOverridesAsync and GetEffectiveKeysAsync take no
/// tenantId, so they key on userId alone. Tenant Admin sessions read their keys through
/// GetEffectiveForTenantAdminAsync instead. Schedulers should filter tenant ids in one
/// FilterTenantsWithFeatureAsync call rather than calling IsTenantEnabledAsync once per tenant.
/// </summary>
public interface IFeatureService
{
    /// <summary>Every catalog feature with this tenant's on/off state (the control wall view).</summary>
    Task<IReadOnlyList<FeatureItemDto>> GetTenantFeaturesAsync(int tenantId, CancellationToken ct = default);

    /// <summary>Saves the tenant's on/off set.</summary>
    Task SetTenantFeaturesAsync(int tenantId, IEnumerable<string> enabledKeys, CancellationToken ct = default);

    /// <summary>Keys this tenant has enabled — the feature-flag fast path.</summary>
    Task<HashSet<string>> GetTenantEnabledKeysAsync(int tenantId, CancellationToken ct = default);

    /// <summary>True when the tenant has a feature on — the single check every gate calls.</summary>
    Task<bool> IsTenantEnabledAsync(int tenantId, string featureKey, CancellationToken ct = default);

    /// <summary>Subset of the given tenant ids that have the feature on — for schedulers, which sweep every
    /// tenant and must skip backgrounded ones entirely.</summary>
    Task<HashSet<int>> FilterTenantsWithFeatureAsync(IEnumerable<int> tenantIds, string featureKey, CancellationToken ct = default);

    /// <summary>Managed entitlement set for a role, scoped to the given tenant.</summary>
    Task<IReadOnlyList<FeatureItemDto>> GetRoleFeaturesAsync(int tenantId, Enums.UserRole role, CancellationToken ct = default);

    /// <summary>Saves a tenant-scoped role's ceiling.</summary>
    Task SetRoleFeaturesAsync(int tenantId, Enums.UserRole role, IEnumerable<string> enabledKeys, CancellationToken ct = default);

    /// <summary>A user's own keys with the role ceiling, plus whether each is in effect.</summary>
    Task<IReadOnlyList<UserFeatureItemDto>> GetUserFeaturesAsync(int tenantId, int userId, CancellationToken ct = default);

    /// <summary>Saves sparse overrides; pass an empty dict to clear them all.</summary>
    Task SetUserFeatureOverridesAsync(int userId, IReadOnlyDictionary<string, bool> overrides, CancellationToken ct = default);

    /// <summary>The keys in effect for a user right now (role ceiling + overrides) — the token/cache shape.</summary>
    Task<HashSet<string>> GetEffectiveKeysAsync(int userId, CancellationToken ct = default);

    /// <summary>Effective keys for a Tenant Admin's own session — the tenant's entitlements, so the Admin
    /// console adapts to whatever the Super Admin has granted.</summary>
    Task<HashSet<string>> GetEffectiveForTenantAdminAsync(int tenantId, CancellationToken ct = default);
}
