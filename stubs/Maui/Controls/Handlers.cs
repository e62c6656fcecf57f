// Stand-in for MAUI Core (Microsoft.Maui.Handlers): the WebView mapper the Windows map hook appends to. Headless
// there are no handlers, so the mapping is only kept.
namespace Microsoft.Maui.Handlers;

public static class WebViewHandler
{
    public static IPropertyMapper<IWebView, IWebViewHandler> Mapper { get; } = new PropertyMapper<IWebView, IWebViewHandler>();
}
