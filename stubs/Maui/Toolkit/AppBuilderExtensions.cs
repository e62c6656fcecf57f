// Stand-in for CommunityToolkit.Maui: UseMauiCommunityToolkit. The stand-in's toolkit members need no
// registration, so the call only hands the builder on.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
