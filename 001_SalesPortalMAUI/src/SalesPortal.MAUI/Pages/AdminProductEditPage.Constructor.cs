/*
 * Connects the product edit page to its view model: the "id" query value is parsed into the view
 * model's ProductId, the first appearance runs LoadCommand, and a code-built template lays out
 * each pack row's fields. Row fields bind to PackRow properties, while each row's remove button
 * reaches back to the page's view model.
 */
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

[QueryProperty(nameof(ProductId), "id")]
public partial class AdminProductEditPage : ContentPage
{
    public string ProductId
    {
        set
        {
            // A value that does not parse as a long is ignored, leaving the view model's id as it
            // was; a parsed value is narrowed to int.
            if (long.TryParse(value, out var id))
            {
                _vm.ProductId = (int)id;
            }
        }
    }

    private readonly AdminProductEditViewModel _vm;

    public AdminProductEditPage(AdminProductEditViewModel viewModel)
    {
        InitializeComponent();
        _vm = viewModel;
        BindingContext = viewModel;
    }

    /// <summary>Loads once: coming back from the camera or gallery must not wipe what was typed.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded) return;
        _loaded = true;
        await _vm.LoadCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Stays true for the life of this page instance, so only a new page instance runs LoadCommand
    /// again.
    /// </summary>
    private bool _loaded;

    private async void OnViewModelClose()
    {
        // Pops only when another page sits below this one, so a root page is never popped.
        if (Navigation?.NavigationStack.Count > 1)
            await Navigation.PopAsync();
    }

    private static DataTemplate CreatePackRowTemplate() => new(() =>
    {
        var variantEntry = new Entry { Placeholder = "Variant" };
        variantEntry.SetBinding(Entry.TextProperty, nameof(PackRow.VariantLabel));

        var unitEntry = new Entry { Placeholder = "Unit" };
        unitEntry.SetBinding(Entry.TextProperty, nameof(PackRow.Unit));

        var mrpEntry = new Entry { Placeholder = "MRP", Keyboard = Keyboard.Numeric };
        mrpEntry.SetBinding(Entry.TextProperty, nameof(PackRow.MrpText));

        var sellingPriceEntry = new Entry { Placeholder = "Selling price", Keyboard = Keyboard.Numeric };
        sellingPriceEntry.SetBinding(Entry.TextProperty, nameof(PackRow.SellingPriceText));

        var skuEntry = new Entry { Placeholder = "SKU" };
        skuEntry.SetBinding(Entry.TextProperty, nameof(PackRow.Sku));

        var casePackEntry = new Entry { Placeholder = "Case pack size", Keyboard = Keyboard.Numeric };
        casePackEntry.SetBinding(Entry.TextProperty, nameof(PackRow.CasePackSizeText));

        var activeSwitch = new Switch();
        activeSwitch.SetBinding(Switch.IsToggledProperty, nameof(PackRow.IsActive));

        var removeButton = new Button { Text = "Remove" };
        // The row's binding context is its PackRow, so the command is found on the nearest
        // ancestor whose binding context is the edit view model.
        removeButton.SetBinding(Button.CommandProperty, new Binding(
            "RemovePackCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminProductEditViewModel))));
        // "." passes the row's own PackRow, telling RemovePackCommand which row to remove.
        removeButton.SetBinding(Button.CommandParameterProperty, ".");

        return new VerticalStackLayout
        {
            Spacing = 6,
            Children =
            {
                variantEntry,
                unitEntry,
                mrpEntry,
                sellingPriceEntry,
                skuEntry,
                casePackEntry,
                activeSwitch,
                removeButton
            }
        };
    });
}
