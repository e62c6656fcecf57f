// Stand-in for MAUI: MauiApp, MauiAppBuilder, IFontCollection and ConfigureFonts (Microsoft.Maui.Hosting). The
// builder is a plain Microsoft.Extensions service collection with logging; Build makes the provider pages and
// the app are resolved from.
using Maui.StandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Microsoft.Maui.Hosting;

public sealed class MauiApp
{
    private MauiApp(IServiceProvider services) => Services = services;

    public IServiceProvider Services { get; }

    public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

    internal static MauiApp Create(IServiceProvider services)
    {
        AppServices.Current = services;
        return new MauiApp(services);
    }
}

public sealed class MauiAppBuilder
{
    internal MauiAppBuilder()
    {
        Services.AddLogging();
        Services.AddSingleton<IFontCollection>(Fonts);
        Logging = new LoggingBuilder(Services);
    }

    public IServiceCollection Services { get; } = new ServiceCollection();

    public ILoggingBuilder Logging { get; }

    internal FontCollection Fonts { get; } = new();

    public MauiApp Build() => MauiApp.Create(Services.BuildServiceProvider());

    private sealed class LoggingBuilder(IServiceCollection services) : ILoggingBuilder
    {
        public IServiceCollection Services { get; } = services;
    }
}

public interface IFontCollection
{
    IFontCollection AddFont(string filename, string? alias = null);
}

/// <summary>The fonts the app registered; nothing is drawn headless, so they are only kept.</summary>
internal sealed class FontCollection : IFontCollection
{
    public List<(string File, string? Alias)> Fonts { get; } = [];

    public IFontCollection AddFont(string filename, string? alias = null)
    {
        Fonts.Add((filename, alias));
        return this;
    }
}

public static class FontsMauiAppBuilderExtensions
{
    public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate)
    {
        configureDelegate(builder.Fonts);
        return builder;
    }
}
