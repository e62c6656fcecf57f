namespace SalesPortal.MAUI.Views;

/// <summary>
/// The dark heading block a list page opens with (the same look as the pages' own headers): a small kicker
/// line, the title, and a muted subtitle. The page's XAML sets the three texts.
/// </summary>
public class SectionHero : ContentView
{
    public static readonly BindableProperty KickerProperty = BindableProperty.Create(nameof(Kicker), typeof(string), typeof(SectionHero));
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SectionHero));
    public static readonly BindableProperty SubtitleProperty = BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(SectionHero));

    public SectionHero()
    {
        var title = Line(TitleProperty, 20, "OnDarkTitle");
        title.FontAttributes = FontAttributes.Bold;
        Content = new VerticalStackLayout
        {
            Padding = new Thickness(16, 12),
            Spacing = 2,
            Children = { Line(KickerProperty, 12, "OnDarkMuted"), title, Line(SubtitleProperty, 13, "OnDarkAccent") },
        };
        SetDynamicResource(BackgroundColorProperty, "HeaderBg");
    }

    public string? Kicker { get => (string?)GetValue(KickerProperty); set => SetValue(KickerProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? Subtitle { get => (string?)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }

    private Label Line(BindableProperty text, double fontSize, string colourKey)
    {
        var label = new Label { FontSize = fontSize };
        label.SetBinding(Label.TextProperty, new Binding(text.PropertyName, source: this));
        label.SetDynamicResource(Label.TextColorProperty, colourKey);
        return label;
    }
}
