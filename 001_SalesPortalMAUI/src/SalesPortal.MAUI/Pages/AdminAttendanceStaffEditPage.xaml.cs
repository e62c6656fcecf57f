using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

/// <summary>Adds a person to the attendance list, or changes one already on it.</summary>
public partial class AdminAttendanceStaffEditPage : ContentPage
{
    private readonly AdminAttendanceStaffEditViewModel _vm;
    private bool _loaded;

    public AdminAttendanceStaffEditPage(AdminAttendanceStaffEditViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
    }

    /// <summary>Loads once: coming back from a dialog must not overwrite what was typed.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }
}
