using System;
using System.Net.Http;
using System.Text.Json.Nodes;

namespace JalsaVo.Licensing;

/// <summary>
/// Checks whether a newer JalsaVo build is available (backend <c>GET /version</c>).
/// </summary>
public sealed class UpdateChecker
{
    /// <summary>
    /// One shared client for every check, so repeated calls reuse connections; a stalled backend
    /// gives up after 15 seconds and lands in the catch.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    public async System.Threading.Tasks.Task<UpdateInfo?> CheckAsync()
    {
        try
        {
            var url = $"{LicenseConfig.ResolvePlatformBaseUrl()}/api/v1/mt-store-manager/version";
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            req.Headers.Add("x-app-key", LicenseConfig.AppKey);
            req.Headers.Add("x-app-id", LicenseConfig.AppId);
            using var resp = await Http.SendAsync(req);
            var body = await resp.Content.ReadAsStringAsync();
            // A body that is not a JSON object, such as an array or a bare value, counts as no
            // update.
            if (JsonNode.Parse(body) is not JsonObject json) return null;

            bool hasRelease = json["hasRelease"]?.GetValue<bool?>() ?? false;
            int code = json["versionCode"]?.GetValue<int?>() ?? 0;
            // Missing fields read as false and 0, so a partial reply never reports an update; only
            // a release whose code is above AppInfo.VersionCode is offered.
            if (!hasRelease || code <= AppInfo.VersionCode) return null;

            return new UpdateInfo(
                json["version"]?.ToString() ?? "",
                code,
                json["downloadUrl"]?.ToString() ?? "",
                json["notes"]?.ToString() ?? "",
                json["mandatory"]?.GetValue<bool?>() ?? false);
        }
        catch
        {
            return null; // offline / backend down → fail open, never bother the user
        }
    }
}
