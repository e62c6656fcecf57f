/*
 * Builds the order-correction page in code, binding controls by property name to the page's
 * BindingContext.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SalesPortal.MAUI.Field;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEditPage : ContentPage
{
    /// <summary>
    /// Needs an InvertBoolConverter entry in the application resources before this runs.
    /// </summary>
    private void InitializeComponent()
    {
        Title = "Correct order";
        this.SetDynamicResource(BackgroundColorProperty, "PageBg");

        var invertBool = (IValueConverter)Application.Current!.Resources["InvertBoolConverter"];

        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            }
        };

        // Header
        var header = new VerticalStackLayout { Padding = new Thickness(16, 12), Spacing = 3 };
        Grid.SetRow(header, 0);
        header.SetDynamicResource(BackgroundColorProperty, "HeaderBg");

        var referenceLabel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold };
        referenceLabel.SetBinding(Label.TextProperty, "Reference");
        referenceLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkTitle");
        header.Children.Add(referenceLabel);

        var shopLabel = new Label { FontSize = 13 };
        shopLabel.SetBinding(Label.TextProperty, "ShopName");
        shopLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkMuted");
        header.Children.Add(shopLabel);

        var statusWarningLabel = new Label { FontSize = 12, Margin = new Thickness(0, 6, 0, 0) };
        statusWarningLabel.SetBinding(Label.TextProperty, "StatusWarning");
        statusWarningLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkWarning");
        statusWarningLabel.SetBinding(IsVisibleProperty, "HasStatusWarning");
        header.Children.Add(statusWarningLabel);

        var messageLabel = new Label { FontSize = 12, Margin = new Thickness(0, 6, 0, 0) };
        messageLabel.SetBinding(Label.TextProperty, "Message");
        messageLabel.SetDynamicResource(Label.TextColorProperty, "OnDarkDanger");
        messageLabel.SetBinding(IsVisibleProperty, "HasMessage");
        header.Children.Add(messageLabel);

        root.Children.Add(header);

        // Body
        var scroll = new ScrollView();
        Grid.SetRow(scroll, 1);

        var body = new VerticalStackLayout { Padding = new Thickness(0, 0, 0, 12), Spacing = 0 };

        var linesView = new CollectionView();
        linesView.SetBinding(ItemsView.ItemsSourceProperty, "Lines");
        var emptyLabel = new Label
        {
            Text = "Every line has been removed. Add a product below, or go back and cancel the order instead.",
            FontSize = 13,
            Padding = new Thickness(24),
            HorizontalTextAlignment = TextAlignment.Center
        };
        emptyLabel.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        linesView.EmptyView = emptyLabel;
        linesView.ItemTemplate = new DataTemplate(CreateLineView);
        body.Children.Add(linesView);

        // Add a product
        var addFrame = new Frame
        {
            Margin = new Thickness(12, 14, 12, 0),
            Padding = new Thickness(14),
            CornerRadius = 10,
            HasShadow = false
        };
        addFrame.SetDynamicResource(BackgroundColorProperty, "Surface");
        addFrame.SetDynamicResource(Frame.BorderColorProperty, "Border");

        var addStack = new VerticalStackLayout { Spacing = 8 };

        var addTitle = new Label { Text = "Add a product", FontSize = 13, FontAttributes = FontAttributes.Bold };
        addTitle.SetDynamicResource(Label.TextColorProperty, "TextMuted");
        addStack.Children.Add(addTitle);

        var searchEntry = new Entry { Placeholder = "Search the catalogue", FontSize = 14 };
        searchEntry.SetBinding(Entry.TextProperty, "SearchText");
        searchEntry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        addStack.Children.Add(searchEntry);

        var productsView = new CollectionView { HeightRequest = 150 };
        productsView.SetBinding(ItemsView.ItemsSourceProperty, "FilteredProducts");
        productsView.SetBinding(IsVisibleProperty, new Binding("HasSelection", converter: invertBool));
        productsView.ItemTemplate = CreateProductItemTemplate();
        addStack.Children.Add(productsView);

        var selectionStack = new VerticalStackLayout { Spacing = 8 };
        selectionStack.SetBinding(IsVisibleProperty, "HasSelection");

        var selectionTitle = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
        selectionTitle.SetBinding(Label.TextProperty, "SelectionTitle");
        selectionTitle.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        selectionStack.Children.Add(selectionTitle);

        var variantPicker = new Picker();
        variantPicker.SetBinding(Picker.ItemsSourceProperty, "VariantOptions");
        variantPicker.ItemDisplayBinding = new Binding("Label");
        variantPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedVariantIndex");
        variantPicker.FontSize = 14;
        variantPicker.SetDynamicResource(BackgroundColorProperty, "PageBg");
        variantPicker.Title = "Pack";
        variantPicker.SetBinding(IsVisibleProperty, "HasVariantChoice");
        selectionStack.Children.Add(variantPicker);

        var entryGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var quantityStack = new VerticalStackLayout { Spacing = 2 };
        Grid.SetColumn(quantityStack, 0);
        var quantityCaption = new Label { FontSize = 11 };
        quantityCaption.SetBinding(Label.TextProperty, "NewQuantityCaption");
        quantityCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        quantityStack.Children.Add(quantityCaption);
        var quantityEntry = new Entry { Keyboard = Keyboard.Numeric, FontSize = 14 };
        quantityEntry.SetBinding(Entry.TextProperty, "NewQuantity");
        quantityEntry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        quantityStack.Children.Add(quantityEntry);
        entryGrid.Children.Add(quantityStack);

        var rateStack = new VerticalStackLayout { Spacing = 2 };
        Grid.SetColumn(rateStack, 1);
        var rateCaption = new Label { Text = "Rate", FontSize = 11 };
        rateCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        rateStack.Children.Add(rateCaption);
        var priceEntry = new Entry { Keyboard = Keyboard.Numeric, FontSize = 14 };
        priceEntry.SetBinding(Entry.TextProperty, "NewPrice");
        priceEntry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        rateStack.Children.Add(priceEntry);
        entryGrid.Children.Add(rateStack);

        var mrpStack = new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.End };
        Grid.SetColumn(mrpStack, 2);
        var mrpCaption = new Label { Text = "MRP", FontSize = 11 };
        mrpCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        mrpStack.Children.Add(mrpCaption);
        var mrpValue = new Label { FontSize = 14, VerticalOptions = LayoutOptions.Center, HeightRequest = 40 };
        mrpValue.SetBinding(Label.TextProperty, "MrpLabel");
        mrpValue.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        mrpStack.Children.Add(mrpValue);
        entryGrid.Children.Add(mrpStack);

        selectionStack.Children.Add(entryGrid);

        var addButton = new Button { Text = "Add to order", CornerRadius = 9, HeightRequest = 44, FontAttributes = FontAttributes.Bold };
        addButton.SetBinding(Button.CommandProperty, "AddLineCommand");
        addButton.SetDynamicResource(BackgroundColorProperty, "BrandBg");
        addButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        selectionStack.Children.Add(addButton);

        addStack.Children.Add(selectionStack);
        addFrame.Content = addStack;
        body.Children.Add(addFrame);

        // Delivery, notes and reason
        var detailsFrame = new Frame
        {
            Margin = new Thickness(12, 14, 12, 0),
            Padding = new Thickness(14),
            CornerRadius = 10,
            HasShadow = false
        };
        detailsFrame.SetDynamicResource(BackgroundColorProperty, "Surface");
        detailsFrame.SetDynamicResource(Frame.BorderColorProperty, "Border");

        var detailsStack = new VerticalStackLayout { Spacing = 8 };

        var deliveryGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        var deliveryCaption = new Label { Text = "Requested delivery date", FontSize = 12, VerticalOptions = LayoutOptions.Center };
        Grid.SetColumn(deliveryCaption, 0);
        deliveryCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        deliveryGrid.Children.Add(deliveryCaption);
        var deliverySwitch = new Switch();
        Grid.SetColumn(deliverySwitch, 1);
        deliverySwitch.SetBinding(Switch.IsToggledProperty, "HasDeliveryDate");
        deliveryGrid.Children.Add(deliverySwitch);
        detailsStack.Children.Add(deliveryGrid);

        var deliveryPicker = new DatePicker { FontSize = 14 };
        deliveryPicker.SetBinding(DatePicker.DateProperty, "DeliveryDate");
        deliveryPicker.SetBinding(IsVisibleProperty, "HasDeliveryDate");
        deliveryPicker.SetDynamicResource(BackgroundColorProperty, "PageBg");
        detailsStack.Children.Add(deliveryPicker);

        var notesStack = new VerticalStackLayout { Spacing = 2 };
        var notesCaption = new Label { Text = "Notes", FontSize = 11 };
        notesCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        notesStack.Children.Add(notesCaption);
        var notesEntry = new Entry { FontSize = 14, Placeholder = "Anything the office needs to know", MaxLength = 500 };
        notesEntry.SetBinding(Entry.TextProperty, "Notes");
        notesEntry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        notesStack.Children.Add(notesEntry);
        detailsStack.Children.Add(notesStack);

        var reasonStack = new VerticalStackLayout { Spacing = 2 };
        var reasonCaption = new Label { Text = "Why are you changing it? — optional", FontSize = 11 };
        reasonCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        reasonStack.Children.Add(reasonCaption);
        var reasonEntry = new Entry { FontSize = 14, Placeholder = "e.g. shopkeeper reduced to 2 cases", MaxLength = 500 };
        reasonEntry.SetBinding(Entry.TextProperty, "Reason");
        reasonEntry.SetDynamicResource(BackgroundColorProperty, "PageBg");
        reasonStack.Children.Add(reasonEntry);
        detailsStack.Children.Add(reasonStack);

        detailsFrame.Content = detailsStack;
        body.Children.Add(detailsFrame);

        scroll.Content = body;
        root.Children.Add(scroll);

        // Footer with totals
        var footer = new VerticalStackLayout { Padding = new Thickness(16, 12), Spacing = 3 };
        Grid.SetRow(footer, 2);
        footer.SetDynamicResource(BackgroundColorProperty, "Surface");

        var goodsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        var goodsCaption = new Label { Text = "Goods", FontSize = 12 };
        Grid.SetColumn(goodsCaption, 0);
        goodsCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        goodsGrid.Children.Add(goodsCaption);
        var goodsValue = new Label { FontSize = 12 };
        Grid.SetColumn(goodsValue, 1);
        goodsValue.SetBinding(Label.TextProperty, new Binding("SubTotal", stringFormat: "{0:N2}"));
        goodsValue.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        goodsGrid.Children.Add(goodsValue);
        footer.Children.Add(goodsGrid);

        var gstGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        gstGrid.SetBinding(IsVisibleProperty, "HasGst");
        var gstCaption = new Label { Text = "GST", FontSize = 12 };
        Grid.SetColumn(gstCaption, 0);
        gstCaption.SetDynamicResource(Label.TextColorProperty, "TextSubtle");
        gstGrid.Children.Add(gstCaption);
        var gstValue = new Label { FontSize = 12 };
        Grid.SetColumn(gstValue, 1);
        gstValue.SetBinding(Label.TextProperty, new Binding("GstTotal", stringFormat: "{0:N2}"));
        gstValue.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        gstGrid.Children.Add(gstValue);
        footer.Children.Add(gstGrid);

        var totalGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 4, 0, 0)
        };
        var totalCaption = new Label { Text = "New total", FontSize = 15, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(totalCaption, 0);
        totalCaption.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        totalGrid.Children.Add(totalCaption);
        var totalValue = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold };
        Grid.SetColumn(totalValue, 1);
        totalValue.SetBinding(Label.TextProperty, new Binding("GrandTotal", stringFormat: "{0:N2}"));
        totalValue.SetDynamicResource(Label.TextColorProperty, "TextPrimary");
        totalGrid.Children.Add(totalValue);
        footer.Children.Add(totalGrid);

        var saveButton = new Button { Text = "Save changes", Margin = new Thickness(0, 8, 0, 0) };
        saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
        saveButton.SetBinding(IsEnabledProperty, new Binding("IsBusy", converter: invertBool));
        saveButton.SetDynamicResource(BackgroundColorProperty, "BrandBg");
        saveButton.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        saveButton.CornerRadius = 9;
        saveButton.HeightRequest = 46;
        saveButton.FontAttributes = FontAttributes.Bold;
        footer.Children.Add(saveButton);

        root.Children.Add(footer);

        Content = root;
    }
}
