/*
 * Drives the collections screen: it refreshes the view model when the page is built and each time
 * it reappears, and it handles the back, print, send and save taps. The print, send and save
 * handlers first require a settled receipt path on the view model, and the back handler asks for
 * confirmation when a receipt is open. Printing first tries a platform print path and falls back
 * to the system share sheet, while saving goes straight to the share sheet. The handlers read
 * state only from an AdminStaffViewModel binding context. The file also builds, in code, the row
 * template for each collection entry.
 */
using SalesPortal.MAUI.ViewModels;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace SalesPortal.MAUI.Pages;

/// <summary>
/// Collections list (Code-Behind pattern). Reload runs on page appear.
/// </summary>
public partial class CollectionsPage : ContentPage
{
    private View? _printReceiptHandoffView;

    public CollectionsPage()
    {
        InitializeComponent();

        // The task is discarded, so an exception from it is not observed here; LoadAsync does
        // nothing if no AdminStaffViewModel is bound yet.
        _ = LoadAsync();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Refreshes on every appearance, so returning from another page picks up changed
        // collections.
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // The pattern match makes the whole load a no-op when the binding context is missing or of
        // another type.
        if (BindingContext is AdminStaffViewModel vm)
        {
            await vm.RefreshAsync();
        }
    }

    private async void OnBackTapped(object? sender, EventArgs e)
    {
        // Only a page holding a receipt asks for confirmation; without one the back tap navigates
        // at once.
        if (BindingContext is AdminStaffViewModel vm
            && !string.IsNullOrWhiteSpace(vm.ReceiptDocumentPath))
        {
            var leaving = await DisplayAlertAsync(
                "Leave receipt?",
                "Go back to the collections queue? The settled receipt stays open until you print, share, or save it again.",
                "Go back",
                "Stay");
            if (!leaving)
                return;
            // Clearing before navigating leaves the receipt panel empty if the page is shown
            // again.
            vm.ClearReceiptPanel();
        }

        // The leading double slash makes this an absolute Shell route rather than a push onto the
        // current stack.
        await Shell.Current.GoToAsync("//CollectionsPage/TeamPage");
    }

    private async void OnPrintReceiptTapped(object? sender, EventArgs e)
    {
        if (BindingContext is not AdminStaffViewModel vm
            || string.IsNullOrWhiteSpace(vm.ReceiptDocumentPath))
        {
            await DisplayAlertAsync("No receipt", "Settle a collection first, then print.", "OK");
            return;
        }

        // When the platform print attempt returns true, the share-sheet fallback is skipped; a
        // false result falls through to sharing the same file.
        if (await TryWinRtPrintAsync(vm.ReceiptDocumentPath))
            return;

        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = "Print or save receipt",
            File = new ShareFile(vm.ReceiptDocumentPath)
        });
    }

    private async void OnSendReceiptTapped(object? sender, EventArgs e)
    {
        if (BindingContext is not AdminStaffViewModel vm
            || string.IsNullOrWhiteSpace(vm.ReceiptDocumentPath))
        {
            await DisplayAlertAsync("No receipt", "Settle a collection first, then send.", "OK");
            return;
        }

        // The command runs only when CanExecute allows it, so a disabled send is silently ignored.
        if (vm.SendReceiptCommand.CanExecute(null))
            await vm.SendReceiptCommand.ExecuteAsync(null);
    }

    private async void OnSaveReceiptTapped(object? sender, EventArgs e)
    {
        if (BindingContext is not AdminStaffViewModel vm
            || string.IsNullOrWhiteSpace(vm.ReceiptDocumentPath))
        {
            await DisplayAlertAsync("No receipt", "Settle a collection first, then save.", "OK");
            return;
        }

        await Share.Default.RequestAsync(new ShareFileRequest
        {
            Title = "Save receipt",
            File = new ShareFile(vm.ReceiptDocumentPath)
        });
    }

    /// <summary>
    /// Row layout for a single collection entry.
    /// </summary>
    internal static DataTemplate CreateCollectionRowTemplate() => new(() =>
    {
        var shopName = new Label { FontAttributes = FontAttributes.Bold };
        shopName.SetBinding(Label.TextProperty, nameof(CollectionRow.ShopName), BindingMode.TwoWay);

        var amount = new Label { HorizontalOptions = LayoutOptions.End };
        amount.SetBinding(Label.TextProperty, nameof(CollectionRow.AmountLabel));
        amount.SetBinding(Label.TextColorProperty, nameof(CollectionRow.AmountColor));

        // The star column lets the shop name take the remaining width, while the amount keeps its
        // natural width at the right edge.
        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        header.Add(shopName, 0, 0);
        header.Add(amount, 1, 0);

        var subtitle = new Label();
        subtitle.SetBinding(Label.TextProperty, nameof(CollectionRow.Subtitle));

        var shortLine = new Label();
        shortLine.SetBinding(Label.TextProperty, nameof(CollectionRow.ShortLine));
        // Each optional line is hidden by its matching Has flag, so an empty line takes no space
        // in the stack.
        shortLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasShortLine));

        var outstandingLine = new Label();
        outstandingLine.SetBinding(Label.TextProperty, nameof(CollectionRow.OutstandingLine));
        outstandingLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasOutstandingLine));

        var voidLine = new Label();
        voidLine.SetBinding(Label.TextProperty, nameof(CollectionRow.VoidLine));
        voidLine.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.HasVoidLine));

        var settle = new Button { Text = "Settle" };
        // Resolves SettleCommand on the nearest ancestor whose binding context is an
        // AdminStaffViewModel, because the row's own context is the entry itself.
        settle.SetBinding(Button.CommandProperty, new Binding("SettleCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminStaffViewModel))));
        // The dot binding passes the whole row object as the parameter, so the command receives
        // the entry being settled.
        settle.SetBinding(Button.CommandParameterProperty, ".");
        // The button is hidden rather than disabled when the row cannot be settled.
        settle.SetBinding(VisualElement.IsVisibleProperty, nameof(CollectionRow.CanSettle));

        var row = new VerticalStackLayout
        {
            Padding = new Thickness(12, 8),
            Spacing = 2,
            Children = { header, subtitle, shortLine, outstandingLine, voidLine, settle }
        };

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        row.GestureRecognizers.Add(tap);

        return row;
    });

}
