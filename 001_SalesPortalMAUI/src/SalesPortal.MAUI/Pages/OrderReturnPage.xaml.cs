using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderReturnPage : ContentPage
{
    private readonly OrderReturnViewModel _vm;

    public OrderReturnPage(OrderReturnViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Coming back to the form keeps what was typed into it.
        if (_vm.Lines.Count > 0) return;
        // The load runs only when the form has no lines yet.
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
