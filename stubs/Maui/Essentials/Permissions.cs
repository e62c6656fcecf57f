// Stand-in for MAUI Essentials: Permissions, PermissionStatus and the platform exceptions the app catches
// (Microsoft.Maui.ApplicationModel). The headless device grants every permission.
namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus { Unknown, Denied, Granted }

public static class Permissions
{
    public abstract class BasePermission { }

    public class LocationWhenInUse : BasePermission { }

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission
        => Task.FromResult(PermissionStatus.Granted);

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission
        => Task.FromResult(PermissionStatus.Granted);
}

/// <summary>A permission the app needs was refused.</summary>
public class PermissionException(string message) : UnauthorizedAccessException(message);

/// <summary>The device cannot do this at all (no camera, no GPS).</summary>
public class FeatureNotSupportedException(string? message = null) : NotSupportedException(message);

/// <summary>The device can, but the user switched it off (location services).</summary>
public class FeatureNotEnabledException(string? message = null) : InvalidOperationException(message);
