/*
 * Keeps a server-sent events connection open for one license key and this device's id. A "revoked"
 * or "blocked" event raises Revoked with the server's reason and ends the loop. A "mode" event
 * carrying free or paid raises ModeChanged. Start cancels any earlier loop before launching a new
 * one. After the stream closes or a request fails, the loop reconnects 10 seconds later until it
 * is cancelled.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalsaVo.Licensing;

/// Per-product event stream (api/v1/mt-store-manager/events): reports a
/// revoked/blocked license and changes of the free/paid access mode.
public sealed class LicenseEventStream
{
    /// <summary>
    /// There is no client timeout, so the long-lived request is ended only by the cancellation
    /// token.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

    private CancellationTokenSource? _cts;

    public event Action<string>? Revoked;

    /// The server's current access mode changed while this app is open.
    public event Action<string>? ModeChanged;

    public void Start(string key)
    {
        Stop();
        _cts = new CancellationTokenSource();
        // The loop runs fire-and-forget on its own token, and a null key is sent as empty.
        _ = RunAsync(key ?? "", DeviceId.Current, _cts.Token);
    }

    public void Stop()
    {
        try { _cts?.Cancel(); } catch { }
        _cts = null;
    }

    private async Task RunAsync(string key, string deviceId, CancellationToken ct)
    {
        // Both query values are escaped, and the URL is built once per loop, not per reconnect.
        var url = $"{LicenseConfig.ResolvePlatformBaseUrl()}/api/v1/mt-store-manager/events?key={Uri.EscapeDataString(key)}&storeId={Uri.EscapeDataString(deviceId)}";
        while (!ct.IsCancellationRequested)
        {
            try
            {
                using var req = new HttpRequestMessage(HttpMethod.Get, url);
                req.Headers.Add("x-app-key", LicenseConfig.AppKey);
                req.Headers.Add("x-app-id", LicenseConfig.AppId);
                req.Headers.Accept.ParseAdd("text/event-stream");
                // ResponseHeadersRead lets lines be read as they arrive instead of buffering an
                // open-ended body.
                using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
                resp.EnsureSuccessStatusCode();
                using var stream = await resp.Content.ReadAsStreamAsync(ct);
                using var reader = new StreamReader(stream);
                string? evt = null;
                while (!ct.IsCancellationRequested)
                {
                    var line = await reader.ReadLineAsync(ct);
                    if (line == null) break; // server closed; reconnect below
                    // A blank line ends an event, so the event name is cleared and cannot carry
                    // over to the next data line.
                    if (line.Length == 0) { evt = null; continue; }
                    if (line.StartsWith(':')) continue; // keep-alive comment
                    // "event:" is 6 characters and "data:" is 5, which sets both slice offsets.
                    if (line.StartsWith("event:")) evt = line[6..].Trim();
                    else if (line.StartsWith("data:"))
                    {
                        var json = line[5..].Trim();
                        if (evt is "revoked" or "blocked")
                        {
                            Revoked?.Invoke(ExtractReason(json));
                            // Returning here ends the loop for good, with no reconnect after a
                            // revocation.
                            return;
                        }
                        if (evt == "mode")
                        {
                            var mode = ExtractField(json, "mode");
                            // Any other mode value, or an empty one from a failed parse, is
                            // ignored.
                            if (mode is "free" or "paid") ModeChanged?.Invoke(mode);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { break; }
            catch { /* transient - reconnect */ }
            // The wait is cancellable; a cancellation here exits the loop.
            try { await Task.Delay(TimeSpan.FromSeconds(10), ct); } catch { break; }
        }
    }

    private static string ExtractReason(string json) => ExtractField(json, "reason");

    /// Pulls one string field out of a loosely-parsed JSON payload.
    private static string ExtractField(string json, string field)
    {
        // Malformed JSON, a non-object payload or a missing field all yield "".
        try { return (JsonNode.Parse(json) as JsonObject)?[field]?.ToString() ?? ""; }
        catch { return ""; }
    }
}
