using SalesPortal.MAUI.Models;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class CreateQuotePage : ContentPage
{
    private readonly CreateQuoteViewModel _vm;

    public CreateQuotePage(CreateQuoteViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadClientsCommand.ExecuteAsync(null);
    }

    /// <summary>The view model takes the client by id; the picker holds the client itself.</summary>
    private void OnClientChanged(object? sender, EventArgs e)
    {
        if (sender is Picker { SelectedItem: ClientModel client })
            _vm.ClientId = client.Id;
    }
}
