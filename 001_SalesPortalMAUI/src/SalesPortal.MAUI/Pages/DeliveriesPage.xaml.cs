using Microsoft.Maui.Controls;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveriesPage : ContentPage
{
    public DeliveriesPage(DeliveriesViewModel viewModel)
    {
        InitializeComponent();
        // Runs after InitializeComponent because DropList exists only once the XAML is loaded;
        // root hands each card this page.
        DropList.ItemTemplate = new DataTemplate(new DeliveryItemTemplate { root = this }.LoadDataTemplate);
        BindingContext = viewModel;
    }

    /// <summary>The day is read each time the page shows, so a drop booked or completed meanwhile is there.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast holds only while BindingContext is still the constructor's view model.
        await ((DeliveriesViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }

    /// <summary>The drop card (DeliveriesPage.DeliveryItemTemplate.cs) reads its commands through the page's drop list.</summary>
    private sealed partial class DeliveryItemTemplate
    {
        internal DeliveriesPage root = null!;
    }
}
