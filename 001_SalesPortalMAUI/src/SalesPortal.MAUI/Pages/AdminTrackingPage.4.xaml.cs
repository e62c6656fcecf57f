/*
 * Binds the injected staff view model to the page and, on a double tap, opens the tapped staff
 * row's detail page for the main user of the current session.
 */
namespace SalesPortal.MAUI.Pages;

using Microsoft.Extensions.DependencyInjection;
using SalesPortal.MAUI.ViewModels;

public partial class AdminTrackingPage : ContentPage
{
    public AdminTrackingPage(AdminStaffViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private async void OnStaffDoubleTapped(object? sender, DoubleTappedEventArgs e)
    {
        // Ignores double taps on anything but a Border bound to a TrackedStaffRow.
        if (sender is not Border { BindingContext: TrackedStaffRow row }) return;
        var main = MauiProgram.Services!.GetRequiredService<SalesPortalClient>().AuthSession.GetMainUserId();
        await StaffDetailRouting.TryNavigateToStaffDetailAsync(Shell.Current, row, main);
    }
}
