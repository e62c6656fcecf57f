using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace SalesPortal.MAUI.Services;

/// <summary>
/// Swaps the application's colour resource dictionaries at runtime.
/// </summary>
public class ThemeService : IThemeService
{
    private const string PreferenceKey = "app_theme_choice";

    // Assembly metadata key naming the theme used until the user picks one.
    private const string DefaultThemeMetadataKey = "DefaultTheme";

    private ResourceDictionary? _current;

    /// <summary>What the user asked for, which may be <see cref="AppThemeChoice.System"/>.</summary>
    public AppThemeChoice Choice { get; private set; }

    /// <summary>
    /// Whether a dark palette is what is actually being shown, resolving
    /// <see cref="AppThemeChoice.System"/> against the platform's setting.
    /// </summary>
    public bool IsDark => Choice switch
    {
        AppThemeChoice.Light => false,
        AppThemeChoice.Dark => true,
        _ => Application.Current?.RequestedTheme == AppTheme.Dark,
    };

    /// <summary>
    /// Restores the saved choice, or — if there is none — the default this
    /// client was built for.
    ///
    /// RequestedThemeChanged fires on the platform's dark-mode switch. Only act
    /// while following the system, or the user's own choice would be overridden.
    /// </summary>
    public void Initialise()
    {
        var saved = Preferences.Default.Get(PreferenceKey, -1);
        Choice = saved >= 0 && Enum.IsDefined(typeof(AppThemeChoice), saved)
            ? (AppThemeChoice)saved
            : ClientDefault();

        Apply(Choice, remember: false);

        if (Application.Current is not null)
            Application.Current.RequestedThemeChanged += (_, _) =>
            {
                if (Choice == AppThemeChoice.System)
                    Apply(AppThemeChoice.System, remember: false);
            };
    }

    public void Apply(AppThemeChoice choice) => Apply(choice, remember: true);

    private void Apply(AppThemeChoice choice, bool remember)
    {
        Choice = choice;
        if (remember)
            Preferences.Default.Set(PreferenceKey, (int)choice);

        var app = Application.Current;
        if (app is null) return;

        // Without this, AppThemeBinding keeps resolving against the platform's
        // own dark/light setting whatever this service decides.
        app.UserAppTheme = choice switch
        {
            AppThemeChoice.Light => AppTheme.Light,
            AppThemeChoice.Dark => AppTheme.Dark,
            _ => AppTheme.Unspecified,
        };

        var wantDark = choice switch
        {
            AppThemeChoice.Light => false,
            AppThemeChoice.Dark => true,
            // System: follow the platform's answer.
            _ => app.RequestedTheme == AppTheme.Dark,
        };

        ResourceDictionary next = wantDark
            ? new Themes.DarkTheme()
            : new Themes.LightTheme();

        var merged = app.Resources.MergedDictionaries;

        // Remove the previous palette so only one is ever merged at a time.
        if (_current is not null)
            merged.Remove(_current);

        merged.Add(next);
        _current = next;
    }

    /// <summary>
    /// Reads this assembly's <c>DefaultTheme</c> metadata, if any; without it
    /// the default is Light.
    /// </summary>
    private static AppThemeChoice ClientDefault() =>
        Assembly.GetExecutingAssembly()
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == DefaultThemeMetadataKey)?.Value?
            .Trim().ToLowerInvariant() switch
        {
            "dark" => AppThemeChoice.Dark,
            "system" => AppThemeChoice.System,
            _ => AppThemeChoice.Light,
        };
}
