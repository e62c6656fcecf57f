// Stand-in for MAUI: UseMauiApp (Microsoft.Maui.Controls.Hosting), which registers the app's Application class.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    /// <summary>Registers the app as a singleton, also as Application, for the device to resolve at launch.</summary>
    public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
    {
        // Unlike MAUI, no handlers or defaults are registered here; only the app classes are
        // added.
        builder.Services.AddSingleton<TApp>();
        builder.Services.AddSingleton<Application>(services => services.GetRequiredService<TApp>());
        return builder;
    }
}
