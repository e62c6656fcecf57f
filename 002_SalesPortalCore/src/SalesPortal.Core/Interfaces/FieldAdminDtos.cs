using System;
using SalesPortal.Core.Enums;

namespace SalesPortal.Core.Interfaces;

/// <summary>
/// Id, AppliesToValue, ValidFrom and ValidTo are nullable, so a request may leave them unset.
/// </summary>
public record SaveMandatorySkuRequest(
    int?               Id,
    int                ProductId,
    decimal            MinQuantity,
    string             Message,
    RuleAppliesTo      AppliesTo,
    string?            AppliesToValue,
    MandatorySkuMode   Mode,
    DateTime?          ValidFrom,
    DateTime?          ValidTo,
    bool               IsActive);

/// <summary>
/// Settings the admin can read or update.
/// </summary>
public record FieldSettingsDto(
    int  OrderGeofenceRadiusMetres,
    int  ShopMatchRadiusMetres,
    int  PingIntervalSeconds,
    bool TrackingEnabled,
    int  LocationPingRetentionDays);

/// <summary>
/// LocationPingRetentionDays is the only optional parameter, so a caller that leaves it out saves
/// 30 days, while FieldSettingsDto always needs the value.
/// </summary>
public record SaveFieldSettingsRequest(
    int  OrderGeofenceRadiusMetres,
    int  ShopMatchRadiusMetres,
    int  PingIntervalSeconds,
    bool TrackingEnabled,
    int  LocationPingRetentionDays = 30);

/// <summary>
/// A single point in a staff member's movement trail.
/// </summary>
public record TrailPointDto(
    double    Latitude,
    double    Longitude,
    DateTime  RecordedAt,
    double?   AccuracyMetres);

/// <summary>
/// A salesperson-marked stop in a staff member's trail.
/// </summary>
public record TrailStopDto(
    string    Kind,
    string    Label,
    double    Latitude,
    double    Longitude,
    DateTime  At);
