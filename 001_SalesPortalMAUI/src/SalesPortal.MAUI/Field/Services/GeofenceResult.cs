namespace SalesPortal.MAUI.Field;

/// <summary>The answer to whether the phone is at the shop.</summary>
public enum GeofenceResult
{
    Ok = 0,
    TooFar = 1,
    LocationUnavailable = 2,
    PermissionDenied = 3,
    ShopHasNoLocation = 4,
    LocationServicesOff = 5,
    /// <summary>
    /// The values are set explicitly, so order in the source does not matter: Offline is 7 and
    /// FixTooCoarse is 6.
    /// </summary>
    Offline = 7,
    FixTooCoarse = 6,

    // The order capture's names for the same answers.
    OutsideGeofence = TooFar,
    LocationTooImprecise = FixTooCoarse
}
