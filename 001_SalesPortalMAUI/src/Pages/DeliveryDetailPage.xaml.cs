/*
 * Builds the delivery detail page from its XAML and binds it to the supplied view model.
 */
using SalesPortal.Core.Models;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveryDetailPage : ContentPage
{
    public DeliveryDetailPage(DeliveryDetailViewModel vm)
    {
        InitializeComponent();
        // Bindings declared in the XAML resolve against this view model.
        BindingContext = vm;
    }
}
