namespace SalesPortal.Core.Interfaces;

/// <summary>Horizontal alignment of column content in a device report.</summary>
public enum ReportAlign
{
    /// <summary>
    /// Left is 0, so default(ReportAlign) is left-aligned.
    /// </summary>
    Left = 0,
    Right = 1,
    Centre = 2,
}
