/*
 * Binds the page to its permissions view model, reloads it whenever the page appears unless edits
 * are pending, and sends the back button through the close command while changes are unsaved.
 */
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminUserPermissionsPage : ContentPage
{
    private readonly AdminUserPermissionsViewModel _vm;
    /// <summary>
    /// Stays false until the first appearance, so the first load always runs.
    /// </summary>
    private bool _loaded;

    public AdminUserPermissionsPage(AdminUserPermissionsViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Don't reload while the admin is mid-edit; preserve their changes
        if (_loaded && _vm.HasUnsavedChanges) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true cancels the default back navigation and leaves it to the close command.
        if (_vm.HasUnsavedChanges) { _vm.CloseCommand.Execute(null); return true; }
        return base.OnBackButtonPressed();
    }
}
