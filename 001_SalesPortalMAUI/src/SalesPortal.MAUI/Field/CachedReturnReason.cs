namespace SalesPortal.MAUI.Field
{
	/// <summary>A return reason that can be picked for a returned item.</summary>
	public class CachedReturnReason
	{
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public bool IsResaleableByDefault { get; set; }
	}
}
