using System;

namespace SalesPortal.MAUI.Field
{
	/// <summary>An offer the rep can pitch to a shop.</summary>
	public class CachedOffer
	{
		public int Id { get; set; }
		public string Title { get; set; } = "";
		public string? Description { get; set; }
		public decimal? Price { get; set; }
		public string? ImageUrl { get; set; }
		public DateTime? ValidUntil { get; set; }
	}
}
