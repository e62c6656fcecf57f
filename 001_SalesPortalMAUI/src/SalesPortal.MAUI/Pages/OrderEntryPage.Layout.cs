/*
 * Builds the order-entry screen in code as one vertical stack, with every control bound to
 * properties and commands of OrderEntryViewModel through typed lambda bindings. The sections run
 * top to bottom: shop header, location check, prompts and warnings, product search, the
 * selected-product editor, order lines, delivery and notes, and totals. None of the bindings sets
 * an explicit source, except the product tap, so they resolve against the inherited
 * BindingContext, which the lambdas expect to be an OrderEntryViewModel.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEntryPage : ContentPage
{
    /// <summary>
    /// Creates new controls on every call and also assigns LineList, so a second call replaces the
    /// LineList reference with the new lines view.
    /// </summary>
    private View BuildOrderEntryLayout()
    {
        // Shop header
        var shopName = new Label { FontAttributes = FontAttributes.Bold };
        // With the null-conditional, a null Shop yields a null value, so the label shows no text
        // rather than failing.
        shopName.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.Shop?.ShopName);

        var shopSubtitle = new Label();
        shopSubtitle.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.Shop?.Subtitle);

        // Location check
        var geofencePanel = new VerticalStackLayout { Spacing = 4 };
        // Binding IsEnabled on the panel instead of on each button gates the location controls
        // together on CanCapture.
        geofencePanel.SetBinding(VisualElement.IsEnabledProperty, static (OrderEntryViewModel vm) => vm.CanCapture);

        var geofenceMessage = new Label();
        geofenceMessage.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.GeofenceMessage);

        var refreshGeofence = new Button { Text = "Refresh location" };
        refreshGeofence.SetBinding(Button.CommandProperty, static (OrderEntryViewModel vm) => vm.RefreshGeofenceCommand);

        var setShopLocationHint = new Label { Text = "This shop has no saved location." };
        // The hint and the set-location button share CanSetShopLocation, so they always appear and
        // hide as a pair.
        setShopLocationHint.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.CanSetShopLocation);

        var setShopLocation = new Button { Text = "Set shop location" };
        setShopLocation.SetBinding(Button.CommandProperty, static (OrderEntryViewModel vm) => vm.SetShopLocationCommand);
        setShopLocation.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.CanSetShopLocation);

        geofencePanel.Children.Add(geofenceMessage);
        geofencePanel.Children.Add(refreshGeofence);
        geofencePanel.Children.Add(setShopLocationHint);
        geofencePanel.Children.Add(setShopLocation);

        // Prompts and warnings
        var mandatoryPrompt = new Label();
        // The converter turns the prompt string into a bool, so the label is hidden whenever the
        // prompt is null or empty.
        mandatoryPrompt.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.MandatoryPrompt,
            converter: new IsStringNotNullOrEmptyConverter());
        mandatoryPrompt.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.MandatoryPrompt);

        var creditWarning = new Label();
        creditWarning.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.CreditWarning,
            converter: new IsStringNotNullOrEmptyConverter());
        creditWarning.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.CreditWarning);

        // Product search
        var search = new SearchBar { Placeholder = "Search products" };
        // TwoWay, so each edit in the search box is written back to SearchText; the list below
        // shows FilteredProducts.
        search.SetBinding(SearchBar.TextProperty, static (OrderEntryViewModel vm) => vm.SearchText, BindingMode.TwoWay);

        var products = new CollectionView
        {
            ItemTemplate = new DataTemplate(() =>
            {
                // Inside the item template the BindingContext is the product itself, so a plain
                // property path to Title is enough.
                var title = new Label();
                title.SetBinding(Label.TextProperty, nameof(CachedProduct.Title));
                var item = new ContentView { Padding = new Thickness(8), Content = title };
                var tap = new TapGestureRecognizer();
                // The item's own context is the product, which has no command, so
                // FindAncestorBindingContext walks up the visual tree to the nearest ancestor
                // whose BindingContext is an OrderEntryViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, static (OrderEntryViewModel vm) => vm.SelectProductCommand,
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderEntryViewModel)));
                // SelfPath binds to the item's whole BindingContext, so the tapped product is
                // passed as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(Binding.SelfPath));
                item.GestureRecognizers.Add(tap);
                return item;
            })
        };
        products.SetBinding(ItemsView.ItemsSourceProperty, static (OrderEntryViewModel vm) => vm.FilteredProducts);

        // Selected product
        var selectionPanel = new VerticalStackLayout { Spacing = 4 };
        selectionPanel.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.HasSelection);

        var selectionHeader = new VerticalStackLayout();
        // The header repeats the panel's HasSelection visibility and is hidden along with it.
        selectionHeader.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.HasSelection);

        var selectionTitle = new Label { FontAttributes = FontAttributes.Bold };
        selectionTitle.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.SelectionTitle);

        var selectionSubtitle = new Label();
        selectionSubtitle.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.SelectionSubtitle);

        selectionHeader.Children.Add(selectionTitle);
        selectionHeader.Children.Add(selectionSubtitle);

        var variantPicker = new Picker { Title = "Variant" };
        // Each VariantOption in the picker is shown by its Display text.
        variantPicker.ItemDisplayBinding = new Binding(nameof(VariantOption.Display));
        variantPicker.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.HasVariantChoice);
        variantPicker.SetBinding(Picker.ItemsSourceProperty, static (OrderEntryViewModel vm) => vm.VariantOptions);
        // TwoWay, so choosing a variant writes its index back; Picker uses -1 when nothing is
        // selected.
        variantPicker.SetBinding(Picker.SelectedIndexProperty, static (OrderEntryViewModel vm) => vm.SelectedVariantIndex, BindingMode.TwoWay);

        var mrpLabel = new Label();
        mrpLabel.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.MrpLabel);

        var unitLabel = new Label();
        unitLabel.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.UnitLabel);

        var offeredPrice = new Entry { Placeholder = "Price", Keyboard = Keyboard.Numeric };
        // The numeric keyboard only changes the on-screen keyboard; the text reaching OfferedPrice
        // is not otherwise restricted here.
        offeredPrice.SetBinding(Entry.TextProperty, static (OrderEntryViewModel vm) => vm.OfferedPrice, BindingMode.TwoWay);

        var quantityCaption = new Label();
        quantityCaption.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.QuantityCaption);

        var quantity = new Entry { Placeholder = "Quantity", Keyboard = Keyboard.Numeric };
        // Quantity is bound as text, so any parsing or validation of the typed value belongs to
        // QuantityText in the view model.
        quantity.SetBinding(Entry.TextProperty, static (OrderEntryViewModel vm) => vm.QuantityText, BindingMode.TwoWay);

        var addToOrder = new Button { Text = "Add to order" };
        addToOrder.SetBinding(Button.CommandProperty, static (OrderEntryViewModel vm) => vm.AddToOrderCommand);

        selectionPanel.Children.Add(selectionHeader);
        selectionPanel.Children.Add(variantPicker);
        selectionPanel.Children.Add(mrpLabel);
        selectionPanel.Children.Add(unitLabel);
        selectionPanel.Children.Add(offeredPrice);
        selectionPanel.Children.Add(quantityCaption);
        selectionPanel.Children.Add(quantity);
        selectionPanel.Children.Add(addToOrder);

        // Order lines
        var lines = LineList = new CollectionView { ItemTemplate = new DataTemplate(new LineItemTemplate { root = this }.LoadDataTemplate) };
        lines.SetBinding(ItemsView.ItemsSourceProperty, static (OrderEntryViewModel vm) => vm.Lines);

        var linesGst = new Label();
        // The GST total appears both under the lines and in the totals section, and each copy is
        // gated on HasGst.
        linesGst.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.HasGst);
        linesGst.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.GstTotal);

        var shopGst = new Label();
        // Hidden when ShopGstLabel is null or empty, using the same converter as the prompts.
        shopGst.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.ShopGstLabel,
            converter: new IsStringNotNullOrEmptyConverter());
        shopGst.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.ShopGstLabel);

        // Delivery and notes
        var deliveryDate = new DatePicker();
        // TwoWay, so the picked date is written back to DeliveryDate.
        deliveryDate.SetBinding(DatePicker.DateProperty, static (OrderEntryViewModel vm) => vm.DeliveryDate, BindingMode.TwoWay);

        // TextChanges lets the editor grow in height as more text is entered.
        var notes = new Editor { Placeholder = "Notes", AutoSize = EditorAutoSizeOption.TextChanges };
        notes.SetBinding(Editor.TextProperty, static (OrderEntryViewModel vm) => vm.Notes, BindingMode.TwoWay);

        // Totals
        var subTotal = new Label { FontAttributes = FontAttributes.Bold };
        subTotal.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.SubTotal);

        var totalGst = new Label();
        // Same HasGst and GstTotal bindings as linesGst, repeated beside the subtotal.
        totalGst.SetBinding(VisualElement.IsVisibleProperty, static (OrderEntryViewModel vm) => vm.HasGst);
        totalGst.SetBinding(Label.TextProperty, static (OrderEntryViewModel vm) => vm.GstTotal);

        var saveOrder = new Button { Text = "Save order" };
        saveOrder.SetBinding(Button.CommandProperty, static (OrderEntryViewModel vm) => vm.SaveOrderCommand);

        // The order of Children sets the top-to-bottom order on screen. The method returns the
        // finished stack and does not attach it to the page itself.
        return new VerticalStackLayout
        {
            Spacing = 8,
            Padding = new Thickness(12),
            Children =
            {
                shopName,
                shopSubtitle,
                geofencePanel,
                mandatoryPrompt,
                creditWarning,
                search,
                products,
                selectionPanel,
                lines,
                linesGst,
                shopGst,
                deliveryDate,
                notes,
                subTotal,
                totalGst,
                saveOrder
            }
        };
    }
}
