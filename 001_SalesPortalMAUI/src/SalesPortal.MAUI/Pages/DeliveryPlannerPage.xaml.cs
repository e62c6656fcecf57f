using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class DeliveryPlannerPage : ContentPage
{
    private readonly DeliveryPlannerViewModel _vm;

    public DeliveryPlannerPage(DeliveryPlannerViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Reloads each time, so orders taken or booked elsewhere meanwhile are not offered stale.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
