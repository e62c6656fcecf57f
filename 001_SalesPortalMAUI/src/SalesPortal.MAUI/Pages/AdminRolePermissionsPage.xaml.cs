using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>The feature ceiling of one role, switched on or off for everyone in it.</summary>
public partial class AdminRolePermissionsPage : ContentPage
{
    private readonly AdminRolePermissionsViewModel _vm;
    private bool _loaded;

    public AdminRolePermissionsPage(AdminRolePermissionsViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Coming back from a dialog must not throw away switches not yet saved.
        if (_loaded && _vm.HasUnsavedChanges) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }

    protected override bool OnBackButtonPressed()
    {
        if (_vm.HasUnsavedChanges) { _vm.CloseCommand.Execute(null); return true; }
        return base.OnBackButtonPressed();
    }
}
