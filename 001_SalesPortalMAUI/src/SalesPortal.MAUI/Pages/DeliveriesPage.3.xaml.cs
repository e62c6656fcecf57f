/*
 * Page builds its XAML layout, then binds it to the supplied deliveries view model.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveriesPage : ContentPage
{
    public DeliveriesPage(DeliveriesViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
