// Stand-in for MAUI: what the phone's platform does around the app: launching it, the page on screen, the
// back button and the flyout menu. Used by the headless device and the tests. Not a MAUI type.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Maui.StandIn;

/// <summary>One entry of the flyout: a Shell item to show or a menu item to tap.</summary>
public sealed record MenuEntry(string Text, Func<Task> Open);

/// <summary>The platform around the app. Read its properties on the UI thread: Shell pages are made on first need.</summary>
public static class Phone
{
    /// <summary>
    /// Launches the app as a phone does: on the UI thread, resolves the app's Application from its services,
    /// opens its window (CreateWindow), runs OnStart and shows the window's page.
    /// </summary>
    public static Task<Application> LaunchAsync(MauiApp mauiApp)
    {
        UiThread.Start();
        return UiThread.InvokeAsync(() =>
        {
            AppServices.Current = mauiApp.Services;
            var app = mauiApp.Services.GetRequiredService<Application>();
            Application.Current = app;
            app.Launch();
            return app;
        });
    }

    /// <summary>The page on screen: the top modal page, else the Shell's current page, else the window's page.</summary>
    public static Page? CurrentPage => (Application.Current?.MainPage)?.FindNavigation().Top;

    /// <summary>Where the app is: the Shell's location (`//route/pushed`), else the page's type name.</summary>
    public static string Location => Application.Current?.MainPage switch
    {
        Shell shell => shell.CurrentState.Text,
        { } page => CurrentPage?.GetType().Name ?? page.GetType().Name,
        null => "",
    };

    /// <summary>The title over the page: the page's own, else its Shell content's.</summary>
    public static string? Title => CurrentPage switch
    {
        { Title.Length: > 0 } page => page.Title,
        { Parent: ShellContent content } => content.Title,
        _ => null,
    };

    /// <summary>True once the app called Application.Quit.</summary>
    public static bool HasQuit => Application.Current?.HasQuit == true;

    /// <summary>Presses the device's back button; false when nothing took it (a phone would leave the app).</summary>
    public static Task<bool> BackAsync() => UiThread.InvokeAsync(() =>
    {
        var root = Application.Current?.MainPage;
        if (root is null) return false;
        if (root is Shell shell) return shell.SendBackButtonPressed();
        var stack = root.FindNavigation();
        if (stack.Top is { } top && top != root && top.SendBackButtonPressed()) return true;
        if (stack.Modals.Count > 0) { _ = stack.PopModalAsync(); return true; }
        if (stack.Pushed.Count > 0) { _ = stack.PopAsync(); return true; }
        return root.SendBackButtonPressed();
    });

    /// <summary>
    /// The flyout as the user would see it: visible Shell items (each tab when shown as multiple items) and
    /// visible menu items. Empty when there is no Shell or the current page disables the flyout.
    /// </summary>
    public static IReadOnlyList<MenuEntry> Menu()
    {
        if (Application.Current?.MainPage is not Shell shell || shell.EffectiveFlyoutBehavior == FlyoutBehavior.Disabled)
            return [];
        var entries = new List<MenuEntry>();
        foreach (var item in shell.Items.Where(Shown))
        {
            if (item is MenuShellItem menu)
            {
                if (Shell.GetFlyoutItemIsVisible(menu.MenuItem))
                    entries.Add(new(menu.MenuItem.Text, () => UiThread.InvokeAsync(menu.MenuItem.Activate)));
                continue;
            }
            var sections = item.Items.Where(Shown).ToList();
            if (item.FlyoutDisplayOptions == FlyoutDisplayOptions.AsMultipleItems || item.IsImplicit)
            {
                foreach (var section in sections)
                {
                    if (section.CurrentItem is { } content) entries.Add(new(TitleOf(section, content), () => Show(shell, content)));
                }
            }
            else if (sections.FirstOrDefault()?.CurrentItem is { } first)
            {
                entries.Add(new(item.Title is { Length: > 0 } title ? title : TitleOf(sections[0], first), () => Show(shell, first)));
            }
        }
        return entries;
    }

    private static bool Shown(BaseShellItem item) =>
        item.IsVisible && item.FlyoutItemIsVisible
        && (!item.IsImplicit || item is MenuShellItem || item switch
        {
            ShellItem i => i.Items.All(Shown),
            ShellSection s => s.Items.All(c => c.IsVisible && c.FlyoutItemIsVisible),
            _ => true,
        });

    private static string TitleOf(ShellSection section, ShellContent content) =>
        !section.IsImplicit && section.Title is { Length: > 0 } ? section.Title : content.Title is { Length: > 0 } ? content.Title : content.Route;

    private static Task Show(Shell shell, ShellContent content) => UiThread.InvokeAsync(() =>
    {
        shell.FlyoutIsPresented = false;
        shell.Stack.Change(() =>
        {
            shell.Stack.Modals.Clear();
            shell.Select(content);
            shell.Stack.Pushed.Clear();
        });
    });
}
