// Stand-in for MAUI Controls: the plain properties of Page and ContentPage. Navigation, dialogs and the
// lifecycle are the app model's part of these partial classes (stubs/Maui/App).
namespace Microsoft.Maui.Controls;

public partial class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));

    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public Thickness Padding { get => (Thickness)GetValue(PaddingProperty)!; set => SetValue(PaddingProperty, value); }
}

public class TemplatedPage : Page { }

[ContentProperty(nameof(Content))]
public partial class ContentPage : TemplatedPage
{
    public static readonly BindableProperty ContentProperty = Props.Child<ContentPage>(nameof(Content), typeof(View));

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    internal override IEnumerable<Element> LogicalChildren() => Props.With(Content, base.LogicalChildren());
}
