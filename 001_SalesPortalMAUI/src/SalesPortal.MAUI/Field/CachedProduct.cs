using SalesPortal.Core.Entities;

namespace SalesPortal.MAUI.Field
{
	/// <summary>A product the rep can put on an order. PricesJson / AttributesJson stay as the raw JSON the server sent so the order screen can deserialize them.</summary>
	public class CachedProduct
	{
		public int Id { get; set; }
		public string Name { get; set; } = "";        // the raw name this product was created with; Title works out the display name
		public string? Description { get; set; }
		public string? Sku { get; set; }
		public string? HsnCode { get; set; }
		public string? Unit { get; set; }
		public decimal Mrp { get; set; }               // the price line's MRP
		public decimal SellingPrice { get; set; }      // the price line's selling price
		public decimal DefaultDiscountPercent { get; set; }
		public decimal GstRatePercent { get; set; }
		public bool IsGstApplicable { get; set; }
		public int? CasePackSize { get; set; }
		public string? ImageUrl { get; set; }
		public string? PricesJson { get; set; }        // all the product's price lines, as the server sent them
		public string? AttributesJson { get; set; }
		public string? VariantsJson { get; set; }

		public string Title => Product.TitleOf(Name, Description);

		/// <summary>HSN and SKU joined by a dot, missing pieces skipped. Null when the product has neither.</summary>
		public string? CodeLabel
		{
			get
			{
				string joined = string.Join(" · ", new[] { string.IsNullOrWhiteSpace(HsnCode) ? null : "HSN " + HsnCode, Sku }
					.Where(c => !string.IsNullOrWhiteSpace(c)));
				return joined.Length == 0 ? null : joined;
			}
		}

		/// <summary>Whether the product carries a name, code or SKU containing this text – what an order search looks for while the rep types.</summary>
		public bool Matches(string term) => Title.Contains(term, StringComparison.OrdinalIgnoreCase)
			|| (Sku ?? "").Contains(term, StringComparison.OrdinalIgnoreCase)
			|| (HsnCode ?? "").Contains(term, StringComparison.OrdinalIgnoreCase);
	}
}
