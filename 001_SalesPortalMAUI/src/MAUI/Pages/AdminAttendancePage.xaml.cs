/*
 * Builds the attendance admin page in code, binding its date controls, summary, message, list and
 * buttons to the view model, and starts one timed load when the page appears, unless the view
 * model is already loaded.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Input;
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminAttendancePage : ContentPage
{
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is not AdminAttendanceViewModel vm || vm.Loaded)
        {
            return;
        }

        try
        {
            await vm.LoadCommand.ExecuteAsync(null).WaitAsync(DefaultActionTimeout);
        }
        catch (TimeoutException)
        {
            // WaitAsync only stops waiting and does not cancel the load, so the refresh indicator
            // is cleared here.
            vm.IsRefreshing = false;
            vm.Message = "Daftar absensi tidak dimuat karena server tidak merespons tepat waktu.";
        }
    }

    /// <summary>
    /// Only the list row stretches; the other five rows size to their content.
    /// </summary>
    private void InitializeComponent()
    {
        var previousDayButton = new Button { Text = "‹" };
        previousDayButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.PreviousDayCommand);

        var workDatePicker = new DatePicker { HorizontalOptions = LayoutOptions.Fill };
        workDatePicker.SetBinding(DatePicker.DateProperty, static (AdminAttendanceViewModel vm) => vm.WorkDate, mode: BindingMode.TwoWay);
        workDatePicker.SetBinding(DatePicker.MaximumDateProperty, static (AdminAttendanceViewModel vm) => vm.MaxDate);

        var nextDayButton = new Button { Text = "›" };
        nextDayButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.NextDayCommand);
        nextDayButton.SetBinding(IsEnabledProperty, static (AdminAttendanceViewModel vm) => vm.CanGoForward);

        var dateBar = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };
        dateBar.Add(previousDayButton, 0, 0);
        dateBar.Add(workDatePicker, 1, 0);
        dateBar.Add(nextDayButton, 2, 0);

        var summaryLabel = new Label { FontAttributes = FontAttributes.Bold };
        summaryLabel.SetBinding(Label.TextProperty, static (AdminAttendanceViewModel vm) => vm.Summary);

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, static (AdminAttendanceViewModel vm) => vm.Message);
        messageLabel.SetBinding(IsVisibleProperty, static (AdminAttendanceViewModel vm) => vm.Message, converter: new IsStringNotNullOrEmptyConverter());

        var openMonthButton = new Button { Text = "Bulanan" };
        openMonthButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.OpenMonthCommand);

        var openStaffButton = new Button { Text = "Staf" };
        openStaffButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.OpenStaffCommand);

        var openSettingsButton = new Button { Text = "Pengaturan" };
        openSettingsButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.OpenSettingsCommand);

        var navigationBar = new HorizontalStackLayout
        {
            Spacing = 8,
            Children = { openMonthButton, openStaffButton, openSettingsButton }
        };

        var rowsView = new CollectionView();
        rowsView.SetBinding(ItemsView.ItemsSourceProperty, static (AdminAttendanceViewModel vm) => vm.Rows);

        var refreshView = new RefreshView { Content = rowsView };
        refreshView.SetBinding(RefreshView.CommandProperty, static (AdminAttendanceViewModel vm) => vm.LoadCommand);
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, static (AdminAttendanceViewModel vm) => vm.IsRefreshing, mode: BindingMode.TwoWay);

        var markRestPresentButton = new Button { Text = "Tandai sisanya hadir" };
        markRestPresentButton.SetBinding(Button.CommandProperty, static (AdminAttendanceViewModel vm) => vm.MarkRestPresentCommand);

        var root = new Grid
        {
            Padding = 16,
            RowSpacing = 8,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };
        root.Add(dateBar, 0, 0);
        root.Add(summaryLabel, 0, 1);
        root.Add(messageLabel, 0, 2);
        root.Add(navigationBar, 0, 3);
        root.Add(refreshView, 0, 4);
        root.Add(markRestPresentButton, 0, 5);

        Content = root;
    }
}
