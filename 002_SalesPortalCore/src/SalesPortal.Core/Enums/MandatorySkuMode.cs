/*
 * How a MandatorySku rule is applied; rules default to Advisory.
 */
namespace SalesPortal.Core.Enums;

public enum MandatorySkuMode
{
    Advisory = 1,
    Warn = 2
}
