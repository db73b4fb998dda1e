using System.Net.Http;
using System.Text.Json.Nodes;

namespace JalsaVo.Licensing;

/// Free / Paid access mode: the server's app-status answer, cached on disk so
/// an offline start keeps the last known mode (paid when nothing is cached).
/// "paid" keeps the product's normal screen and features; "free" turns the app
/// free. Stored next to the device id in the PRIRONOR JalsaVo folder.
public static class AccessMode
{
    /// <summary>
    /// Only these two strings are recognised as modes; elsewhere in this class, any other value is
    /// handled as paid.
    /// </summary>
    public const string Paid = "paid";
    public const string Free = "free";

    public static string Cached
    {
        get
        {
            if (_cache != null) return _cache;
            try { _cache = File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : Paid; }
            catch { _cache = Paid; } // paid/full when unknown = first-run / offline default
            // On this path, any file text other than exactly "free" after trimming is reported as
            // paid, so a corrupt or hand-edited file does not switch the app to free.
            return _cache == Free ? Free : Paid;
        }
    }
    private static string? _cache;

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRONOR JalsaVo");
            // Creates the folder on every access, so the read or write that follows does not fail
            // on a missing directory; it does nothing when the folder exists.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "access-mode.txt");
        }
    }

    public static bool IsFree => Cached == Free;

    public static void SaveCached(string mode)
    {
        // Normalises the input, so an unknown mode is stored and cached as paid.
        var m = mode == Free ? Free : Paid;
        _cache = m;
        // A failed write is ignored; the in-memory value still applies for this run.
        try { File.WriteAllText(FilePath, m); } catch { }
    }

    /// The server's answer; null when the platform is unreachable or answers
    /// with an unknown mode. Per-app endpoint (api/v1/mt-store-manager/app-status)
    /// with the shared app-key header.
    public static async Task<string?> FetchAsync()
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get,
                $"{LicenseConfig.ResolvePlatformBaseUrl()}/api/v1/mt-store-manager/app-status");
            req.Headers.Add("x-app-key", LicenseConfig.AppKey);
            req.Headers.Add("x-app-id", LicenseConfig.AppId);
            using var resp = await Http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return null;
            var json = await resp.Content.ReadAsStringAsync();
            var mode = (JsonNode.Parse(json) as JsonObject)?["mode"]?.ToString();
            // Only a recognised mode is cached; anything else leaves the stored mode untouched and
            // yields null.
            if (mode == Free || mode == Paid)
            {
                SaveCached(mode);
                return mode;
            }
        }
        catch { }
        return null;
    }

    /// <summary>
    /// One shared client; the 12-second timeout makes a hung request end as null through the catch.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(12) };
}
