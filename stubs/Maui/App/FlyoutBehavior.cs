// Stand-in for MAUI: FlyoutBehavior (Microsoft.Maui), which says whether a Shell's flyout menu can be opened.
namespace Microsoft.Maui;

public enum FlyoutBehavior
{
    Disabled,
    Flyout,
    Locked,
}
