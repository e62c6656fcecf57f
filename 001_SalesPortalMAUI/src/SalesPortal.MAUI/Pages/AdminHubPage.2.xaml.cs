/*
 * Builds the admin hub screen in code: a scrolling column with a signed-in label and buttons bound
 * to view-model commands, some shown only when a view-model flag is true; each time the page
 * appears, the label text is refreshed from the session.
 */
using CommunityToolkit.Mvvm.Input;
using SalesPortal.Core.Models;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminHubPage : ContentPage
{
    public AdminHubPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The label updates only if the binding context is already an AdminHubViewModel.
        if (BindingContext is AdminHubViewModel vm)
        {
            vm.SignedInAs = $"Signed in: {AppSession.CurrentUser?.FullName ?? "—"}";
            this.BindingContext = vm;
        }
    }

    private void InitializeComponent()
    {
        var signedInLabel = new Label { FontSize = 14 };
        signedInLabel.SetBinding(Label.TextProperty, nameof(AdminHubViewModel.SignedInAs));
        signedInLabel.SetBinding(SemanticProperties.DescriptionProperty, nameof(AdminHubViewModel.SignedInAs));

        var stack = new VerticalStackLayout { Padding = 16, Spacing = 10 };
        stack.Add(signedInLabel);
        stack.Add(HubButton("Staff", nameof(AdminHubViewModel.OpenStaffCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Attendance", nameof(AdminHubViewModel.OpenAttendanceCommand), nameof(AdminHubViewModel.CanTakeAttendance)));
        stack.Add(HubButton("Stock", nameof(AdminHubViewModel.OpenStockCommand), nameof(AdminHubViewModel.CanKeepStock)));
        stack.Add(HubButton("Role permissions", nameof(AdminHubViewModel.OpenRolePermissionsCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Field settings", nameof(AdminHubViewModel.OpenFieldSettingsCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Tracking", nameof(AdminHubViewModel.OpenTrackingCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Delivery planner", nameof(AdminHubViewModel.OpenDeliveryPlannerCommand)));
        stack.Add(HubButton("Activity", nameof(AdminHubViewModel.OpenActivityCommand)));
        stack.Add(HubButton("Returns", nameof(AdminHubViewModel.OpenReturnsCommand)));
        stack.Add(HubButton("Return reasons", nameof(AdminHubViewModel.OpenReturnReasonsCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Products", nameof(AdminHubViewModel.OpenProductsCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Mandatory SKUs", nameof(AdminHubViewModel.OpenMandatorySkusCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Offers", nameof(AdminHubViewModel.OpenOffersCommand), nameof(AdminHubViewModel.CanManageStaff)));
        stack.Add(HubButton("Routes", nameof(AdminHubViewModel.OpenRoutesCommand)));
        stack.Add(HubButton("Vehicles", nameof(AdminHubViewModel.OpenVehiclesCommand)));

        Content = new ScrollView { Content = stack };
    }

    private static Button HubButton(string text, string commandPath, string? visiblePath = null)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, commandPath);
        // Buttons without a visibility path stay visible.
        if (visiblePath != null)
            button.SetBinding(VisualElement.IsVisibleProperty, visiblePath);
        return button;
    }
}
