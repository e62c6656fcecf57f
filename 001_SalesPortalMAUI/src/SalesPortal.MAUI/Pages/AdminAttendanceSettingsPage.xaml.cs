using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>Where the office is, and how near it counts as present.</summary>
public partial class AdminAttendanceSettingsPage : ContentPage
{
    private readonly AdminAttendanceSettingsViewModel _vm;
    private bool _loaded;

    public AdminAttendanceSettingsPage(AdminAttendanceSettingsViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: a position taken with Use where I am stays until it is saved.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
