namespace SalesPortal.MAUI.Field
{
	/// <summary>A position as the GPS returned it.</summary>
	public record TrackedPosition(double Latitude, double Longitude, double? Accuracy, DateTime? FixedAtUtc = null);

	/// <summary>The outcome of checking whether a rep is at a shop.</summary>
	public record GeofenceCheck(GeofenceResult Result, double? DistanceMetres, int RadiusMetres,
		double? Latitude, double? Longitude, double? AccuracyMetres = null, string? OfflineMessage = null)
	{
		/// <summary>Whether capture may continue: only when the rep is at the shop.</summary>
		public bool CanCapture => Result == GeofenceResult.Ok;

		public string Message => Result switch
		{
			GeofenceResult.Ok => $"At the shop ({DistanceMetres:F0}m)",
			GeofenceResult.TooFar => $"You are {DistanceMetres:F0}m away. Move within {RadiusMetres}m of the shop to take an order.",
			GeofenceResult.LocationUnavailable => "Could not get a GPS fix. Step outside, away from metal shutters, and try again.",
			GeofenceResult.PermissionDenied => "Location permission is required to take an order.",
			GeofenceResult.ShopHasNoLocation => "This shop has no saved location yet, so the visit cannot be verified.",
			GeofenceResult.LocationServicesOff => "Location is switched off on this phone. Turn it on in Settings, then try again.",
			GeofenceResult.FixTooCoarse => $"The phone only has a rough position (±{AccuracyMetres:F0}m), which would pin this shop in the wrong place. Step outside and try again.",
			GeofenceResult.Offline => OfflineMessage ?? "No connection, so the shop's position cannot be checked.",
			_ => "Cannot take an order here.",
		};
	}
}
