using System;

namespace SalesPortal.MAUI.Field
{
	/// <summary>A shop in this rep's catalogue – the detail row, carrying everything order capture needs.</summary>
	public class CachedShop
	{
		public int ShopId { get; set; }
		public string ShopName { get; set; } = "";
		public string? OwnerName { get; set; }
		public string? Phone { get; set; }
		public string? Category { get; set; }
		public string? Address { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public decimal Outstanding { get; set; }
		public decimal? CreditLimit { get; set; }
		public DateTime? OutstandingAsOf { get; set; }
	}
}
