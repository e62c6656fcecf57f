// Stand-in for CommunityToolkit.Maui: namespaces that kept app files import but call nothing from (Toast,
// FileSaver and popups are called only by pieces left out of the build). A namespace with no type in it does
// not exist for a referencing project, so each holds one internal marker.
namespace CommunityToolkit.Maui.Alerts
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Core
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Storage
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}

namespace CommunityToolkit.Maui.Extensions
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}
