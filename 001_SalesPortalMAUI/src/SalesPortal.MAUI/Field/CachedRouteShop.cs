using System;

namespace SalesPortal.MAUI.Field
{
	/// <summary>One shop's place on one route, told apart by its route and its shop together.</summary>
	public class CachedRouteShop
	{
		public int RouteId { get; set; }
		public int ShopId { get; set; }
		public string ShopName { get; set; } = "";
		public string? OwnerName { get; set; }
		public string? Phone { get; set; }
		public string? Category { get; set; }
		public string? Address { get; set; }
		public double? Latitude { get; set; }
		public double? Longitude { get; set; }
		public int SortOrder { get; set; }
		public decimal Outstanding { get; set; }
		public decimal? CreditLimit { get; set; }
		public DateTime? OutstandingAsOf { get; set; }
	}
}
