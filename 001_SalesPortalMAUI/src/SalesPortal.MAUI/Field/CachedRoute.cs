namespace SalesPortal.MAUI.Field
{
	/// <summary>A route the rep can work – its name, its code and the days it runs. Travels on its own, without its shops.</summary>
	public class CachedRoute
	{
		public int Id { get; set; }
		public string Name { get; set; } = "";
		public string? Code { get; set; }
		public string DaysCsv { get; set; } = "";
	}
}
