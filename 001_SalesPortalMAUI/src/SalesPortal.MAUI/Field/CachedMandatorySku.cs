namespace SalesPortal.MAUI.Field
{
	/// <summary>A mandatory SKU rule: an order must include at least a minimum quantity of this SKU.</summary>
	public class CachedMandatorySku
	{
		public int ProductId { get; set; }
		public string ProductName { get; set; } = "";
		public decimal MinQuantity { get; set; }
		public string? Message { get; set; }
		/// <summary>0 = Required, 1 = Suggested.</summary>
		public int Mode { get; set; }
		/// <summary>0 = This supplier only, 1 = All suppliers.</summary>
		public int AppliesTo { get; set; }
		public string? AppliesToValue { get; set; }
	}
}
