using Microsoft.UI.Xaml.Controls;
using Microsoft.Maui.Handlers;
using Microsoft.Web.WebView2.Core;
using System.Runtime.CompilerServices;

namespace SalesPortal.MAUI;

/// <summary>
/// Caddy blocks OpenStreetMap tile image requests that lack a portal Referer. Leaflet tiles are
/// plain <img src> elements, which do not carry the page Referer. Instead of wrapping the page URL
/// in query parameters, the WebView2 platform view attaches a request filter and injects the
/// Referer only for OpenStreetMap tile URLs.
/// </summary>
public static class MapTileReferer
{
    private const string Referer = "https://portal.example/";
    private static readonly string[] TileFilters =
    [
        "https://tile.openstreetmap.org/*",
        "https://*.tile.openstreetmap.org/*"
    ];
    private static readonly ConditionalWeakTable<WebView2, object> Hooked = new();

    public static void Register()
    {
        WebViewHandler.Mapper.AppendToMapping("MapTileReferer", (handler, _) =>
        {
            Hook(handler.PlatformView);
        });
    }

    private static void Hook(WebView2 view)
    {
        if (view.CoreWebView2 is not null)
        {
            Attach(view, view.CoreWebView2);
            return;
        }

        view.CoreWebView2Initialized += (sender, _) =>
        {
            if (sender.CoreWebView2 is not null)
            {
                Attach(sender, sender.CoreWebView2);
            }
        };
    }

    private static void Attach(WebView2 view, CoreWebView2 core)
    {
        if (Hooked.TryGetValue(view, out _))
        {
            return;
        }

        Hooked.Add(view, new object());

        foreach (var filter in TileFilters)
        {
            core.AddWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.Image);
        }

        core.WebResourceRequested += (_, e) =>
        {
            // Attach only to OpenStreetMap tile image fetches on matching hosts.
            e.Request.Headers.SetHeader("Referer", Referer);
        };
    }
}
