/*
 * Defines a MAUI content page whose XAML bindings resolve against the injected AdminStaffViewModel
 * instance.
 */
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class ShopOrderDetailPage : ContentPage
{
    public ShopOrderDetailPage(AdminStaffViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
