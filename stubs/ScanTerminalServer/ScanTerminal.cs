// Stands in for the scan-terminal web app the MAUI web shell shows: serves its page on 127.0.0.1.
namespace ScanTerminalServer;

public static class ScanTerminal
{
    /// <summary>Builds the server on 127.0.0.1 at the port (0 takes a free one).</summary>
    public static WebApplication Create(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        using var stream = typeof(ScanTerminal).Assembly.GetManifestResourceStream("scan-terminal.html")!;
        var page = new StreamReader(stream).ReadToEnd();
        app.MapGet("/scan-terminal", () => Results.Content(page, "text/html; charset=utf-8"));
        return app;
    }
}
