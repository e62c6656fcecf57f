/*
 * Builds the admin product edit form in code as one scrolling vertical stack: an error message, a
 * photo card, text and numeric fields, GST and sale toggles, a bound list of packs and Save/Cancel
 * buttons. Every value and command binds by string path to the page's binding context, so a
 * misspelt path is not a compile error and simply shows nothing. Colors are set as dynamic
 * resource keys, so theme dictionaries can swap them at runtime. Converters are looked up by key
 * in the application resources while the tree is built. Small static factories give labels,
 * entries and buttons a consistent look.
 */
using Microsoft.Maui.Controls.Shapes;
using SalesPortal.MAUI.ViewModels;

namespace SalesPortal.MAUI.Pages;

public partial class AdminProductEditPage : ContentPage
{
    /// <summary>
    /// Controls appear top to bottom in the order they are added to the form, and the form only
    /// reaches the screen when it is wrapped and assigned to Content at the end.
    /// </summary>
    private void InitializeComponent()
    {
        SetBinding(Page.TitleProperty, new Binding(nameof(AdminProductEditViewModel.Title)));
        SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBg");

        var form = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 12 };

        var message = Caption(null, 13, "Danger");
        message.SetBinding(Label.TextProperty, new Binding("Message"));
        message.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message", converter: Converter("StringToBool")));
        form.Children.Add(message);

        form.Children.Add(BuildPhotoCard());

        form.Children.Add(Caption("Name", 12, "TextSubtle"));
        form.Children.Add(Field("Name", "Required — what a salesperson searches for"));

        form.Children.Add(Caption("SKU — optional", 12, "TextSubtle"));
        form.Children.Add(Field("Sku"));

        form.Children.Add(Caption("Description — optional", 12, "TextSubtle"));
        var description = new Editor
        {
            FontSize = 15,
            HeightRequest = 80,
            AutoSize = EditorAutoSizeOption.TextChanges
        };
        description.SetBinding(Editor.TextProperty, new Binding("Description"));
        form.Children.Add(description);

        form.Children.Add(Caption("Default unit", 12, "TextSubtle"));
        form.Children.Add(Field("Unit", "Pc, sqft, nos…"));
        form.Children.Add(Caption("Used when a pack below has no unit of its own.", 11, "TextSubtle"));

        var unitSuggestions = new HorizontalStackLayout { Spacing = 6 };
        unitSuggestions.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("UnitSuggestions"));
        BindableLayout.SetItemTemplate(unitSuggestions, new DataTemplate(LoadUnitSuggestionTemplate));
        form.Children.Add(new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
            Content = unitSuggestions
        });

        var mrpCaption = Caption("MRP — the printed price, per unit, without GST", 12, "TextSubtle");
        mrpCaption.Margin = new Thickness(0, 6, 0, 0);
        form.Children.Add(mrpCaption);
        form.Children.Add(NumericField("MrpText", NumericBehavior(maxDecimalPlaces: 2)));

        form.Children.Add(Caption("Selling price — what the shop actually pays. Blank falls back to MRP.", 12, "TextSubtle"));
        form.Children.Add(NumericField("SellingPriceText", NumericBehavior(maxDecimalPlaces: 2)));

        form.Children.Add(Caption("Default discount % — optional", 12, "TextSubtle"));
        form.Children.Add(NumericField("DiscountPercentText", NumericBehavior(maxDecimalPlaces: 2, maximum: 100)));

        form.Children.Add(Caption("Units per case — optional, used by order entry", 12, "TextSubtle"));
        form.Children.Add(NumericField("CasePackSizeText", NumericBehavior(allowDecimal: false)));

        var hsnCaption = Caption("HSN code — optional", 12, "TextSubtle");
        hsnCaption.Margin = new Thickness(0, 6, 0, 0);
        form.Children.Add(hsnCaption);
        form.Children.Add(Field("HsnCode"));

        form.Children.Add(Caption("GST rate %", 12, "TextSubtle"));
        form.Children.Add(NumericField("GstRatePercentText", NumericBehavior(maxDecimalPlaces: 2, maximum: 100)));

        form.Children.Add(ToggleRow(
            "Charge GST",
            "Off means the line carries no GST whatever the rate above says.",
            "IsGstApplicable"));

        var divider = new BoxView { HeightRequest = 1, Margin = new Thickness(0, 8) };
        divider.SetDynamicResource(VisualElement.BackgroundColorProperty, "Border");
        form.Children.Add(divider);

        var packsTitle = Caption("Packs", 16, "TextPrimary");
        packsTitle.FontAttributes = FontAttributes.Bold;
        form.Children.Add(packsTitle);
        form.Children.Add(Caption(
            "How it ships. A salesperson picks a pack and gets its unit and price with it. Leave empty if the product is ordered as itself.",
            12,
            "TextSubtle"));

        var packs = new VerticalStackLayout { Spacing = 10 };
        packs.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Packs"));
        BindableLayout.SetItemTemplate(packs, CreatePackRowTemplate());
        form.Children.Add(packs);

        var noPacks = Caption("No packs. The product is ordered as itself, at the price above.", 12, "TextSubtle");
        noPacks.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasPacks", converter: Converter("InvertBoolConverter")));
        form.Children.Add(noPacks);

        form.Children.Add(OutlineButton("Add pack", "AddPackCommand", 13, 44, 10));

        var onSale = ToggleRow(
            "On sale",
            "Turn off to withdraw it. It keeps its history and stops being offered on new orders.",
            "IsActive");
        onSale.Margin = new Thickness(0, 8, 0, 0);
        form.Children.Add(onSale);

        var syncNote = Caption("A change reaches a salesperson's phone on its next sync.", 12, "OnDarkMuted");
        syncNote.Margin = new Thickness(0, 4, 0, 0);
        form.Children.Add(syncNote);

        form.Children.Add(BuildActions());

        Content = new ScrollView { Content = form };
    }

    /// <summary>
    /// Places a 92×92 thumbnail in the left column and the title, hint, pick buttons, remove button
    /// and photo error in the right column. The card is added near the top of the form, before the
    /// name field.
    /// </summary>
    private Frame BuildPhotoCard()
    {
        var image = new Image { Aspect = Aspect.AspectFill };
        image.SetBinding(Image.SourceProperty, new Binding("ImageSource"));
        // HasImage shows the image, and the same flag shows the "No photo" label through the
        // inverting converter, so the two swap places.
        image.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasImage"));

        var noPhoto = Caption("No photo", 11, "TextSubtle");
        noPhoto.HorizontalOptions = LayoutOptions.Center;
        noPhoto.VerticalOptions = LayoutOptions.Center;
        noPhoto.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasImage", converter: Converter("InvertBoolConverter")));

        var uploading = new ActivityIndicator
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        uploading.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsUploadingPhoto"));
        uploading.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsUploadingPhoto"));
        uploading.SetDynamicResource(ActivityIndicator.ColorProperty, "Brand");

        // With no row or column definitions, all three children share the one cell. Later children
        // draw over earlier ones, so the spinner sits on top of the image or the placeholder.
        var thumbnailContent = new Grid();
        thumbnailContent.Children.Add(image);
        thumbnailContent.Children.Add(noPhoto);
        thumbnailContent.Children.Add(uploading);

        // Clipping with a corner radius keeps the AspectFill image inside the rounded square
        // rather than spilling past its corners.
        var thumbnail = new Frame
        {
            WidthRequest = 92,
            HeightRequest = 92,
            Padding = new Thickness(0),
            CornerRadius = 10,
            IsClippedToBounds = true,
            HasShadow = false,
            Content = thumbnailContent
        };
        thumbnail.SetDynamicResource(VisualElement.BackgroundColorProperty, "SurfaceAlt");
        thumbnail.SetDynamicResource(Frame.BorderColorProperty, "Border");
        Grid.SetColumn(thumbnail, 0);

        var photoTitle = Caption("Photo", 14, "TextPrimary");
        photoTitle.FontAttributes = FontAttributes.Bold;

        var camera = OutlineButton("Camera", "TakePhotoCommand", 12, 38, 9);
        // Camera and Gallery both follow CanPickPhoto, so they are enabled and disabled together.
        camera.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanPickPhoto"));
        Grid.SetColumn(camera, 0);

        var gallery = OutlineButton("Gallery", "PickPhotoCommand", 12, 38, 9);
        gallery.SetBinding(VisualElement.IsEnabledProperty, new Binding("CanPickPhoto"));
        Grid.SetColumn(gallery, 1);

        // Two Star columns split the available width equally between the two pick buttons.
        var pickButtons = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 8
        };
        pickButtons.Children.Add(camera);
        pickButtons.Children.Add(gallery);

        var removePhoto = new Button
        {
            Text = "Remove photo",
            FontSize = 12,
            HeightRequest = 34,
            HorizontalOptions = LayoutOptions.Start,
            Padding = new Thickness(0, 0),
            BackgroundColor = Colors.Transparent
        };
        removePhoto.SetBinding(Button.CommandProperty, new Binding("RemovePhotoCommand"));
        removePhoto.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasImage"));
        removePhoto.SetDynamicResource(Button.TextColorProperty, "TextSubtle");

        var photoError = Caption(null, 11, "Danger");
        photoError.SetBinding(Label.TextProperty, new Binding("PhotoError"));
        photoError.SetBinding(VisualElement.IsVisibleProperty, new Binding("PhotoError", converter: Converter("StringToBool")));

        var details = new VerticalStackLayout { Spacing = 6, VerticalOptions = LayoutOptions.Center };
        details.Children.Add(photoTitle);
        details.Children.Add(Caption("Shown on the order screen. Optional — a product without one still orders.", 11, "TextSubtle"));
        details.Children.Add(pickButtons);
        details.Children.Add(removePhoto);
        details.Children.Add(photoError);
        Grid.SetColumn(details, 1);

        // The Auto column takes the thumbnail's requested width and the Star column gives the text
        // and buttons everything left over.
        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 12
        };
        layout.Children.Add(thumbnail);
        layout.Children.Add(details);

        var card = new Frame
        {
            Padding = new Thickness(12),
            CornerRadius = 12,
            HasShadow = false,
            Content = layout
        };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "Surface");
        card.SetDynamicResource(Frame.BorderColorProperty, "Border");
        return card;
    }

    /// <summary>
    /// Places Save and Cancel side by side at equal width, with Save in the left column.
    /// </summary>
    private Grid BuildActions()
    {
        var save = new Button { Text = "Save", CornerRadius = 10, HeightRequest = 48 };
        save.SetBinding(Button.CommandProperty, new Binding("SaveCommand"));
        // Save is disabled while IsBusy is true, which blocks a second tap during a save. Cancel
        // has no enabled binding, so it stays usable.
        save.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: Converter("InvertBoolConverter")));
        save.SetDynamicResource(VisualElement.BackgroundColorProperty, "HeaderBg");
        save.SetDynamicResource(Button.TextColorProperty, "OnDarkTitle");
        Grid.SetColumn(save, 0);

        var cancel = new Button
        {
            Text = "Cancel",
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1,
            CornerRadius = 10,
            HeightRequest = 48
        };
        cancel.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));
        cancel.SetDynamicResource(Button.TextColorProperty, "TextSubtle");
        cancel.SetDynamicResource(Button.BorderColorProperty, "BorderStrong");
        Grid.SetColumn(cancel, 1);

        var actions = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 10,
            Margin = new Thickness(0, 10, 0, 0)
        };
        actions.Children.Add(save);
        actions.Children.Add(cancel);
        return actions;
    }

    /// <summary>
    /// Builds a label-and-hint row with a Switch bound to the given path. The text takes the Star
    /// column and the switch sits in the Auto column at the right edge.
    /// </summary>
    private static Grid ToggleRow(string title, string hint, string path)
    {
        var text = new VerticalStackLayout();
        text.Children.Add(Caption(title, 15, "TextPrimary"));
        text.Children.Add(Caption(hint, 12, "TextSubtle"));
        Grid.SetColumn(text, 0);

        var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
        toggle.SetBinding(Switch.IsToggledProperty, new Binding(path));
        toggle.SetDynamicResource(Switch.OnColorProperty, "Success");
        Grid.SetColumn(toggle, 1);

        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        row.Children.Add(text);
        row.Children.Add(toggle);
        return row;
    }

    /// <summary>
    /// A null text gives an empty label. The message and photo error labels rely on this and bind
    /// their text afterwards.
    /// </summary>
    private static Label Caption(string? text, double fontSize, string colorKey)
    {
        var label = new Label { Text = text, FontSize = fontSize };
        label.SetDynamicResource(Label.TextColorProperty, colorKey);
        return label;
    }

    /// <summary>
    /// The placeholder is assigned only when one is given, so a plain field keeps the Entry
    /// default.
    /// </summary>
    private static Entry Field(string path, string? placeholder = null)
    {
        var entry = new Entry { FontSize = 15 };
        if (placeholder != null)
            entry.Placeholder = placeholder;
        entry.SetBinding(Entry.TextProperty, new Binding(path));
        return entry;
    }

    /// <summary>
    /// The numeric keyboard only changes which keys are offered. Filtering typed or pasted text is
    /// left to the behavior, and each field gets a fresh behavior instance from NumericBehavior.
    /// </summary>
    private static Entry NumericField(string path, NumericEntryBehavior behavior)
    {
        var entry = Field(path);
        entry.Keyboard = Keyboard.Numeric;
        entry.Behaviors.Add(behavior);
        return entry;
    }

    /// <summary>
    /// Only the arguments that are passed are written to the behavior; the rest keep its own
    /// defaults. For example, NumericBehavior(allowDecimal: false) for units per case sets
    /// AllowDecimal alone, while the discount field sets MaxDecimalPlaces to 2 and Maximum to 100.
    /// </summary>
    private static NumericEntryBehavior NumericBehavior(int? maxDecimalPlaces = null, double? maximum = null, bool? allowDecimal = null)
    {
        var behavior = new NumericEntryBehavior();
        if (maxDecimalPlaces.HasValue)
            behavior.SetValue(NumericEntryBehavior.MaxDecimalPlacesProperty, maxDecimalPlaces.Value);
        if (maximum.HasValue)
            behavior.SetValue(NumericEntryBehavior.MaximumProperty, maximum.Value);
        if (allowDecimal.HasValue)
            behavior.SetValue(NumericEntryBehavior.AllowDecimalProperty, allowDecimal.Value);
        return behavior;
    }

    private static Button OutlineButton(string text, string commandPath, double fontSize, double height, int cornerRadius)
    {
        var button = new Button
        {
            Text = text,
            FontSize = fontSize,
            HeightRequest = height,
            CornerRadius = cornerRadius,
            BackgroundColor = Colors.Transparent,
            BorderWidth = 1
        };
        button.SetBinding(Button.CommandProperty, new Binding(commandPath));
        button.SetDynamicResource(Button.TextColorProperty, "Brand");
        button.SetDynamicResource(Button.BorderColorProperty, "BrandTintStrong");
        return button;
    }

    /// <summary>A unit the admin can tap instead of typing it; it fills the default unit.</summary>
    private static object LoadUnitSuggestionTemplate()
    {
        // Each item is bound with "." for both its text and its command parameter, so the tapped
        // unit value itself is passed to the command.
        var chip = OutlineButton("", "UseUnitCommand", 12, 32, 16);
        chip.SetBinding(Button.TextProperty, new Binding("."));
        // The item's binding context is the unit, not the page model, so the command is rebound
        // through the nearest ancestor whose context is an AdminProductEditViewModel. This
        // replaces the plain path binding that OutlineButton set up.
        chip.SetBinding(Button.CommandProperty, new Binding("UseUnitCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AdminProductEditViewModel))));
        chip.SetBinding(Button.CommandParameterProperty, new Binding("."));
        return chip;
    }

    /// <summary>
    /// Resolves a converter by its resource key when the page is built. A missing key makes the
    /// resource lookup throw, and a resource that is not an IValueConverter fails the cast.
    /// </summary>
    private static IValueConverter Converter(string key) =>
        (IValueConverter)Application.Current!.Resources[key];
}
