/*
 * Chooses PDF or Excel output; values start at 1, so the default 0 names neither.
 */
namespace SalesPortal.Core.Interfaces;

public enum ReportFormat
{
    Pdf = 1,
    Excel = 2,
}
