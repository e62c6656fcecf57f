// Stand-in for MAUI Controls: the controls the app's pages build (text, buttons, input fields, pickers,
// toggles, images, web view, gestures) and their event args. Each holds its state; user actions (tap, type,
// pick) are property sets or the Send* methods, which raise the same events and commands as on a phone.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Text controls share one property object per font or colour setting through TextElement, so
/// Label, Button, Span, InputView, Picker and DatePicker each read and write the same property.
/// Button tracks its command's CanExecuteChanged through CommandWatch, so IsEnabled follows
/// CanExecute. Picker keeps SelectedIndex, SelectedItem and its shown Items in step with one
/// another under a syncing flag.
/// </summary>
[Flags]
public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

public enum EditorAutoSizeOption { Disabled, TextChanges }

/// <summary>The font and colour properties the text controls share (one property each, as in MAUI).</summary>
internal static class TextElement
{
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(TextElement));
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(TextElement), -1d);
    public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(TextElement));
    public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(TextElement));
    public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(TextElement));
    public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(TextElement));
}

public abstract class Brush
{
    public static implicit operator Brush(Color color) => new SolidColorBrush(color);
}

public class SolidColorBrush : Brush
{
    public SolidColorBrush() { }
    public SolidColorBrush(Color color) => Color = color;
    public Color? Color { get; set; }
}

[ContentProperty(nameof(Text))]
public class Label : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
    public static readonly BindableProperty FormattedTextProperty = Props.Child<Label>(nameof(FormattedText), typeof(FormattedString));
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
    public static readonly BindableProperty FontFamilyProperty = TextElement.FontFamilyProperty;
    public static readonly BindableProperty HorizontalTextAlignmentProperty = TextElement.HorizontalTextAlignmentProperty;
    public static readonly BindableProperty VerticalTextAlignmentProperty = TextElement.VerticalTextAlignmentProperty;
    public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(nameof(LineBreakMode), typeof(LineBreakMode), typeof(Label), LineBreakMode.WordWrap);
    public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(Label), -1);
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Label));

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public FormattedString? FormattedText { get => (FormattedString?)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty)!; set => SetValue(HorizontalTextAlignmentProperty, value); }
    public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty)!; set => SetValue(VerticalTextAlignmentProperty, value); }
    public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty)!; set => SetValue(LineBreakModeProperty, value); }
    public int MaxLines { get => (int)GetValue(MaxLinesProperty)!; set => SetValue(MaxLinesProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }

    internal override IEnumerable<Element> LogicalChildren() => Props.With(FormattedText, base.LogicalChildren());
}

/// <summary>Text made of spans; reads as the spans' text joined.</summary>
[ContentProperty(nameof(Spans))]
public sealed class FormattedString : Element
{
    private readonly ObservableCollection<Span> spans;

    public FormattedString() => spans = ChildList<Span>();

    public IList<Span> Spans => spans;

    public override string ToString() => string.Concat(spans.Select(s => s.Text));

    internal override IEnumerable<Element> LogicalChildren() => spans;
}

[ContentProperty(nameof(Text))]
public sealed class Span : Element
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Span), "");
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
}

public class Button : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Button),
        propertyChanged: static (b, o, n) => ((Button)b).commandState.Watch(o, n));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Button),
        propertyChanged: static (b, _, _) => ((Button)b).RefreshIsEnabled());
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
    public static readonly BindableProperty FontFamilyProperty = TextElement.FontFamilyProperty;
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
    public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Button));
    public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Button), -1d);
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button));

    private readonly CommandWatch commandState;

    public Button() => commandState = new CommandWatch(RefreshIsEnabled);

    public event EventHandler? Clicked;

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public int CornerRadius { get => (int)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
    public Color? BorderColor { get => (Color?)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public double BorderWidth { get => (double)GetValue(BorderWidthProperty)!; set => SetValue(BorderWidthProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }

    protected override bool IsEnabledCore => Command?.CanExecute(CommandParameter) ?? true;

    /// <summary>A tap: raises Clicked and runs the command, if the button is enabled.</summary>
    public void SendClicked()
    {
        if (!IsEnabled)
            return;
        Clicked?.Invoke(this, EventArgs.Empty);
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}

/// <summary>Follows a command's CanExecuteChanged so a control's IsEnabled can follow it.</summary>
internal sealed class CommandWatch(Action changed)
{
    private readonly EventHandler handler = (_, _) => changed();

    public void Watch(object? oldCommand, object? newCommand)
    {
        if (oldCommand is ICommand old)
            old.CanExecuteChanged -= handler;
        if (newCommand is ICommand command)
            command.CanExecuteChanged += handler;
        changed();
    }
}

/// <summary>Base of the text-input controls.</summary>
public abstract class InputView : View
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputView), null,
        BindingMode.TwoWay, propertyChanged: static (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string?)o, (string?)n)));
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(InputView));
    public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(InputView));
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
    public static readonly BindableProperty FontFamilyProperty = TextElement.FontFamilyProperty;
    public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(InputView), int.MaxValue);
    public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputView), Keyboard.Default);
    public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(InputView));

    public event EventHandler<TextChangedEventArgs>? TextChanged;

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string? Placeholder { get => (string?)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public Color? PlaceholderColor { get => (Color?)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public string? FontFamily { get => (string?)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
    public int MaxLength { get => (int)GetValue(MaxLengthProperty)!; set => SetValue(MaxLengthProperty, value); }
    public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty)!; set => SetValue(KeyboardProperty, value); }
    public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty)!; set => SetValue(IsReadOnlyProperty, value); }
}

public class Entry : InputView
{
    public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(Entry));
    public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(Entry));
    public static readonly BindableProperty ReturnCommandProperty = BindableProperty.Create(nameof(ReturnCommand), typeof(ICommand), typeof(Entry));
    public static readonly BindableProperty ReturnCommandParameterProperty = BindableProperty.Create(nameof(ReturnCommandParameter), typeof(object), typeof(Entry));
    public static readonly BindableProperty ClearButtonVisibilityProperty = BindableProperty.Create(nameof(ClearButtonVisibility), typeof(ClearButtonVisibility), typeof(Entry));
    public static readonly BindableProperty HorizontalTextAlignmentProperty = TextElement.HorizontalTextAlignmentProperty;

    public event EventHandler? Completed;

    public bool IsPassword { get => (bool)GetValue(IsPasswordProperty)!; set => SetValue(IsPasswordProperty, value); }
    public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty)!; set => SetValue(ReturnTypeProperty, value); }
    public ICommand? ReturnCommand { get => (ICommand?)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
    public object? ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
    public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty)!; set => SetValue(ClearButtonVisibilityProperty, value); }
    public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty)!; set => SetValue(HorizontalTextAlignmentProperty, value); }

    /// <summary>The return key: raises Completed and runs ReturnCommand.</summary>
    public void SendCompleted()
    {
        if (!IsEnabled)
            return;
        Completed?.Invoke(this, EventArgs.Empty);
        if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true)
            ReturnCommand.Execute(ReturnCommandParameter);
    }
}

public class Editor : InputView
{
    public static readonly BindableProperty AutoSizeProperty = BindableProperty.Create(nameof(AutoSize), typeof(EditorAutoSizeOption), typeof(Editor));

    public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty)!; set => SetValue(AutoSizeProperty, value); }
}

public class SearchBar : InputView
{
    public static readonly BindableProperty SearchCommandProperty = BindableProperty.Create(nameof(SearchCommand), typeof(ICommand), typeof(SearchBar));
    public static readonly BindableProperty SearchCommandParameterProperty = BindableProperty.Create(nameof(SearchCommandParameter), typeof(object), typeof(SearchBar));

    public event EventHandler? SearchButtonPressed;

    public ICommand? SearchCommand { get => (ICommand?)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
    public object? SearchCommandParameter { get => GetValue(SearchCommandParameterProperty); set => SetValue(SearchCommandParameterProperty, value); }

    /// <summary>The search key: raises SearchButtonPressed and runs SearchCommand.</summary>
    public void OnSearchButtonPressed()
    {
        // Here the event is raised before the command runs, and it is raised even when CanExecute
        // is false. MAUI instead returns without doing anything when a command is set but cannot
        // run; otherwise it runs the command and then raises SearchButtonPressed.
        SearchButtonPressed?.Invoke(this, EventArgs.Empty);
        if (SearchCommand?.CanExecute(SearchCommandParameter) == true)
            SearchCommand.Execute(SearchCommandParameter);
    }
}

/// <summary>A drop-down list. SelectedIndex and SelectedItem follow each other and the items as they change.</summary>
public class Picker : View
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Picker));
    public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(Picker));
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker),
        propertyChanged: static (b, o, n) => ((Picker)b).OnItemsSourceChanged(o, n));
    public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1,
        BindingMode.TwoWay, propertyChanged: static (b, _, _) => ((Picker)b).OnSelectedIndexChanged());
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null,
        BindingMode.TwoWay, propertyChanged: static (b, _, _) => ((Picker)b).OnSelectedItemChanged());

    private readonly ObservableCollection<string> items = [];
    private BindingBase? itemDisplayBinding;
    private bool syncing;

    public Picker() => items.CollectionChanged += (_, _) => Resync();

    public event EventHandler? SelectedIndexChanged;

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Color? TitleColor { get => (Color?)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }
    public IList? ItemsSource { get => (IList?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty)!; set => SetValue(SelectedIndexProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    /// <summary>The text shown for each item (its path read on the item); the item's ToString() without one.</summary>
    public BindingBase? ItemDisplayBinding
    {
        get => itemDisplayBinding;
        set
        {
            itemDisplayBinding = value;
            OnItemsSourceChanged(ItemsSource, ItemsSource);
        }
    }

    /// <summary>The text of each choice, as shown.</summary>
    public IList<string> Items => items;

    private IList Choices => ItemsSource ?? items;

    private void OnItemsSourceChanged(object? oldValue, object? newValue)
    {
        if (oldValue is INotifyCollectionChanged old)
            old.CollectionChanged -= OnSourceCollectionChanged;
        if (newValue is INotifyCollectionChanged source)
            source.CollectionChanged += OnSourceCollectionChanged;
        OnSourceCollectionChanged(null, null);
    }

    private void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        if (ItemsSource is null)
            return;
        syncing = true;
        items.Clear();
        foreach (var item in ItemsSource)
            items.Add(itemDisplayBinding?.EvaluateOn(item)?.ToString() ?? item?.ToString() ?? "");
        syncing = false;
        Resync();
    }

    // New choices: keep the selected item if it is still there, else take the item at the selected index.
    private void Resync()
    {
        if (syncing)
            return;
        var index = SelectedItem is null ? -1 : Choices.IndexOf(SelectedItem);
        if (index >= 0)
            Sync(() => SelectedIndex = index);
        else
            OnSelectedIndexChanged(raise: false);
    }

    private void OnSelectedIndexChanged(bool raise = true)
    {
        var index = SelectedIndex;
        // An index past the end waits for the items to arrive.
        if (index < Choices.Count)
            Sync(() => SelectedItem = index >= 0 ? Choices[index] : null);
        if (raise)
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnSelectedItemChanged()
    {
        var index = SelectedItem is null ? -1 : Choices.IndexOf(SelectedItem);
        if (index >= 0 || SelectedItem is null)
            Sync(() => SelectedIndex = index);
    }

    private void Sync(Action update)
    {
        if (syncing)
            return;
        syncing = true;
        try
        {
            update();
        }
        finally
        {
            syncing = false;
        }
    }
}

public class Switch : View
{
    public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false,
        BindingMode.TwoWay, propertyChanged: static (b, _, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
    public static readonly BindableProperty OnColorProperty = BindableProperty.Create(nameof(OnColor), typeof(Color), typeof(Switch));
    public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create(nameof(ThumbColor), typeof(Color), typeof(Switch));

    public event EventHandler<ToggledEventArgs>? Toggled;

    public bool IsToggled { get => (bool)GetValue(IsToggledProperty)!; set => SetValue(IsToggledProperty, value); }
    public Color? OnColor { get => (Color?)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
    public Color? ThumbColor { get => (Color?)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
}

public class CheckBox : View
{
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false,
        BindingMode.TwoWay, propertyChanged: static (b, _, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox));

    public event EventHandler<CheckedChangedEventArgs>? CheckedChanged;

    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty)!; set => SetValue(IsCheckedProperty, value); }
    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class DatePicker : View
{
    public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(DatePicker), null,
        BindingMode.TwoWay, propertyChanged: static (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime?)o, (DateTime?)n)),
        coerceValue: static (b, v) => ((DatePicker)b).Clamp((DateTime?)v)!, defaultValueCreator: static _ => DateTime.Today);
    public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime?), typeof(DatePicker), new DateTime(1900, 1, 1));
    public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime?), typeof(DatePicker), new DateTime(2100, 12, 31));
    public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(string), typeof(DatePicker), "d");
    public static readonly BindableProperty TextColorProperty = TextElement.TextColorProperty;
    public static readonly BindableProperty FontSizeProperty = TextElement.FontSizeProperty;
    public static readonly BindableProperty FontAttributesProperty = TextElement.FontAttributesProperty;

    public event EventHandler<DateChangedEventArgs>? DateSelected;

    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
    public DateTime? MinimumDate { get => (DateTime?)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }
    public DateTime? MaximumDate { get => (DateTime?)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }
    public string? Format { get => (string?)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
    public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double FontSize { get => (double)GetValue(FontSizeProperty)!; set => SetValue(FontSizeProperty, value); }
    public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty)!; set => SetValue(FontAttributesProperty, value); }

    private DateTime? Clamp(DateTime? date) =>
        date is not { } d ? null : MinimumDate is { } min && d < min ? min : MaximumDate is { } max && d > max ? max : d;
}

public class ActivityIndicator : View
{
    public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator));
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ActivityIndicator));

    public bool IsRunning { get => (bool)GetValue(IsRunningProperty)!; set => SetValue(IsRunningProperty, value); }
    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
}

public class BoxView : View
{
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(BoxView));
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView));

    public Color? Color { get => (Color?)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty)!; set => SetValue(CornerRadiusProperty, value); }
}

public class Image : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
    public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image));

    public ImageSource? Source { get => (ImageSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    public Aspect Aspect { get => (Aspect)GetValue(AspectProperty)!; set => SetValue(AspectProperty, value); }
}

/// <summary>Where an image comes from: a file name, a stream or a web address.</summary>
public abstract class ImageSource : Element
{
    public static ImageSource FromFile(string file) => new FileImageSource { File = file };
    public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
    public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

    public static implicit operator ImageSource(string source) =>
        Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" ? FromUri(uri) : FromFile(source);

    public static implicit operator ImageSource(Uri uri) => FromUri(uri);
}

public sealed class FileImageSource : ImageSource
{
    public string? File { get; set; }
    public override string ToString() => $"File: {File}";
}

public sealed class StreamImageSource : ImageSource
{
    public Func<CancellationToken, Task<Stream>>? Stream { get; set; }
}

public sealed class UriImageSource : ImageSource
{
    public Uri? Uri { get; set; }
    public override string ToString() => $"Uri: {Uri}";
}

public abstract class WebViewSource : BindableObject
{
    public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
}

public class HtmlWebViewSource : WebViewSource
{
    public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource));
    public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource));

    public string? Html { get => (string?)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
    public string? BaseUrl { get => (string?)GetValue(BaseUrlProperty); set => SetValue(BaseUrlProperty, value); }
}

public class UrlWebViewSource : WebViewSource
{
    public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource));

    public string? Url { get => (string?)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
}

/// <summary>Holds its source (the maps are HTML the view models build); nothing is rendered or run.</summary>
public class WebView : View, IWebView
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
        propertyChanged: static (b, _, n) => ((WebViewSource?)n)?.InheritBindingContext(b.BindingContext));

    internal readonly List<string> Scripts = [];

    public event EventHandler<WebNavigatingEventArgs>? Navigating;
    public event EventHandler<WebNavigatedEventArgs>? Navigated;

    public WebViewSource? Source { get => (WebViewSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

    /// <summary>Records the script; there is no page to run it in, so the answer is null.</summary>
    public Task<string?> EvaluateJavaScriptAsync(string script)
    {
        Scripts.Add(script);
        return Task.FromResult<string?>(null);
    }

    /// <summary>The page asked to go somewhere (a link, an app:// callback): handlers may cancel.</summary>
    public void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);

    public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);

    internal override void ContextChanged()
    {
        base.ContextChanged();
        Source?.InheritBindingContext(BindingContext);
    }
}

public interface IGestureRecognizer { }

public class GestureRecognizer : Element, IGestureRecognizer { }

public sealed class TapGestureRecognizer : GestureRecognizer
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer));
    public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

    public event EventHandler<TappedEventArgs>? Tapped;

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty)!; set => SetValue(NumberOfTapsRequiredProperty, value); }

    /// <summary>A tap on <paramref name="sender"/>: runs the command and raises Tapped.</summary>
    internal void SendTapped(View sender)
    {
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
        Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
    }
}

public static class ToolTipProperties
{
    public static readonly BindableProperty TextProperty = BindableProperty.CreateAttached("Text", typeof(object), typeof(ToolTipProperties));

    public static object? GetText(BindableObject bindable) => bindable.GetValue(TextProperty);
    public static void SetText(BindableObject bindable, object? value) => bindable.SetValue(TextProperty, value);
}

public static class SemanticProperties
{
    public static readonly BindableProperty DescriptionProperty = BindableProperty.CreateAttached("Description", typeof(string), typeof(SemanticProperties));

    public static string? GetDescription(BindableObject bindable) => (string?)bindable.GetValue(DescriptionProperty);
    public static void SetDescription(BindableObject bindable, string? value) => bindable.SetValue(DescriptionProperty, value);
}

public sealed class TextChangedEventArgs(string? oldTextValue, string? newTextValue) : EventArgs
{
    public string? OldTextValue { get; } = oldTextValue;
    public string? NewTextValue { get; } = newTextValue;
}

public sealed class ToggledEventArgs(bool value) : EventArgs
{
    public bool Value { get; } = value;
}

public sealed class CheckedChangedEventArgs(bool value) : EventArgs
{
    public bool Value { get; } = value;
}

public sealed class DateChangedEventArgs(DateTime? oldDate, DateTime? newDate) : EventArgs
{
    public DateTime? OldDate { get; } = oldDate;
    public DateTime? NewDate { get; } = newDate;
}

public sealed class TappedEventArgs(object? parameter) : EventArgs
{
    public object? Parameter { get; } = parameter;
}

public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }

public class WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource? source, string url) : EventArgs
{
    public WebNavigationEvent NavigationEvent { get; } = navigationEvent;
    public WebViewSource? Source { get; } = source;
    public string Url { get; } = url;
}

public sealed class WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource? source, string url)
    : WebNavigationEventArgs(navigationEvent, source, url)
{
    public bool Cancel { get; set; }
}

public sealed class WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource? source, string url, WebNavigationResult result)
    : WebNavigationEventArgs(navigationEvent, source, url)
{
    public WebNavigationResult Result { get; } = result;
}
