/*
 * Where a field order came from; no member has the value zero.
 */
namespace SalesPortal.Core.Enums;

public enum FieldOrderSource
{
    FlowForm = 1,
    WhatsAppCart = 2
}
