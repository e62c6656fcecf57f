namespace SalesPortal.Core.Interfaces;

/// <summary>Report shape: one row per record, or one row per item/product.</summary>
public enum ReportView
{
    /// <summary>
    /// Starts at 1, so default(ReportView) is neither Detail nor Summary.
    /// </summary>
    Detail = 1,
    Summary = 2,
}
