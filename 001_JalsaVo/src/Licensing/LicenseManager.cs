using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace JalsaVo.Licensing;

/// Device activation against the platform (api/v1/mt-store-manager/activate, heartbeat and
/// deactivate, with the shared app-key headers) and the signed licence it keeps in license.json
/// in the PRIRONOR JalsaVo folder.
///
/// Each request is a POST of {"key": ..., "storeId": DeviceId.Current}. A granted answer (2xx) is
///   {"license": "(base64)", "signature": "(base64)"}
/// where "license" is the base64 of the UTF-8 JSON payload
///   {"key", "appId", "storeId", "licenseType", "subscriptionEnd", "graceUntil"}
/// (dates in ISO 8601; a null subscriptionEnd is a lifetime licence, a null graceUntil no offline
/// limit) and "signature" is the RSA PKCS#1 v1.5 / SHA-256 signature of exactly those payload
/// bytes, verified with <see cref="LicenseConfig.PublicKeyPem"/>. Any other answer is a refusal
/// {"code": ..., "message": ...}. Offline never throws.
public sealed class LicenseManager
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private sealed record State(string? Key, string? License, string? Signature);

    private sealed record Payload(string? Key, string? AppId, string? StoreId, string? LicenseType,
        DateTimeOffset? SubscriptionEnd, DateTimeOffset? GraceUntil);

    /// The key last activated on this device ("" when none); it outlives Deactivate.
    public string CachedKey => Load()?.Key ?? "";

    /// Activated only for a stored licence that verifies and is valid for this device and app now.
    public LicenseStatus CheckCached()
    {
        var p = Verified(Load());
        return p != null && IsValid(p) ? LicenseStatus.Activated : LicenseStatus.NeedsActivation;
    }

    public async Task<ActivationResult> ActivateAsync(string key)
    {
        var r = await PostAsync("activate", key);
        return new ActivationResult(r.Ok, r.Code, r.Message);
    }

    /// Re-checks the cached key; a granted answer stores the renewed licence (and its grace).
    public Task<HeartbeatResult> HeartbeatAsync() => PostAsync("heartbeat", CachedKey);

    /// Drops the stored licence, keeps the key, and tells the platform in the background.
    public void Deactivate()
    {
        var s = Load();
        if (s == null) return;
        Save(s with { License = null, Signature = null });
        if (!string.IsNullOrWhiteSpace(s.Key))
            _ = Task.Run(() => SendAsync("deactivate", s.Key));
    }

    public LicenseInfo? GetLocalInfo()
    {
        var p = Verified(Load());
        if (p == null) return null;
        return new LicenseInfo(p.Key ?? "", string.IsNullOrWhiteSpace(p.LicenseType) ? "—" : p.LicenseType,
            p.SubscriptionEnd, p.GraceUntil, p.StoreId ?? "");
    }

    private static async Task<HeartbeatResult> PostAsync(string name, string key)
    {
        var answer = await SendAsync(name, key);
        if (answer == null)
            return new HeartbeatResult(false, false, "offline",
                "The license server could not be reached. Check your internet connection and try again.");
        var (ok, json) = answer.Value;

        var license = json?["license"]?.ToString();
        var signature = json?["signature"]?.ToString();
        if (ok && license != null && signature != null)
        {
            var state = new State(key, license, signature);
            var p = Verified(state);
            if (p == null || !IsValid(p))
                return new HeartbeatResult(false, true, "invalid_license", "The server's answer could not be verified.");
            Save(state);
            return new HeartbeatResult(true, true, "ok", "");
        }
        return new HeartbeatResult(false, true, json?["code"]?.ToString() ?? "",
            json?["message"]?.ToString() ?? "The license server refused the request.");
    }

    /// (success status, JSON object body or null); null when the platform was not reached.
    private static async Task<(bool Ok, JsonObject? Json)?> SendAsync(string name, string key)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post,
                $"{LicenseConfig.ResolvePlatformBaseUrl()}/api/v1/mt-store-manager/{name}");
            req.Headers.Add("x-app-key", LicenseConfig.AppKey);
            req.Headers.Add("x-app-id", LicenseConfig.AppId);
            req.Content = new StringContent(
                JsonSerializer.Serialize(new { key, storeId = DeviceId.Current }), Encoding.UTF8, "application/json");
            using var resp = await Http.SendAsync(req);
            var body = await resp.Content.ReadAsStringAsync();
            JsonObject? json = null;
            try { json = JsonNode.Parse(body) as JsonObject; } catch { }
            return (resp.IsSuccessStatusCode, json);
        }
        catch { return null; }
    }

    /// The payload of a licence whose signature verifies with the platform's key, else null.
    private static Payload? Verified(State? s)
    {
        if (s?.License == null || s.Signature == null) return null;
        try
        {
            var bytes = Convert.FromBase64String(s.License);
            using var rsa = RSA.Create();
            rsa.ImportFromPem(LicenseConfig.PublicKeyPem);
            if (!rsa.VerifyData(bytes, Convert.FromBase64String(s.Signature),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) return null;
            return JsonSerializer.Deserialize<Payload>(bytes, Json);
        }
        catch { return null; }
    }

    private static bool IsValid(Payload p)
    {
        var now = DateTimeOffset.UtcNow;
        return p.StoreId == DeviceId.Current && p.AppId == LicenseConfig.AppId
            && (p.SubscriptionEnd == null || p.SubscriptionEnd > now)
            && (p.GraceUntil == null || p.GraceUntil > now);
    }

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRONOR JalsaVo");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "license.json");
        }
    }

    private static State? Load()
    {
        try { return File.Exists(FilePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(FilePath), Json) : null; }
        catch { return null; }
    }

    private static void Save(State s)
    {
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(s, Json)); } catch { }
    }
}
