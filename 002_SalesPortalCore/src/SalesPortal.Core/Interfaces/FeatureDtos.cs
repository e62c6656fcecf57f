/*
 * Immutable records for feature flags and the requests that change them, both globally and per
 * user.
 */
namespace SalesPortal.Core.Interfaces;

public record FeatureItemDto(
    string Key,
    string Name,
    string Group,
    bool UserAssignable,
    bool AdminOnly,
    bool Enabled);

public record SetFeaturesRequest(List<string> EnabledKeys);

/// <summary>
/// Override is nullable, so an item may carry no user-level value at all.
/// </summary>
public record UserFeatureItemDto(
    string Key,
    string Name,
    string Group,
    bool? Override,
    bool RoleDefault,
    bool Effective);

public record SetUserFeatureOverridesRequest(Dictionary<string, bool> Overrides);
