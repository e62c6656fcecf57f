namespace SalesPortal.MAUI.Field
{
	/// <summary>The org's settings the app uses offline. Defaults are what a fresh install assumes.</summary>
	public class CachedSettings
	{
		public bool TrackingEnabled { get; set; }
		public int OrderGeofenceRadiusMetres { get; set; } = 100;
		public int PingIntervalSeconds { get; set; } = 300;
		public string? UpiVpa { get; set; }
		public string? PayeeName { get; set; }
		public bool IsUpiEnabled { get; set; }
	}
}
