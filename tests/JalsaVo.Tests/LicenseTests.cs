using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalsaVo.Licensing;

namespace JalsaVo.Tests;

/// The licence client and the platform code beside it, against a loopback platform. No private key
/// of the platform is here: every licence these tests make is signed with a key of their own.
public sealed class LicenseTests : IDisposable
{
    private const string Key = "JV-TEST-0000-1111-2222";
    internal static readonly string StateFile = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PRIRONOR JalsaVo", "license.json");

    private readonly LicenseManager _license = new();

    public LicenseTests()
    {
        if (File.Exists(StateFile)) File.Delete(StateFile);
    }

    public void Dispose() => LoopbackPlatform.Clear();

    /// A licence for this app, valid for a year, as the platform would send it but signed with a
    /// test key; `alter` changes the payload after signing.
    private static (string License, string Signature) TestSigned(string storeId, Func<string, string>? alter = null)
    {
        var payload = JsonSerializer.Serialize(new
        {
            key = Key, appId = LicenseConfig.AppId, storeId, licenseType = "subscription",
            subscriptionEnd = DateTimeOffset.UtcNow.AddYears(1), graceUntil = DateTimeOffset.UtcNow.AddDays(30),
        });
        using var rsa = RSA.Create(2048);
        var signature = rsa.SignData(Encoding.UTF8.GetBytes(payload), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var sent = alter?.Invoke(payload) ?? payload;
        return (Convert.ToBase64String(Encoding.UTF8.GetBytes(sent)), Convert.ToBase64String(signature));
    }

    private static string Json(object o) => JsonSerializer.Serialize(o);

    [Fact]
    public async Task RefusedActivation_GivesServerVerdict_AndStoresNothing()
    {
        using var platform = new LoopbackPlatform((_, _) => (403, Json(new { code = "invalid_key", message = "Unknown key." })));

        var r = await _license.ActivateAsync(Key);

        Assert.Equal((false, "invalid_key", "Unknown key."), (r.Ok, r.Code, r.Message));
        var (method, path, body) = Assert.Single(platform.Requests);
        Assert.Equal(("POST", "/api/v1/mt-store-manager/activate"), (method, path));
        Assert.Contains(Key, body);
        Assert.False(File.Exists(StateFile));
        Assert.Equal(LicenseStatus.NeedsActivation, _license.CheckCached());
        Assert.Null(_license.GetLocalInfo());
    }

    [Fact]
    public async Task ActivationAnswer_NotSignedByPlatform_IsRefused()
    {
        var (license, signature) = TestSigned(DeviceId.Current);
        using var platform = new LoopbackPlatform((_, _) => (200, Json(new { license, signature })));

        var r = await _license.ActivateAsync(Key);

        Assert.False(r.Ok);
        Assert.False(File.Exists(StateFile));
        Assert.Equal(LicenseStatus.NeedsActivation, _license.CheckCached());
    }

    [Fact]
    public async Task UnreachablePlatform_GivesOfflineResult()
    {
        LoopbackPlatform.Offline();

        var a = await _license.ActivateAsync(Key);
        var h = await _license.HeartbeatAsync();

        Assert.False(a.Ok);
        Assert.Contains("could not be reached", a.Message);
        Assert.Equal((false, false), (h.Ok, h.Online));
        Assert.Equal(LicenseStatus.NeedsActivation, _license.CheckCached());
    }

    [Fact]
    public async Task Heartbeat_DefinitiveVerdict_IsOnlineWithItsCode()
    {
        using var platform = new LoopbackPlatform((path, _) => path.EndsWith("/heartbeat")
            ? (403, Json(new { code = "blocked", message = "Blocked by the store." }))
            : (404, "{}"));

        var r = await _license.HeartbeatAsync();

        Assert.Equal((false, true, "blocked", "Blocked by the store."), (r.Ok, r.Online, r.Code, r.Message));
    }

    [Theory]
    [InlineData(false)] // altered after signing
    [InlineData(true)]  // for another device
    public void StoredLicence_AlteredOrForAnotherDevice_NeedsActivation(bool otherDevice)
    {
        var (license, signature) = otherDevice
            ? TestSigned("DEV-0123456789abcdef")
            : TestSigned(DeviceId.Current, p => p.Replace("subscription", "lifetime"));
        Directory.CreateDirectory(Path.GetDirectoryName(StateFile)!);
        File.WriteAllText(StateFile, Json(new { key = Key, license, signature }));

        Assert.Equal(LicenseStatus.NeedsActivation, _license.CheckCached());
        Assert.Null(_license.GetLocalInfo());
        Assert.Equal(Key, _license.CachedKey);
    }

    [Fact]
    public async Task Deactivate_KeepsKey_DropsLicence_AndTellsPlatform()
    {
        var told = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        using var platform = new LoopbackPlatform((path, body) => { told.TrySetResult(path + " " + body); return (200, "{}"); });
        var (license, signature) = TestSigned(DeviceId.Current);
        Directory.CreateDirectory(Path.GetDirectoryName(StateFile)!);
        File.WriteAllText(StateFile, Json(new { key = Key, license, signature }));

        _license.Deactivate();

        Assert.Equal(Key, _license.CachedKey);
        Assert.DoesNotContain(signature, File.ReadAllText(StateFile));
        var request = await told.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.StartsWith("/api/v1/mt-store-manager/deactivate", request);
        Assert.Contains(Key, request);
    }

    [Fact]
    public async Task AccessMode_KeepsNamedMode_IgnoresUnknown()
    {
        var mode = "free";
        using var platform = new LoopbackPlatform((_, _) => (200, Json(new { mode })));
        try
        {
            Assert.Equal("free", await AccessMode.FetchAsync());
            Assert.True(AccessMode.IsFree);

            mode = "trial";
            Assert.Null(await AccessMode.FetchAsync());
            Assert.Equal(AccessMode.Free, AccessMode.Cached);
        }
        finally { AccessMode.SaveCached(AccessMode.Paid); }
    }

    [Fact]
    public async Task EventStream_RaisesModeChangedThenRevokedWithReason()
    {
        using var platform = new LoopbackPlatform((path, _) => path.EndsWith("/events")
            ? (200, ": hello\n\nevent: mode\ndata: {\"mode\":\"free\"}\n\nevent: revoked\ndata: {\"reason\":\"Refunded.\"}\n\n")
            : (404, "{}"));
        var stream = new LicenseEventStream();
        var modes = new List<string>();
        var revoked = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        stream.ModeChanged += m => modes.Add(m);
        stream.Revoked += reason => revoked.TrySetResult(reason);

        stream.Start(Key);
        try
        {
            Assert.Equal("Refunded.", await revoked.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "free" }, modes);
        }
        finally { stream.Stop(); }
    }
}
