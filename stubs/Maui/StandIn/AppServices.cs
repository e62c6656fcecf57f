// Stand-in for MAUI: how the platform makes pages. MAUI resolves Shell content and route pages through the app's
// service provider (constructor injection); the stand-in does the same with the provider MauiAppBuilder.Build
// made last. Not a MAUI type.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Maui.StandIn;

public static class AppServices
{
    private static IServiceProvider? current;

    /// <summary>The app's services (set by MauiAppBuilder.Build); an empty provider before that.</summary>
    public static IServiceProvider Current
    {
        get => current ??= new ServiceCollection().BuildServiceProvider();
        set => current = value;
    }

    /// <summary>A registered service of the type, else a new one with its constructor's services injected.</summary>
    public static object Create(Type type) => ActivatorUtilities.GetServiceOrCreateInstance(Current, type);

    /// <summary>The page a `{DataTemplate pages:X}` stands for, made through the app's services.</summary>
    public static Page CreatePage(DataTemplate template) =>
        template.Type is { } type ? (Page)Create(type) : (Page)template.CreateContent();
}
