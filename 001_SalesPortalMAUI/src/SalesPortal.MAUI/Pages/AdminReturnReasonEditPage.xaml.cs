using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminReturnReasonEditPage : ContentPage
{
    private readonly AdminReturnReasonEditViewModel _vm;
    private bool _loaded;

    public AdminReturnReasonEditPage(AdminReturnReasonEditViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: coming back to the form must not wipe what was typed.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
