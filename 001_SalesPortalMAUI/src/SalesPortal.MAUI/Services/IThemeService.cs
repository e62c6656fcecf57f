namespace SalesPortal.MAUI.Services;

/// <summary>
/// Light / dark / follow-system themes.
/// </summary>
public interface IThemeService
{
    AppThemeChoice Choice { get; }

    /// <summary>The theme actually rendering, after resolving Choice=System against the OS.</summary>
    bool IsDark { get; }

    /// <summary>
    /// Apply the persisted <see cref="Choice"/>.  Call once at startup.
    /// </summary>
    void Initialise();

    /// <summary>
    /// Apply and persist the chosen theme.
    /// </summary>
    void Apply(AppThemeChoice choice);
}
