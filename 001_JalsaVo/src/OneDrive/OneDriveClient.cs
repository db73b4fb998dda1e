using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Identity.Client;

namespace JalsaVo.OneDrive;

/// <summary>
/// Thin wrapper around MSAL + Microsoft Graph. The user signs in with their
/// own Microsoft account and the app then talks to OneDrive as that user, so
/// a shared link to a sheet owned by someone else resolves the same way it
/// does in the browser as long as the viewer has been granted access.
/// </summary>
public sealed class OneDriveClient
{
    /// <summary>Metadata returned when a shared link is resolved.</summary>
    public sealed record DriveItemRef(string DriveId, string ItemId, string Name);

    private const string Graph = "https://graph.microsoft.com/v1.0";
    /// <summary>
    /// One shared HttpClient for all requests; the five-minute timeout leaves room for large
    /// workbook downloads and uploads.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(5) };
    /// <summary>
    /// The entropy is mixed into DPAPI protection, so changing this string makes every existing
    /// cache unreadable and forces a fresh sign-in.
    /// </summary>
    private static readonly byte[] CacheEntropy = Encoding.UTF8.GetBytes("PelbeNex.v1.onedrive");

    private readonly string _cachePath;
    private IPublicClientApplication? _app;

    public OneDriveClient()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MT JalsaVo");
        Directory.CreateDirectory(dir);
        _cachePath = Path.Combine(dir, "onedrive.cache");
    }

    /// <summary>True once a client id is wired in; the app builds without one.</summary>
    public bool IsConfigured => OneDriveConfig.IsConfigured;

    private IPublicClientApplication App()
    {
        // The MSAL application and its cache hooks are built once per client and reused for every
        // call.
        if (_app is not null) return _app;
        if (!OneDriveConfig.IsConfigured)
            throw new InvalidOperationException("OneDrive غير مُهيّأ: أضِف الـ Client ID أولًا.");

        _app = PublicClientApplicationBuilder
            .Create(OneDriveConfig.ResolveClientId())
            .WithAuthority(OneDriveConfig.Authority, true)
            .WithRedirectUri(OneDriveConfig.RedirectUri)
            .Build();

        // The token cache is persisted encrypted for the current Windows user.
        _app.UserTokenCache.SetBeforeAccess(args =>
        {
            // Any failure to read or decrypt the cache is swallowed, leaving MSAL with an empty
            // cache so the next token request goes interactive.
            try
            {
                if (File.Exists(_cachePath))
                {
                    var data = ProtectedData.Unprotect(File.ReadAllBytes(_cachePath), CacheEntropy,
                        DataProtectionScope.CurrentUser);
                    // The stored cache is merged rather than replacing what MSAL already holds in
                    // memory.
                    args.TokenCache.DeserializeMsalV3(data, shouldClearExistingCache: false);
                }
            }
            catch { /* unreadable cache -> sign in again */ }
        });
        _app.UserTokenCache.SetAfterAccess(args =>
        {
            // Writes only when MSAL reports a change, so a silent token read does not rewrite the
            // file.
            if (!args.HasStateChanged) return;
            try
            {
                var data = ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), CacheEntropy,
                    DataProtectionScope.CurrentUser);
                // A failed write only costs a sign-in prompt on the next launch.
                File.WriteAllBytes(_cachePath, data);
            }
            catch { /* best effort */ }
        });
        return _app;
    }

    // ---------------------------------------------------------------- auth ---

    /// <summary>True when a signed-in account exists (cached refresh token).</summary>
    public async Task<bool> HasAccountAsync()
    {
        if (!OneDriveConfig.IsConfigured) return false;
        var accounts = await App().GetAccountsAsync();
        return accounts.Any();
    }

    /// <summary>
    /// Acquire an access token, silently when possible. The interactive fallback
    /// needs the owning window for the broker/embedded dialog.
    /// </summary>
    public async Task<string> GetTokenAsync(nint ownerWindow)
    {
        var app = App();
        // Only the first cached account is used; with several accounts the others are never tried
        // silently.
        var account = (await app.GetAccountsAsync()).FirstOrDefault();

        try
        {
            if (account is not null)
                return (await app.AcquireTokenSilent(OneDriveConfig.Scopes, account).ExecuteAsync()).AccessToken;
        }
        catch (MsalUiRequiredException)
        {
            // Silent refresh failed — fall through to an interactive prompt.
        }

        // Reached both when no account is cached and when silent acquisition needs UI; other MSAL
        // errors propagate to the caller.
        return (await app.AcquireTokenInteractive(OneDriveConfig.Scopes)
            .WithParentActivityOrWindow(ownerWindow)
            .ExecuteAsync()).AccessToken;
    }

    /// <summary>Sign out locally and forget the cached tokens.</summary>
    public async Task SignOutAsync()
    {
        var app = App();
        foreach (var account in await app.GetAccountsAsync())
            await app.RemoveAsync(account);

        // Deleting the file matters because RemoveAsync alone would let the next before-access
        // hook reload the tokens from disk.
        try { if (File.Exists(_cachePath)) File.Delete(_cachePath); } catch { /* best effort */ }
    }

    // ------------------------------------------------------------- shares ---

    /// <summary>
    /// Resolve a OneDrive sharing URL (/:x:/ /:w:/ /:u:/…) to its drive item id.
    /// This is what lets a link in the catalog work without hard-coding ids.
    /// </summary>
    public async Task<DriveItemRef> ResolveShareAsync(string shareUrl, nint ownerWindow)
    {
        var token = await GetTokenAsync(ownerWindow);

        // Graph's sharing endpoint takes the URL base64-url encoded, prefixed "u!".
        string encoded = EncodeShareUrl(shareUrl);
        using var req = new HttpRequestMessage(HttpMethod.Get,
            $"{Graph}/shares/{encoded}/driveItem?$select=id,name,parentReference");
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var resp = await Http.SendAsync(req);
        var body = await resp.Content.ReadAsStringAsync();
        // The body is read before the status check but only parsed on success.
        if (!resp.IsSuccessStatusCode)
            throw new InvalidOperationException($"تعذّر فتح الرابط من OneDrive ({(int)resp.StatusCode}).");

        var node = JsonNode.Parse(body) as JsonObject;
        var id = node?["id"]?.ToString() ?? throw new InvalidOperationException("استجابة غير متوقعة من Graph.");
        // The drive id comes from parentReference because the item may live in another user's
        // drive, so later calls address it by drive plus item.
        var driveId = node?["parentReference"]?["driveId"]?.ToString()
                      ?? throw new InvalidOperationException("تعذّر تحديد قرص الملف.");
        // With no name in the response the local copy is saved as sheet.xlsx.
        var name = node?["name"]?.ToString() ?? "sheet.xlsx";

        return new DriveItemRef(driveId, id, name);
    }

    /// <summary>Download the file content to a local path.</summary>
    public async Task DownloadAsync(DriveItemRef item, string destPath, nint ownerWindow)
    {
        var token = await GetTokenAsync(ownerWindow);

        using var req = new HttpRequestMessage(HttpMethod.Get,
            $"{Graph}/drives/{item.DriveId}/items/{item.ItemId}/content");
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        // Headers-only completion lets the body stream straight to disk instead of being buffered
        // in memory.
        using var resp = await Http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead);
        resp.EnsureSuccessStatusCode();

        await using var src = await resp.Content.ReadAsStreamAsync();
        // File.Create truncates any earlier copy at the same path.
        await using var dst = File.Create(destPath);
        await src.CopyToAsync(dst);
    }

    /// <summary>Upload the (edited) local file back to the same drive item.</summary>
    public async Task UploadAsync(DriveItemRef item, string srcPath, nint ownerWindow)
    {
        var token = await GetTokenAsync(ownerWindow);

        // Excel keeps the open workbook open for writing, so reading must share write access; an
        // IOException here (the file mid-save) is what the session's retry loop catches.
        await using var fs = File.Open(srcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using var content = new StreamContent(fs);
        content.Headers.ContentType = new MediaTypeHeaderValue(
            "application/octet-stream");

        using var req = new HttpRequestMessage(HttpMethod.Put,
            $"{Graph}/drives/{item.DriveId}/items/{item.ItemId}/content")
        { Content = content };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var resp = await Http.SendAsync(req);
        if (!resp.IsSuccessStatusCode)
            throw new InvalidOperationException($"تعذّر رفع الملف إلى OneDrive ({(int)resp.StatusCode}).");
    }

    private static string EncodeShareUrl(string url)
    {
        var bytes = Encoding.UTF8.GetBytes(url);
        // Base64url without padding: "+" becomes "-", "/" becomes "_" and trailing "=" are
        // dropped, e.g. "ab?" encodes to "YWI_".
        return "u!" + Convert.ToBase64String(bytes).TrimEnd('=').Replace('/', '_').Replace('+', '-');
    }
}
