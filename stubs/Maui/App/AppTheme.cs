// Stand-in for MAUI Essentials: AppTheme (Microsoft.Maui.ApplicationModel), the light/dark setting that
// Application.RequestedTheme and UserAppTheme speak in.
namespace Microsoft.Maui.ApplicationModel;

public enum AppTheme
{
    Unspecified,
    Light,
    Dark,
}
