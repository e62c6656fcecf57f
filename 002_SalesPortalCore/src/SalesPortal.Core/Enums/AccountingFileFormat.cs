/*
 * Accounting import/export file formats; tenant configuration defaults to Csv.
 */
namespace SalesPortal.Core.Enums;

public enum AccountingFileFormat
{
    Csv = 1,
    Excel = 2,
    Xml = 3
}
