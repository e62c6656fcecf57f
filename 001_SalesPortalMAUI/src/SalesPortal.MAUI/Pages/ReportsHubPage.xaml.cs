/*
 * Builds the page's XAML layout, then binds it to the supplied view model.
 */
namespace SalesPortal.MAUI.Pages;

public partial class ReportsHubPage : ContentPage
{
    public ReportsHubPage(SalesPortal.MAUI.ViewModels.ReportsHubViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
