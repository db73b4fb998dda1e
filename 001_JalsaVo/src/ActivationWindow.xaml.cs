/*
 * Collects an activation key, submits it through App.License.ActivateAsync and reports each stage
 * in one InfoBar. The constructor pre-fills any cached key and shows a warning when given a
 * lockedReason. Activate_Click rejects blank input, blocks overlapping attempts, and raises
 * LicenseActivated only on a successful result; failures stay on screen for a retry.
 */
using System;
using JalsaVo.Licensing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JalsaVo;

// Standalone window shown at launch until device activation succeeds.
// On success it raises LicenseActivated; App.xaml.cs then opens the main window.
// `lockedReason` is set when re-shown because the license was stopped.
public sealed partial class ActivationWindow : Window
{
    /// <summary>
    /// True while one activation attempt is awaiting; a click arriving during that await returns
    /// early instead of starting a second request.
    /// </summary>
    private bool _busy;

    public event Action? LicenseActivated;

    public ActivationWindow(string? lockedReason = null)
    {
        InitializeComponent();
        ExtendsContentIntoTitleBar = true;
        AppWindow.Resize(new Windows.Graphics.SizeInt32(560, 680));
        Title = "MT JalsaVo";
        DeviceText.Text = $"Device: {DeviceId.FriendlyName}  ({DeviceId.Current})";

        // Pre-fill the cached key so re-activation stays easy.
        var cached = App.License.CachedKey;
        if (!string.IsNullOrWhiteSpace(cached))
            KeyBox.Text = cached;

        if (!string.IsNullOrWhiteSpace(lockedReason))
            ShowStatus(InfoBarSeverity.Warning, "License stopped", lockedReason!);
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        if (_busy) return;
        // A null Text becomes empty, so the blank check below handles both null and
        // whitespace-only keys.
        var key = (KeyBox.Text ?? "").Trim();
        if (string.IsNullOrWhiteSpace(key))
        {
            ShowStatus(InfoBarSeverity.Error, "Note", "Enter your activation key first.");
            return;
        }
        _busy = true;
        ActivateButton.IsEnabled = false;
        ShowStatus(InfoBarSeverity.Informational, "", "Activating...");
        try
        {
            var result = await App.License.ActivateAsync(key);
            if (result.Ok)
            {
                ShowStatus(InfoBarSeverity.Success, "Done", "Activated successfully.");
                // Raised after the success status is set; the App handler closes this window in
                // response.
                LicenseActivated?.Invoke();
            }
            else
            {
                ShowStatus(InfoBarSeverity.Error, "Activation failed", result.Message);
            }
        }
        catch (Exception ex)
        {
            ShowStatus(InfoBarSeverity.Error, "Error", ex.Message);
        }
        finally
        {
            // Runs after success, failure or exception alike, so the button is always usable
            // again.
            _busy = false;
            ActivateButton.IsEnabled = true;
        }
    }

    private void ShowStatus(InfoBarSeverity severity, string title, string message)
    {
        StatusBar.Severity = severity;
        StatusBar.Title = title;
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }
}
