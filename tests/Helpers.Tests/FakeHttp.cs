/*
 * Serves canned JSON on a loopback port so code under test can be pointed at it by URL. The
 * constructor picks a port, starts the listener and runs Serve in the background; Serve answers
 * one request at a time until Dispose closes the listener. Tests fill Answers before making calls
 * and read Requests afterwards. The assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Helpers.Tests
{
    /// <summary>
    /// A loopback HTTP server on a free port that answers each path with the JSON a test gives it
    /// and keeps what it was sent.
    /// </summary>
    sealed class FakeHttp : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public Dictionary<string, string> Answers { get; } = new Dictionary<string, string>();
        public List<(string Path, string Query, string Body)> Requests { get; } = new List<(string, string, string)>();
        public string Url { get; }

        public FakeHttp()
        {
            // Port 0 lets the system choose a free port; the probe is stopped at once so the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, and that ends the loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                var path = context.Request.Url.AbsolutePath;
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Locked because a test thread may read Requests while this loop appends to it.
                lock (Requests) Requests.Add((path, context.Request.Url.Query, body));
                var found = Answers.TryGetValue(path, out var answer);
                // An unanswered path gets 404 and, since answer is then null, an empty body.
                context.Response.StatusCode = found ? 200 : 404;
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
