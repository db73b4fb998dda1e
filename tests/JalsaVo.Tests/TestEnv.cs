using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

// The app's stores and platform-url.txt are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalsaVo.Tests;

/// <summary>Points the app's data folder (ApplicationData, $XDG_CONFIG_HOME here) at a temporary
/// folder before any store reads it, so no test touches the real user's data.</summary>
internal static class TestEnv
{
    public static readonly string DataRoot = Path.Combine(Path.GetTempPath(), "jalsavo-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(DataRoot);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataRoot);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { Directory.Delete(DataRoot, true); } catch { } };
    }

    /// <summary>The stores read their file once and keep it in a static cache with no public way to
    /// drop it; clearing the cache makes the next call read the file, as after a restart.</summary>
    public static void Reload(Type store) =>
        store.GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
}

/// <summary>A platform on 127.0.0.1 that the app reaches through platform-url.txt beside the test
/// binaries; each request is answered by the handler with a status code and a JSON body.</summary>
internal sealed class LoopbackPlatform : IDisposable
{
    private static readonly string UrlFile = Path.Combine(AppContext.BaseDirectory, "platform-url.txt");
    private readonly HttpListener _listener = new();
    public readonly List<(string Method, string Path, string Body)> Requests = new();

    public LoopbackPlatform(Func<string, string, (int Status, string Body)> handler)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        File.WriteAllText(UrlFile, Url);
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                var path = ctx.Request.Url!.AbsolutePath;
                lock (Requests) Requests.Add((ctx.Request.HttpMethod, path, body));
                var (status, reply) = handler(path, body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(reply);
                try { ctx.Response.OutputStream.Write(bytes); ctx.Response.Close(); } catch { }
            }
        });
    }

    public string Url { get; }

    /// <summary>Points platform-url.txt at a loopback port where nothing listens.</summary>
    public static void Offline()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        File.WriteAllText(UrlFile, $"http://127.0.0.1:{port}");
    }

    /// <summary>Removes platform-url.txt, so the app falls back to its default platform.</summary>
    public static void Clear() => File.Delete(UrlFile);

    public void Dispose()
    {
        _listener.Stop();
        Clear();
    }
}
