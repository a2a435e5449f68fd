// Stands in for MAUI's Android WebView handler: joins a WebView to its MauiWebView.
namespace Microsoft.Maui.Platform;

public class WebViewHandler : Microsoft.Maui.Handlers.ViewHandler<IWebView, MauiWebView>
{
    /// <summary>
    /// Only Source is mapped here; MAUI's handler maps many more WebView properties.
    /// </summary>
    public static readonly IPropertyMapper<IWebView, WebViewHandler> Mapper = new PropertyMapper<IWebView, WebViewHandler>
    {
        [nameof(IWebView.Source)] = (handler, view) => view.Source?.Load(handler.PlatformView),
    };

    public static readonly CommandMapper<IWebView, WebViewHandler> CommandMapper = new()
    {
        [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, arg) =>
        {
            if (arg is EvaluateJavaScriptAsyncRequest request)
                request.SetResult(handler.PlatformView.Evaluate(request.Script));
        },
    };

    public WebViewHandler() : base(Mapper, CommandMapper)
    {
    }

    protected override MauiWebView CreatePlatformView() => new(this);
}
