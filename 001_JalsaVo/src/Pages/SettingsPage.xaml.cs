/*
 * Fills read-only text blocks from the stored profile and the local license record once, when the
 * page is built, and handles three buttons: edit profile, check for update, and deactivate. The
 * profile text is reloaded only after the edit dialog reports a save. The update check disables
 * its button and shows a spinner until it ends, and it reports every result through one info bar.
 * Deactivation passes to the app only after a confirm dialog.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using JalsaVo.Licensing;
using JalsaVo.Profile;

namespace JalsaVo.Pages;

public sealed partial class SettingsPage : Page
{
    public SettingsPage()
    {
        InitializeComponent();
        LoadLicense();
        LoadProfile();
        VersionText.Text = $"PRIRONOR JalsaVo  ·  v{AppInfo.Version}";
    }

    private void LoadProfile()
    {
        var p = ProfileStore.Current;
        // The name shows alone when no username is set; otherwise "@username" follows it, e.g.
        // "Ana Ruiz   @ana".
        ProfileNameText.Text = string.IsNullOrWhiteSpace(p.Username)
            ? Dash(p.FullName) : $"{Dash(p.FullName)}   @{p.Username}";
        // Blank parts are dropped before joining, so no stray separator appears; if both parts are
        // blank, the empty join becomes a dash.
        ProfileOfficeText.Text = Dash(string.Join(" — ",
            new[] { p.JobTitle, p.OfficeName }.Where(s => !string.IsNullOrWhiteSpace(s))));
        ProfileContactText.Text = Dash(string.Join("  ·  ",
            new[] { p.Phone, p.Email }.Where(s => !string.IsNullOrWhiteSpace(s))));
    }

    private async void EditProfile_Click(object sender, RoutedEventArgs e)
    {
        // A false result means the dialog was not saved, so nothing is reloaded and no banner is
        // shown.
        var saved = await ProfileDialog.ShowAsync(XamlRoot, App.License.CachedKey, firstRun: false);
        if (!saved) return;
        LoadProfile();
        ProfileBar.Severity = InfoBarSeverity.Success;
        ProfileBar.Title = "Saved";
        ProfileBar.Message = "Your details were saved and linked to your license key.";
        ProfileBar.IsOpen = true;
    }

    /// <summary>
    /// Shared placeholder for null, empty or whitespace values; the null-forgiving operator holds
    /// because the null case is caught first.
    /// </summary>
    internal static string Dash(string? s) => string.IsNullOrWhiteSpace(s) ? "—" : s!;

    private void LoadLicense()
    {
        var license = App.License.GetLocalInfo();
        // With no local record, only status and device are set, and the key, type, expiry and
        // grace fields keep their markup defaults.
        if (license is null)
        {
            StatusText.Text = "Not activated";
            DeviceText.Text = $"{DeviceId.FriendlyName}  ({DeviceId.Current})";
            return;
        }
        KeyText.Text = Mask(license.Key);
        // "subscription" is matched in any letter case; a literal dash stays a dash, and any other
        // value reads as Lifetime.
        TypeText.Text = license.LicenseType.Equals("subscription", StringComparison.OrdinalIgnoreCase)
            ? "Subscription"
            : license.LicenseType == "—" ? "—" : "Lifetime";
        ExpiryText.Text = license.SubscriptionEnd is null ? "No expiry (lifetime)"
            : license.SubscriptionEnd.Value.LocalDateTime.ToString("yyyy-MM-dd");
        GraceText.Text = license.GraceUntil is null ? "—"
            : license.GraceUntil.Value.LocalDateTime.ToString("yyyy-MM-dd HH:mm");
        DeviceText.Text = $"{DeviceId.FriendlyName}  ({license.DeviceId})";
    }

    private static string Mask(string key)
    {
        // Keys shorter than 13 characters are shown whole; a 20-character key keeps its first 9
        // and last 4, so 7 are hidden behind the ellipsis.
        if (string.IsNullOrEmpty(key) || key.Length < 13) return key;
        return key.Substring(0, 9) + "…" + key[^4..];
    }

    private async void CheckUpdate_Click(object sender, RoutedEventArgs e)
    {
        UpdateButton.IsEnabled = false;
        UpdateRing.IsActive = true;
        UpdateBar.IsOpen = false;
        try
        {
            var info = await App.Updater.CheckAsync();
            if (info is null)
            {
                ShowUpdate(InfoBarSeverity.Success, "Up to date", "You are running the latest version.");
                return;
            }
            ShowUpdate(InfoBarSeverity.Informational, $"Update available (v{info.Version})",
                string.IsNullOrWhiteSpace(info.Notes) ? "A newer version is available." : info.Notes);

            // This is set after ShowUpdate, which clears the action button, so only the
            // update-available message carries Download.
            UpdateBar.ActionButton = new Button { Content = "Download" };
            UpdateBar.ActionButton.Click += async (_, _) =>
            {
                // The lambda captures this check's info, so the button opens that URL; a blank URL
                // makes the click do nothing.
                if (!string.IsNullOrWhiteSpace(info.DownloadUrl))
                    await Windows.System.Launcher.LaunchUriAsync(new Uri(info.DownloadUrl));
            };
        }
        catch
        {
            // Any exception from the check lands here with the same message, not only failures to
            // reach the server.
            ShowUpdate(InfoBarSeverity.Error, "Check failed", "Could not reach the update server. Try again later.");
        }
        finally
        {
            // Runs on every path, including the early up-to-date return, so the button is
            // re-enabled once the check ends.
            UpdateRing.IsActive = false;
            UpdateButton.IsEnabled = true;
        }
    }

    private void ShowUpdate(InfoBarSeverity severity, string title, string message)
    {
        UpdateBar.ActionButton = null;
        UpdateBar.Severity = severity;
        UpdateBar.Title = title;
        UpdateBar.Message = message;
        UpdateBar.IsOpen = true;
    }

    private async void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Deactivate license?",
            Content = "The program will lock and ask for an activation key. Use this when moving to another device.",
            PrimaryButtonText = "Deactivate",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        // Close is the default button; the app method is reached only through Primary, and the
        // null-conditional skips it when the current application is not an App.
        if (await dlg.ShowAsync() == ContentDialogResult.Primary)
        {
            (Microsoft.UI.Xaml.Application.Current as App)?.DeactivateAndRelock();
        }
    }
}
