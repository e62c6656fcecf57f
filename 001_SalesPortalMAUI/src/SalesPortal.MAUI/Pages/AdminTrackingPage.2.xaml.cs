/*
 * Builds the admin tracking page's XAML interface, then sets a view model from the service
 * container as its binding context.
 */
namespace SalesPortal.MAUI.Pages;

using SalesPortal.MAUI.ViewModels;

public partial class AdminTrackingPage : ContentPage
{
	public AdminTrackingPage()
	{
		InitializeComponent();
#pragma warning disable IL2026, IL3050
		BindingContext = ServiceHelper.GetRequiredService<AdminTrackingViewModel>();
#pragma warning restore IL2026, IL3050
	}
}
