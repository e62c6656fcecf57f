// Stand-in for MAUI Core (Microsoft.Maui, .Handlers, .Layouts): the layout structs and enums the app's pages
// set, and the handler types its map hook names. Nothing is measured or drawn headless, so these only hold
// values.
namespace Microsoft.Maui;

/// <summary>Space around or inside a view; a number alone means the same on every side.</summary>
public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
{
    public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
    public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
    public static Thickness Zero => default;
    public static implicit operator Thickness(double uniformSize) => new(uniformSize);
}

public enum GridUnitType { Absolute, Star, Auto }

/// <summary>A grid row height or column width: points, a share of the rest (*), or the content's size.</summary>
public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
{
    public GridLength(double value) : this(value, GridUnitType.Absolute) { }
    public static GridLength Auto => new(1, GridUnitType.Auto);
    public static GridLength Star => new(1, GridUnitType.Star);
    public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
    public bool IsAuto => GridUnitType == GridUnitType.Auto;
    public bool IsStar => GridUnitType == GridUnitType.Star;
    public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
}

public readonly record struct CornerRadius(double TopLeft, double TopRight, double BottomLeft, double BottomRight)
{
    public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
    public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
}

/// <summary>Which soft keyboard a text field asks for; the device shows its name.</summary>
public class Keyboard
{
    private readonly string name;
    private Keyboard(string name) => this.name = name;
    public static Keyboard Default { get; } = new(nameof(Default));
    public static Keyboard Plain { get; } = new(nameof(Plain));
    public static Keyboard Chat { get; } = new(nameof(Chat));
    public static Keyboard Email { get; } = new(nameof(Email));
    public static Keyboard Numeric { get; } = new(nameof(Numeric));
    public static Keyboard Telephone { get; } = new(nameof(Telephone));
    public static Keyboard Text { get; } = new(nameof(Text));
    public static Keyboard Url { get; } = new(nameof(Url));
    public override string ToString() => name;
}

public enum TextAlignment { Start, Center, End, Justify }
public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
public enum Aspect { AspectFit, AspectFill, Fill, Center }
public enum ReturnType { Default, Done, Go, Next, Search, Send }
public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
public enum ScrollBarVisibility { Default, Always, Never }
public enum ClearButtonVisibility { Never, WhileEditing }
public enum WebNavigationResult { Success, Cancel, Timeout, Failure }

/// <summary>Anything that can sit in a layout's Children.</summary>
public interface IView { }

public interface IWebView : IView { }

/// <summary>The platform side of an element. Headless there is none: Handler stays null.</summary>
public interface IElementHandler
{
    object? PlatformView { get; }
}

public interface IViewHandler : IElementHandler { }

public interface IWebViewHandler : IViewHandler { }

public interface IPropertyMapper<out TVirtualView, out TViewHandler>
    where TVirtualView : IView where TViewHandler : IViewHandler
{
    void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method);
}

/// <summary>Keeps the mappings the app appends; headless no handler ever runs them.</summary>
public sealed class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler>
    where TVirtualView : IView where TViewHandler : IViewHandler
{
    private readonly Dictionary<string, Action<TViewHandler, TVirtualView>> mappings = [];

    public void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method) =>
        mappings[key] = mappings.TryGetValue(key, out var before) ? before + method : method;

    public IEnumerable<string> GetKeys() => mappings.Keys;
}
