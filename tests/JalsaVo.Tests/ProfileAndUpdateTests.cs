using JalsaVo.Licensing;
using JalsaVo.OneDrive;
using JalsaVo.Profile;

namespace JalsaVo.Tests;

public class ProfileAndUpdateTests
{
    private static UserProfile Complete() => new()
    {
        Username = "alex.morgan", FullName = "Alex Morgan", Phone = "+20 10 1234 5678", Email = "alex@example.com",
    };

    [Fact]
    public void IsComplete_needs_the_four_required_fields()
    {
        Assert.True(Complete().IsComplete);
        foreach (var blank in new Action<UserProfile>[]
                 { p => p.Username = " ", p => p.FullName = "", p => p.Phone = "", p => p.Email = "" })
        {
            var p = Complete();
            blank(p);
            Assert.False(p.IsComplete);
        }
    }

    [Fact]
    public void ReportTitle_falls_back_from_full_name_to_office_to_product()
    {
        Assert.Equal("Alex Morgan", new UserProfile { FullName = "Alex Morgan", OfficeName = "Nile Eng." }.ReportTitle);
        Assert.Equal("Nile Eng.", new UserProfile { OfficeName = "Nile Eng." }.ReportTitle);
        Assert.Equal(AppInfo.ProductName, new UserProfile().ReportTitle);
    }

    [Fact]
    public void A_profile_saved_under_one_key_is_not_handed_out_under_another()
    {
        var state = LicenseTests.StateFile;
        Directory.CreateDirectory(Path.GetDirectoryName(state)!);
        try
        {
            File.WriteAllText(state, "{\"key\":\"KEY-A\"}");   // the key last activated here
            ProfileStore.SaveLocal(Complete());
            ProfileStore.Forget();
            Assert.Equal("Alex Morgan", ProfileStore.Current.FullName);

            File.WriteAllText(state, "{\"key\":\"KEY-B\"}");
            ProfileStore.Forget();
            Assert.False(ProfileStore.Current.IsComplete);
        }
        finally { File.Delete(state); ProfileStore.Clear(); }
    }

    [Theory]
    [InlineData("Alex.Morgan", null)]
    [InlineData("a-1", null)]
    [InlineData("", "Username is required.")]
    [InlineData("ab", "Username must be 3 to 20 characters.")]
    [InlineData("abcdefghijklmnopqrstu", "Username must be 3 to 20 characters.")]
    [InlineData(".alex", "Lowercase letters and numbers only; . _ - allowed in the middle.")]
    [InlineData("alex morgan", "Lowercase letters and numbers only; . _ - allowed in the middle.")]
    public void ValidateUsername_rules(string username, string? error) =>
        Assert.Equal(error, ProfileStore.ValidateUsername(username));

    [Theory]
    [InlineData(200, true)]   // accepted: stored
    [InlineData(503, true)]   // server trouble: stored, pending sync
    [InlineData(422, false)]  // rejected: not stored, the server's message shown
    public async Task SaveAndPushAsync_stores_unless_the_server_rejects(int status, bool stored)
    {
        ProfileStore.Clear();
        using var platform = new LoopbackPlatform((_, _) => (status, "{\"message\":\"Username taken\"}"));
        var result = await ProfileStore.SaveAndPushAsync(Complete(), "KEY-1");

        Assert.Equal(status == 200, result.Ok);
        Assert.Equal(!stored, result.Rejected);
        if (!stored) Assert.Equal("Username taken", result.Message);
        Assert.Equal(stored, ProfileStore.Current.IsComplete);
        Assert.Contains(platform.Requests, r => r.Path == "/api/v1/mt-store-manager/profile" && r.Body.Contains("alex.morgan"));
    }

    [Fact]
    public async Task SaveAndPushAsync_offline_keeps_the_profile()
    {
        ProfileStore.Clear();
        LoopbackPlatform.Offline();
        try
        {
            var result = await ProfileStore.SaveAndPushAsync(Complete(), "KEY-1");
            Assert.False(result.Ok);
            Assert.False(result.Rejected);
            Assert.True(ProfileStore.Current.IsComplete);
        }
        finally { LoopbackPlatform.Clear(); }
    }

    [Fact]
    public async Task UpdateChecker_offers_only_a_higher_version_code()
    {
        var body = "";
        using var platform = new LoopbackPlatform((_, _) => (200, body));

        body = "{\"hasRelease\":true,\"version\":\"1.4.0\",\"versionCode\":5,\"downloadUrl\":\"https://example.com/x.msi\",\"notes\":\"Fixes\",\"mandatory\":true}";
        var info = await new UpdateChecker().CheckAsync();
        Assert.Equal(new UpdateInfo("1.4.0", 5, "https://example.com/x.msi", "Fixes", true), info);
        Assert.Equal("/api/v1/mt-store-manager/version", platform.Requests[0].Path);

        body = "{\"hasRelease\":true,\"version\":\"1.3.0\",\"versionCode\":4}";
        Assert.Null(await new UpdateChecker().CheckAsync());
        body = "[1,2]";
        Assert.Null(await new UpdateChecker().CheckAsync());
    }

    [Fact]
    public void SheetCatalog_reads_sheets_json_beside_the_program()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "sheets.json");
        var shipped = File.ReadAllText(path);
        try
        {
            File.WriteAllText(path, """
                { "categories": [ { "id": "elec", "name": "Electrical",
                    "sheets": [ { "name": "Loads", "shareUrl": "https://1drv.ms/x/s!abc" } ] },
                  { "Id": "mech", "Name": "Mechanical" } ] }
                """);
            var catalog = SheetCatalog.Load();
            Assert.Equal(2, catalog.Categories.Count);
            Assert.Equal("https://1drv.ms/x/s!abc", catalog.Category("elec")!.Sheets.Single().ShareUrl);
            Assert.Equal("Mechanical", catalog.Category("mech")!.Name);
            Assert.Null(catalog.Category("none"));

            File.WriteAllText(path, "{ broken");
            Assert.Empty(SheetCatalog.Load().Categories);
        }
        finally { File.WriteAllText(path, shipped); }
    }
}
