using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Admin screen for one beat: the shops on it in call order, which can be
/// reordered or removed, and a searchable list of the tenant's other shops
/// to add, with Save and Close actions.
/// </summary>
public partial class AdminRouteShopsPage : ContentPage
{
    public AdminRouteShopsPage() => InitializeComponent();
}
