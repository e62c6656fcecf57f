// Stand-in for MAUI: Application, Window and AppThemeChangedEventArgs (Microsoft.Maui.Controls). The device
// opens the app's one window and calls OnStart (Maui.StandIn.Phone); Quit is recorded for the device to act on.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Controls;

public partial class Application : Element
{
    private readonly List<Window> windows = [];
    private Page? mainPage;
    private ResourceDictionary resources = new();
    private AppTheme userAppTheme;

    /// <summary>The app being constructed is the current one from here on, so its constructor can use Current.</summary>
    public Application() => Current = this;

    public static Application? Current { get; set; }

    public ResourceDictionary Resources
    {
        get => resources;
        set
        {
            resources = value;
            DynamicResources.RefreshAll();
        }
    }

    /// <summary>The first window's page; before a window opens, the page it will open with.</summary>
    public Page? MainPage
    {
        get => windows.Count > 0 ? windows[0].Page : mainPage;
        set
        {
            mainPage = value;
            if (windows.Count > 0) windows[0].Page = value;
            else if (value is not null) value.Parent = this;
        }
    }

    public IReadOnlyList<Window> Windows => windows;

    /// <summary>The theme the user picked; setting it changes RequestedTheme (and raises RequestedThemeChanged).</summary>
    public AppTheme UserAppTheme
    {
        get => userAppTheme;
        set
        {
            var before = RequestedTheme;
            userAppTheme = value;
            if (RequestedTheme != before) RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
        }
    }

    /// <summary>The user's theme, else the platform's: the headless device's platform theme is Light.</summary>
    public AppTheme RequestedTheme => userAppTheme != AppTheme.Unspecified ? userAppTheme : AppTheme.Light;

    public event EventHandler<AppThemeChangedEventArgs>? RequestedThemeChanged;

    /// <summary>True once the app asked to close.</summary>
    internal bool HasQuit { get; private set; }

    protected virtual Window CreateWindow(IActivationState? activationState) =>
        new(MainPage ?? throw new InvalidOperationException("Set MainPage or override CreateWindow."));

    protected virtual void OnStart()
    {
    }

    protected virtual void OnSleep()
    {
    }

    protected virtual void OnResume()
    {
    }

    public void Quit() => HasQuit = true;

    /// <summary>Opens the app's window and starts the app, as a phone does at launch.</summary>
    internal Window Launch()
    {
        var window = CreateWindow(null);
        window.Parent = this;
        windows.Add(window);
        OnStart();
        window.Activate();
        return window;
    }
}

public class Window : Element
{
    private Page? page;

    public Window()
    {
        Stack = new WindowNavigation(this);
    }

    public Window(Page page) : this() => Page = page;

    /// <summary>The root page; replacing it while the window shows swaps the page on screen.</summary>
    public Page? Page
    {
        get => page;
        set
        {
            var before = IsActivated ? Stack.Top : null;
            page = value;
            Stack.Pushed.Clear();
            Stack.Modals.Clear();
            if (value is not null) value.Parent = this;
            if (IsActivated) Page.Switch(before, value);
        }
    }

    internal WindowNavigation Stack { get; }

    internal bool IsActivated { get; private set; }

    /// <summary>The window comes on screen: its page appears.</summary>
    internal void Activate()
    {
        IsActivated = true;
        page?.SendAppearing();
    }
}

public sealed class AppThemeChangedEventArgs(AppTheme requestedTheme) : EventArgs
{
    public AppTheme RequestedTheme { get; } = requestedTheme;
}
