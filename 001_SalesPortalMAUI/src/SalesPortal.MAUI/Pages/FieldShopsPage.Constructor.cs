#pragma warning disable

namespace SalesPortal.MAUI.Pages;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using SalesPortal.MAUI.ViewModels;

public partial class FieldShopsPage : ContentPage
{
    /// <summary>The x:Name field of the generated layout (FieldShopsPage.Layout.cs), which assigns it.</summary>
    private CollectionView AllShopList;

    public FieldShopsPage(FieldShopsViewModel vm)
    {
        // Bindings made by InitializeComponent resolve once BindingContext is set on the next
        // line.
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>The shops are read each time the tab shows, so a shop approved meanwhile is there.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The cast relies on BindingContext still being the view model passed to the constructor.
        await ((FieldShopsViewModel)BindingContext).LoadCommand.ExecuteAsync(null);
    }
}
