using System;
using SalesPortal.Core.Entities;

namespace SalesPortal.MAUI.Field
{
	/// <summary>An order to deliver – everything the row shows and the drop-off pays.</summary>
	public class CachedDelivery
	{
		public int Id { get; set; }
		public DateTime ScheduledDate { get; set; }
		public int Status { get; set; }
		public int? ShopId { get; set; }
		public string ShopName { get; set; } = "";
		public string? ShopPhone { get; set; }
		public string? ShopAddress { get; set; }
		public double? ShopLatitude { get; set; }
		public double? ShopLongitude { get; set; }
		public string? BillNumber { get; set; }
		public string? OrderNumber { get; set; }
		public decimal AmountDue { get; set; }
		public decimal AmountCollected { get; set; }
		public string? VehicleRegistration { get; set; }
		public string? LinesJson { get; set; }           // the products and how many of each to unload, as the server sent them

		/// <summary>The status the list shows.</summary>
		public int EffectiveStatus => Status;
	}
}
