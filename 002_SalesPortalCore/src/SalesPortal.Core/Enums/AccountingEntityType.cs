/*
 * Tells which local table an accounting sync mapping's LocalId points into.
 */
namespace SalesPortal.Core.Enums;

public enum AccountingEntityType
{
    Client = 1,
    Product = 2
}
