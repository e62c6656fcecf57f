namespace SalesPortal.MAUI.Pages;

/// <summary>
/// What the page's XAML (not in the repository) gave it: InitializeComponent, which lays the page out in C#
/// (<see cref="BuildLayout"/>), and the two names the code-behind and the stop template reach for.
/// </summary>
public partial class FieldMapPage
{
    private WebView MapView = null!;
    private CollectionView StopList = null!;

    private void InitializeComponent() => Content = BuildLayout();

    private sealed partial class StopItemTemplate
    {
        internal FieldMapPage root = null!;
    }
}
