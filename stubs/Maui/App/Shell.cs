// Stand-in for MAUI: Shell (Microsoft.Maui.Controls): its items, current item and page, flyout, attached
// properties, and the back button. Route navigation (GoToAsync) is in ShellNavigation.cs.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Items))]
public partial class Shell : Page
{
    public static readonly BindableProperty NavBarIsVisibleProperty =
        BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);

    public static readonly BindableProperty FlyoutItemIsVisibleProperty =
        BindableProperty.CreateAttached("FlyoutItemIsVisible", typeof(bool), typeof(Shell), true);

    public static readonly BindableProperty TabBarIsVisibleProperty =
        BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);

    public static readonly BindableProperty FlyoutBehaviorProperty =
        BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);

    public static readonly BindableProperty FlyoutBackgroundColorProperty =
        BindableProperty.Create(nameof(FlyoutBackgroundColor), typeof(Color), typeof(Shell), null);

    private ShellItem? current;
    private object? flyoutHeader;

    public Shell()
    {
        Items = new ShellElements<ShellItem>(this, ShellItem.From);
        Stack = new ShellStack(this);
    }

    /// <summary>The Shell the app shows, null if its main page is not one (non-null typed, as in MAUI).</summary>
    public static Shell Current => (Application.Current?.MainPage as Shell)!;

    public IList<ShellItem> Items { get; }

    /// <summary>The item shown; the first visible one until navigation picks another.</summary>
    public ShellItem? CurrentItem
    {
        get => current ?? Items.FirstOrDefault(i => i.IsVisible && i is not MenuShellItem)
            ?? Items.FirstOrDefault(i => i is not MenuShellItem);
        set => ChangeOf(this, () => current = value);
    }

    /// <summary>The page on screen: the top modal page, else the top of the current section's stack.</summary>
    public Page? CurrentPage => Stack.Top;

    public ShellNavigationState CurrentState => new(Location());

    public bool FlyoutIsPresented { get; set; }

    public FlyoutBehavior FlyoutBehavior
    {
        get => (FlyoutBehavior)GetValue(FlyoutBehaviorProperty)!;
        set => SetValue(FlyoutBehaviorProperty, value);
    }

    public object? FlyoutHeader
    {
        get => flyoutHeader;
        set
        {
            flyoutHeader = value;
            if (value is Element element) element.Parent = this;
        }
    }

    public Color? FlyoutBackgroundColor
    {
        get => (Color?)GetValue(FlyoutBackgroundColorProperty);
        set => SetValue(FlyoutBackgroundColorProperty, value);
    }

    internal ShellStack Stack { get; }

    internal ShellSection? CurrentSection => CurrentItem?.CurrentItem;

    internal ShellContent? CurrentContent => CurrentSection?.CurrentItem;

    public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty)!;

    public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);

    public static bool GetFlyoutItemIsVisible(BindableObject obj) => (bool)obj.GetValue(FlyoutItemIsVisibleProperty)!;

    public static void SetFlyoutItemIsVisible(BindableObject obj, bool value) => obj.SetValue(FlyoutItemIsVisibleProperty, value);

    public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty)!;

    public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);

    public static FlyoutBehavior GetFlyoutBehavior(BindableObject obj) => (FlyoutBehavior)obj.GetValue(FlyoutBehaviorProperty)!;

    public static void SetFlyoutBehavior(BindableObject obj, FlyoutBehavior value) => obj.SetValue(FlyoutBehaviorProperty, value);

    /// <summary>The flyout as the current page wants it: the nearest level that disables or locks it, else the Shell's.</summary>
    internal FlyoutBehavior EffectiveFlyoutBehavior
    {
        get
        {
            BindableObject?[] levels = [CurrentPage, CurrentContent, CurrentSection, CurrentItem];
            foreach (var level in levels)
            {
                if (level is not null && GetFlyoutBehavior(level) != FlyoutBehavior.Flyout) return GetFlyoutBehavior(level);
            }
            return FlyoutBehavior;
        }
    }

    /// <summary>Pops a modal page, else a pushed page, unless the page on screen handles the button itself.</summary>
    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage is { } page && page != this && page.SendBackButtonPressed()) return true;
        if (Stack.Modals.Count > 0)
        {
            _ = Stack.PopModalAsync();
            return true;
        }
        if (Stack.Pushed.Count > 0)
        {
            _ = Stack.PopAsync();
            return true;
        }
        return false;
    }

    internal override void SendAppearing()
    {
        base.SendAppearing();
        CurrentPage?.SendAppearing();
    }

    internal override void SendDisappearing()
    {
        CurrentPage?.SendDisappearing();
        base.SendDisappearing();
    }

    /// <summary>Makes a change to which item, section or content is current, and moves the page on screen with it.</summary>
    internal static void ChangeOf(Element element, Action change)
    {
        var shell = FindShell(element);
        if (shell is null) change();
        else shell.Stack.Change(change);
    }

    private static Shell? FindShell(Element? element)
    {
        while (element is not null and not Shell) element = element.Parent;
        return element as Shell;
    }

    /// <summary>Shows the given content: selects it in its section, the section in its item, the item in the Shell.</summary>
    internal void Select(ShellContent content)
    {
        if (content.Parent is not ShellSection section || section.Parent is not ShellItem item || item.Parent != this)
            throw new InvalidOperationException("The content is not in this Shell.");
        item.Choose(section);
        section.Choose(content);
        current = item;
    }

    private string Location()
    {
        var content = CurrentContent;
        var root = content is null ? "" : FirstRoute(content, CurrentSection, CurrentItem);
        var pushed = CurrentSection?.Pushed.Select(Routing.RouteOf) ?? [];
        return "//" + string.Join('/', new[] { root }.Concat(pushed).Where(r => r.Length > 0));
    }

    private static string FirstRoute(params BaseShellItem?[] levels) =>
        levels.FirstOrDefault(l => l is { Route.Length: > 0 })?.Route ?? "";
}

/// <summary>A Shell's navigation: the current section's stack under the Shell's modal pages.</summary>
internal sealed class ShellStack(Shell shell) : StackNavigation
{
    internal override Page? Root => shell.CurrentContent?.GetOrCreatePage();

    internal override List<Page> Pushed => shell.CurrentSection?.Pushed ?? [];

    internal override Element PushParent => (Element?)shell.CurrentSection ?? shell;

    internal override Element ModalParent => shell;

    internal override bool OnScreen => shell.HasAppeared;
}

/// <summary>Where a Shell is, or is asked to go: a route such as `//login` or `shopsettle?shopId=4`.</summary>
public class ShellNavigationState
{
    public ShellNavigationState(string location) => Text = location;

    public ShellNavigationState(Uri location) => Text = location.OriginalString;

    internal string Text { get; }

    public Uri Location => Uri.TryCreate(Text, UriKind.Relative, out var uri) ? uri : new Uri(Uri.EscapeDataString(Text), UriKind.Relative);

    public static implicit operator ShellNavigationState(string location) => new(location);

    public static implicit operator ShellNavigationState(Uri location) => new(location);

    public override string ToString() => Text;
}
