namespace SalesPortal.Core.Interfaces;

/// <summary>The device reports (2026-05-24). Web retains the richer legacy reports.</summary>
public enum ReportKind
{
    Orders = 1,
    Collections = 2,
    Visits = 3,
    SkuMovement = 4,
}
