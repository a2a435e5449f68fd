using System.Net;
using System.Net.Sockets;
using Android.Emulator;
using AndroidApp;
using CommunityToolkit.Maui.Views;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using ScanTerminalServer;
using Xunit;

namespace AndroidApp.Maui.Tests;

/// <summary>The web shell started as Android starts it (MainApplication, then MainActivity) on the stand-in phone.</summary>
public sealed class WebShellTests : IDisposable
{
    /// <summary>
    /// A fresh folder for each test, since xUnit makes a new instance per test, so every test
    /// begins with no saved server.
    /// </summary>
    readonly string data = Directory.CreateTempSubdirectory("web-shell-").FullName;
    readonly List<WebApplication> servers = new();
    /// <summary>
    /// Set by Start, which every test calls before it touches the phone.
    /// </summary>
    Phone phone = null!;

    [Fact]
    public void FirstStartAsksForTheServerSavesItAndTheNextStartUsesIt()
    {
        var port = Serve(ScanTerminal.Create(0));
        Start();
        Assert.NotNull(Popup);

        // An empty server and port are refused: the popup stays open and shows the error.
        Fill("", "");
        phone.Tap("[OK]");
        Assert.NotNull(Popup);
        Assert.Contains("É necessário indicar o servidor e a porta.", phone.Screen);

        Fill("127.0.0.1", port);
        phone.Tap("[OK]");
        Assert.Null(Popup);
        WaitFor(() => PageShown);
        // The whole screen is the page text the scan terminal serves when it is active.
        Assert.Equal("Scan terminal active", phone.Screen);

        Start();
        Assert.Null(Popup);
        WaitFor(() => PageShown);
        // The saved address is used without asking again, with a nocache query appended to the
        // path.
        Assert.Contains($"http://127.0.0.1:{port}/scan-terminal?nocache=", phone.Run(() => ((UrlWebViewSource)WebView.Source).Url));
    }

    [Fact]
    public void AServerThatDoesNotAnswerShowsTheErrorAndRetryLoadsAgain()
    {
        // This port was free a moment ago and nothing listens on it, so every load fails.
        var port = FreePort();
        Configure(port);
        WaitFor(() => Shows("ErrorOverlay"));
        // Behind the error overlay, the WebView is kept fully transparent.
        Assert.Equal(0, phone.Run(() => WebView.Opacity));

        // The terminal is started on that same port, so the retry reaches it at the saved address.
        Serve(ScanTerminal.Create(int.Parse(port)));
        phone.Tap("[arrows_rotate]");
        WaitFor(() => PageShown);
    }

    [Fact]
    public void APageWithoutTheAppVersionShowsTheError()
    {
        var app = WebApplication.CreateSlimBuilder();
        // Port 0 lets the server pick any free port; Serve reads the port it actually bound.
        app.WebHost.UseUrls("http://127.0.0.1:0");
        var other = app.Build();
        // Answers the shell's path with a page that lacks the app version, which the shell treats
        // as an error.
        other.MapGet("/scan-terminal", () => Results.Content("<html><head><title>Other</title></head><body>Other app</body></html>", "text/html"));
        Configure(Serve(other));
        WaitFor(() => Shows("ErrorOverlay"));
        Assert.Equal(0, phone.Run(() => WebView.Opacity));
    }

    [Fact]
    public void SettingsReopensThePopupWithTheSavedValues()
    {
        var dead = FreePort();
        Configure(dead);
        WaitFor(() => Shows("ErrorOverlay"));

        phone.Tap("[gear]");
        Assert.NotNull(Popup);
        // The reopened popup holds the saved address, including the dead port.
        Assert.Equal(new[] { "127.0.0.1", dead }, phone.Run(() => new[] { Entry("Servidor").Text, Entry("Porta").Text }));

        Fill("127.0.0.1", Serve(ScanTerminal.Create(0)));
        phone.Tap("[OK]");
        WaitFor(() => PageShown);
    }

    [Fact]
    public void PauseAndResumeCallThePageHooks()
    {
        Configure(Serve(ScanTerminal.Create(0)));
        WaitFor(() => PageShown);

        // Going home makes the page record "minimized", and reopening appends "activated".
        phone.Home();
        Assert.Equal("Scan terminal minimized", phone.Screen);
        Assert.Equal("minimized", Eval("appEvents.join(',')"));
        phone.Reopen();
        Assert.Equal("minimized,activated", Eval("appEvents.join(',')"));
        Assert.Equal("active", Eval("document.getElementById('state').textContent"));
    }

    // ---- acting on the phone ----

    void Start() => phone = Phone.Launch(typeof(MainApplication).Assembly, new PhoneSettings { DataFolder = data });

    void Configure(string port)
    {
        Start();
        Fill("127.0.0.1", port);
        phone.Tap("[OK]");
    }

    /// <summary>
    /// The shell's page is the page of the first window.
    /// </summary>
    MainPage Page => (MainPage)Application.Current!.Windows[0].Page!;
    WebView WebView => Page.FindByName<WebView>("webView");
    Popup? Popup => phone.Run(() => PopupExtensions.OpenPopups.LastOrDefault());

    bool Shows(string name) => phone.Run(() => Page.FindByName<VisualElement>(name).IsVisible);
    /// <summary>
    /// A page counts as shown only when it is fully opaque and neither overlay is visible.
    /// </summary>
    bool PageShown => phone.Run(() => WebView.Opacity == 1 && !Page.FindByName<VisualElement>("LoadingOverlay").IsVisible
        && !Page.FindByName<VisualElement>("ErrorOverlay").IsVisible);

    Entry Entry(string placeholder) => Find<Entry>(Popup!, e => e.Placeholder == placeholder);
    void Fill(string server, string port) => phone.Run(() => { Entry("Servidor").Text = server; Entry("Porta").Text = port; });

    /// <summary>
    /// The script runs on the phone's side, and .Result blocks the test until it finishes.
    /// </summary>
    string? Eval(string script) => phone.Run(() => WebView.EvaluateJavaScriptAsync(script)).Result;

    static T Find<T>(IVisualTreeElement root, Func<T, bool> match) => root.GetVisualTreeDescendants().OfType<T>().First(match);

    void WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms for up to 15 seconds, then fails with "timed out".
        var until = DateTime.UtcNow.AddSeconds(15);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < until, "timed out");
            Thread.Sleep(50);
        }
    }

    // ---- servers ----

    string Serve(WebApplication server)
    {
        servers.Add(server);
        server.StartAsync().GetAwaiter().GetResult();
        // The port comes from the first bound URL after start, so a requested port 0 resolves to
        // the real one.
        return new Uri(server.Urls.First()).Port.ToString();
    }

    static string FreePort()
    {
        // Binding to port 0 on loopback takes a free port, and stopping right away leaves nothing
        // listening there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port.ToString();
    }

    public void Dispose()
    {
        phone?.Dispose();
        // Servers are stopped before the data folder is deleted.
        foreach (var server in servers) server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        Directory.Delete(data, true);
    }
}
