/*
 * Builds the order editing screen in code, binding its controls by property name to an
 * OrderEditViewModel.
 */
using SalesPortal.MAUI.Services;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class OrderEditPage : ContentPage
{
    public OrderEditPage()
    {
        InitializeComponent();
        // The bindings made by name in InitializeComponent resolve against this context once it is
        // assigned.
        BindingContext = new OrderEditViewModel();
    }

    private void InitializeComponent()
    {
        var referenceLabel = new Label { FontAttributes = FontAttributes.Bold };
        referenceLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.Reference));

        var shopNameLabel = new Label();
        shopNameLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.ShopName));

        var statusWarningLabel = new Label();
        statusWarningLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.StatusWarning));
        statusWarningLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasStatusWarning));

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.Message));
        messageLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasMessage));

        var linesView = new CollectionView();
        linesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(OrderEditViewModel.Lines));

        var searchBar = new SearchBar();
        searchBar.SetBinding(SearchBar.TextProperty, nameof(OrderEditViewModel.SearchText));

        var productsView = new CollectionView { SelectionMode = SelectionMode.Single };
        productsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(OrderEditViewModel.FilteredProducts));
        productsView.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(OrderEditViewModel.SelectedProduct));

        var selectionSeparator = new BoxView { HeightRequest = 1 };
        selectionSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasSelection));

        var selectionTitleLabel = new Label { FontAttributes = FontAttributes.Bold };
        selectionTitleLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.SelectionTitle));

        var variantPicker = new Picker();
        variantPicker.SetBinding(Picker.ItemsSourceProperty, nameof(OrderEditViewModel.VariantOptions));
        variantPicker.SetBinding(Picker.SelectedIndexProperty, nameof(OrderEditViewModel.SelectedVariantIndex));
        variantPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasVariantChoice));

        var quantityCaptionLabel = new Label();
        quantityCaptionLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.NewQuantityCaption));

        var quantityEntry = new Entry { Keyboard = Keyboard.Numeric };
        quantityEntry.SetBinding(Entry.TextProperty, nameof(OrderEditViewModel.NewQuantity));

        var priceEntry = new Entry { Keyboard = Keyboard.Numeric };
        priceEntry.SetBinding(Entry.TextProperty, nameof(OrderEditViewModel.NewPrice));

        var mrpLabel = new Label();
        mrpLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.MrpLabel));

        var addLineButton = new Button { Text = "Add" };
        addLineButton.SetBinding(Button.CommandProperty, nameof(OrderEditViewModel.AddLineCommand));

        var selectionPanel = new VerticalStackLayout
        {
            Spacing = 6,
            Children =
            {
                selectionTitleLabel,
                variantPicker,
                quantityCaptionLabel,
                quantityEntry,
                priceEntry,
                mrpLabel,
                addLineButton
            }
        };
        selectionPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasSelection));

        var deliveryDateCheckBox = new CheckBox();
        deliveryDateCheckBox.SetBinding(CheckBox.IsCheckedProperty, nameof(OrderEditViewModel.HasDeliveryDate));

        var deliveryDatePicker = new DatePicker();
        deliveryDatePicker.SetBinding(DatePicker.DateProperty, nameof(OrderEditViewModel.DeliveryDate));
        deliveryDatePicker.SetBinding(VisualElement.IsEnabledProperty, nameof(OrderEditViewModel.HasDeliveryDate));

        var notesEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
        notesEditor.SetBinding(Editor.TextProperty, nameof(OrderEditViewModel.Notes));

        var reasonEntry = new Entry();
        reasonEntry.SetBinding(Entry.TextProperty, nameof(OrderEditViewModel.Reason));

        var subTotalLabel = new Label();
        subTotalLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.SubTotal));

        var gstTotalLabel = new Label();
        gstTotalLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(OrderEditViewModel.HasGst));
        gstTotalLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.GstTotal));

        var grandTotalLabel = new Label { FontAttributes = FontAttributes.Bold };
        grandTotalLabel.SetBinding(Label.TextProperty, nameof(OrderEditViewModel.GrandTotal));

        var saveButton = new Button { Text = "Save" };
        saveButton.SetBinding(Button.CommandProperty, nameof(OrderEditViewModel.SaveCommand));

        var busyIndicator = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(OrderEditViewModel.IsBusy));

        var layout = new VerticalStackLayout
        {
            Padding = 12,
            Spacing = 8,
            Children =
            {
                referenceLabel,
                shopNameLabel,
                statusWarningLabel,
                messageLabel,
                linesView,
                searchBar,
                productsView,
                selectionSeparator,
                selectionPanel,
                new HorizontalStackLayout { Children = { deliveryDateCheckBox, deliveryDatePicker } },
                notesEditor,
                reasonEntry,
                subTotalLabel,
                gstTotalLabel,
                grandTotalLabel,
                saveButton
            }
        };

        Content = new Grid
        {
            Children =
            {
                new ScrollView { Content = layout },
                busyIndicator
            }
        };
    }
}
