namespace SalesPortal.Core.Enums;

public enum QuoteColumnDataType
{
    /// <summary>
    /// Values start at 1, so 0 names no data type.
    /// </summary>
    Text = 1,
    Number = 2,
    Currency = 3,
    Percent = 4,
    /// <summary>
    /// Renders its cell as a product image with a label beneath it.
    /// </summary>
    Image = 5
}
