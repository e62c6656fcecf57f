/*
 * Builds the page's XAML-defined layout and binds it to the view model passed into its
 * constructor.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEntryPage : ContentPage
{
    public OrderEntryPage(OrderEntryViewModel viewModel)
    {
        InitializeComponent();
        // Set after InitializeComponent, so the bindings the layout declares resolve against this
        // view model.
        BindingContext = viewModel;
    }
}
