using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveriesPage : ContentPage
{
    public DeliveriesPage(DeliveriesViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
