// Stand-in for MAUI: the Essentials namespaces the app's global usings import but nothing of which it calls.
// A namespace with no type in it does not exist for a referencing project, so each holds one internal marker.
namespace Microsoft.Maui.Accessibility
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}

namespace Microsoft.Maui.Authentication
{
    /// <summary>Keeps the namespace visible to the app's <c>using</c>; holds nothing the app calls.</summary>
    internal static class NamespaceMarker { }
}
