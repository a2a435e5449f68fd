// Stands in for MAUI's Android web view: loads a page over HTTP and runs its scripts (Jint) against its document (AngleSharp).
using AngleSharp.Html.Parser;
using Jint;
using Jint.Native.Json;

namespace Microsoft.Maui.Platform;

public class MauiWebView : IWebViewDelegate
{
    static readonly HttpClient http = new();

    readonly WebViewHandler handler;
    Engine engine;
    AngleSharp.Dom.IDocument document = null!;

    public MauiWebView(WebViewHandler handler)
    {
        this.handler = handler;
        engine = Open("");
    }

    public string? Url { get; private set; }

    /// <summary>Raised after a script of the app has run on the page, which may have changed what it shows.</summary>
    public event Action? ScriptRan;

    /// <summary>The text the loaded page shows.</summary>
    public string Text => string.Join(" ", (document.Body?.TextContent ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    public void LoadUrl(string? url)
    {
        if (url == null || handler.VirtualView.Navigating(WebNavigationEvent.NewPage, url))
            return;
        Load(url);
    }

    public void LoadHtml(string? html, string? baseUrl)
    {
        Url = baseUrl ?? "about:blank";
        engine = Open(html ?? "");
        handler.VirtualView.Navigated(WebNavigationEvent.NewPage, Url, WebNavigationResult.Success);
    }

    async void Load(string url)
    {
        string? html = null;
        try
        {
            // Like a browser, an HTTP error status still shows the page the server sent.
            using var response = await http.GetAsync(url);
            html = await response.Content.ReadAsStringAsync();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            Url = url;
            engine = Open(html ?? "");
            handler.VirtualView.Navigated(WebNavigationEvent.NewPage, url,
                html == null ? WebNavigationResult.Failure : WebNavigationResult.Success);
        });
    }

    /// <summary>Runs a script on the loaded page; returns its value as JSON, "null" when it fails.</summary>
    public string Evaluate(string script)
    {
        try
        {
            var json = new JsonSerializer(engine).Serialize(engine.Evaluate(script));
            return json.IsUndefined() ? "null" : json.AsString();
        }
        catch (Exception)
        {
            return "null";
        }
        finally
        {
            ScriptRan?.Invoke();
        }
    }

    Engine Open(string html)
    {
        document = new HtmlParser().ParseDocument(html);
        var engine = new Engine();
        engine.SetValue("document", document);
        engine.Execute("var window = this;");
        foreach (var script in document.Scripts.Where(s => string.IsNullOrEmpty(s.Source)))
        {
            try
            {
                engine.Execute(script.Text);
            }
            catch (Exception)
            {
                // A failing script stops only itself, as in a browser.
            }
        }
        return engine;
    }
}
