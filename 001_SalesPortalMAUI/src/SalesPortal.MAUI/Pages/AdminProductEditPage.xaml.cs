/*
 * Builds the product edit form in code, binding each control to view-model properties by name.
 */
using CommunityToolkit.Maui.Converters;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminProductEditPage : ContentPage
{
    public AdminProductEditPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Bindings resolve against BindingContext, which this page never assigns itself.
    /// </summary>
    private void InitializeComponent()
    {
        this.SetBinding(TitleProperty, nameof(AdminProductEditViewModel.Title));

        var messageLabel = new Label();
        messageLabel.SetBinding(Label.TextProperty, nameof(AdminProductEditViewModel.Message));
        messageLabel.SetBinding(IsVisibleProperty, new Binding(nameof(AdminProductEditViewModel.Message), converter: new IsStringNotNullOrEmptyConverter()));

        var productImage = new Image { HeightRequest = 200, Aspect = Aspect.AspectFit };
        productImage.SetBinding(Image.SourceProperty, nameof(AdminProductEditViewModel.ImageSource));
        productImage.SetBinding(IsVisibleProperty, nameof(AdminProductEditViewModel.HasImage));

        var noImageLabel = new Label { Text = "No photo", HorizontalOptions = LayoutOptions.Center };
        noImageLabel.SetBinding(IsVisibleProperty, new Binding(nameof(AdminProductEditViewModel.HasImage), converter: new InvertedBoolConverter()));

        var uploadIndicator = new ActivityIndicator();
        uploadIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AdminProductEditViewModel.IsUploadingPhoto));
        uploadIndicator.SetBinding(IsVisibleProperty, nameof(AdminProductEditViewModel.IsUploadingPhoto));

        var takePhotoButton = new Button { Text = "Take photo" };
        takePhotoButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.TakePhotoCommand));
        takePhotoButton.SetBinding(IsEnabledProperty, nameof(AdminProductEditViewModel.CanPickPhoto));

        var pickPhotoButton = new Button { Text = "Pick photo" };
        pickPhotoButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.PickPhotoCommand));
        pickPhotoButton.SetBinding(IsEnabledProperty, nameof(AdminProductEditViewModel.CanPickPhoto));

        var removePhotoButton = new Button { Text = "Remove photo" };
        removePhotoButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.RemovePhotoCommand));
        removePhotoButton.SetBinding(IsVisibleProperty, nameof(AdminProductEditViewModel.HasImage));

        var photoErrorLabel = new Label { TextColor = Colors.Red };
        photoErrorLabel.SetBinding(Label.TextProperty, nameof(AdminProductEditViewModel.PhotoError));
        photoErrorLabel.SetBinding(IsVisibleProperty, new Binding(nameof(AdminProductEditViewModel.PhotoError), converter: new IsStringNotNullOrEmptyConverter()));

        var nameEntry = new Entry { Placeholder = "Name" };
        nameEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.Name));

        var skuEntry = new Entry { Placeholder = "SKU" };
        skuEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.Sku));

        var descriptionEditor = new Editor { Placeholder = "Description", AutoSize = EditorAutoSizeOption.TextChanges };
        descriptionEditor.SetBinding(Editor.TextProperty, nameof(AdminProductEditViewModel.Description));

        var unitPicker = new Picker { Title = "Unit" };
        unitPicker.SetBinding(Picker.SelectedItemProperty, nameof(AdminProductEditViewModel.Unit));
        unitPicker.SetBinding(Picker.ItemsSourceProperty, nameof(AdminProductEditViewModel.UnitSuggestions));

        var mrpEntry = new Entry { Placeholder = "MRP", Keyboard = Keyboard.Numeric };
        mrpEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.MrpText));

        var sellingPriceEntry = new Entry { Placeholder = "Selling price", Keyboard = Keyboard.Numeric };
        sellingPriceEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.SellingPriceText));

        var discountEntry = new Entry { Placeholder = "Discount %", Keyboard = Keyboard.Numeric };
        discountEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.DiscountPercentText));

        var casePackEntry = new Entry { Placeholder = "Case pack size", Keyboard = Keyboard.Numeric };
        casePackEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.CasePackSizeText));

        var hsnEntry = new Entry { Placeholder = "HSN code" };
        hsnEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.HsnCode));

        var gstRateEntry = new Entry { Placeholder = "GST rate %", Keyboard = Keyboard.Numeric };
        gstRateEntry.SetBinding(Entry.TextProperty, nameof(AdminProductEditViewModel.GstRatePercentText));

        var gstSwitch = new Switch();
        gstSwitch.SetBinding(Switch.IsToggledProperty, nameof(AdminProductEditViewModel.IsGstApplicable));

        var packsView = new CollectionView();
        packsView.SetBinding(ItemsView.ItemsSourceProperty, nameof(AdminProductEditViewModel.Packs));
        packsView.SetBinding(IsVisibleProperty, nameof(AdminProductEditViewModel.HasPacks));

        var addPackButton = new Button { Text = "Add pack" };
        addPackButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.AddPackCommand));

        var activeSwitch = new Switch();
        activeSwitch.SetBinding(Switch.IsToggledProperty, nameof(AdminProductEditViewModel.IsActive));

        var saveButton = new Button { Text = "Save" };
        saveButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.SaveCommand));

        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(AdminProductEditViewModel.IsBusy));

        var cancelButton = new Button { Text = "Cancel" };
        cancelButton.SetBinding(Button.CommandProperty, nameof(AdminProductEditViewModel.CancelCommand));

        var layout = new VerticalStackLayout
        {
            Padding = 16,
            Spacing = 8,
            Children =
            {
                messageLabel,
                productImage,
                noImageLabel,
                uploadIndicator,
                new HorizontalStackLayout { Spacing = 8, Children = { takePhotoButton, pickPhotoButton, removePhotoButton } },
                photoErrorLabel,
                nameEntry,
                skuEntry,
                descriptionEditor,
                unitPicker,
                mrpEntry,
                sellingPriceEntry,
                discountEntry,
                casePackEntry,
                hsnEntry,
                gstRateEntry,
                new HorizontalStackLayout { Spacing = 8, Children = { new Label { Text = "GST applicable", VerticalOptions = LayoutOptions.Center }, gstSwitch } },
                new Label { Text = "Packs" },
                packsView,
                addPackButton,
                new HorizontalStackLayout { Spacing = 8, Children = { new Label { Text = "Active", VerticalOptions = LayoutOptions.Center }, activeSwitch } },
                saveButton,
                busyIndicator,
                cancelButton
            }
        };

        Content = new ScrollView { Content = layout };
    }
}
