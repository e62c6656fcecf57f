/*
 * Live versus offline-replayed capture; the entities shown default to Online.
 */
namespace SalesPortal.Core.Enums;

public enum CaptureMode
{
    Online = 1,
    Offline = 2
}
