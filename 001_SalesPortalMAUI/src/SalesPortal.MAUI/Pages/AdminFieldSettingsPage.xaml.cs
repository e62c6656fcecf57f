using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The server-wide field numbers: tracking on or off, how often, and how near is near.</summary>
public partial class AdminFieldSettingsPage : ContentPage
{
    private readonly AdminFieldSettingsViewModel _vm;
    private bool _loaded;

    public AdminFieldSettingsPage(AdminFieldSettingsViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: numbers typed and not yet saved stay when the page shows again.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
