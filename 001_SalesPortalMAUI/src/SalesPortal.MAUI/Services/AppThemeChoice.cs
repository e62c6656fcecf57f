/*
 * Theme choices; System is zero, so an unset value follows the OS.
 */
namespace SalesPortal.MAUI.Services;

public enum AppThemeChoice
{
    System = 0,
    Light = 1,
    Dark = 2,
}
