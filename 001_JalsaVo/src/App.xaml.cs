using System;
using System.Threading.Tasks;
using JalsaVo.Licensing;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace JalsaVo;

public partial class App : Application
{
    public static LicenseManager License { get; } = new();
    public static LicenseEventStream LicenseStream { get; } = new();
    public static UpdateChecker Updater { get; } = new();
    public static OneDrive.OneDriveClient OneDrive { get; } = new();
    // Handle of the main window, for helpers that need a parent window.
    public static nint MainWindowHandle { get; private set; }
    private Window? _mainWindow;
    private ActivationWindow? _activationWindow;
    private DispatcherQueue? _dispatcher;
    private DispatcherQueueTimer? _heartbeatTimer;
    private bool _locked;
    private bool _activatedOnce;

    // Heartbeat re-checks entitlement every 6 hours. Revocation also arrives via
    // the event stream; this is the safety net. An offline check leaves the user alone.
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromHours(6);

    public App()
    {
        InitializeComponent();
    }

    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        _dispatcher = DispatcherQueue.GetForCurrentThread();
        // Unsubscribing first means repeated wiring never adds a second handler. StartEnforcement
        // relies on the same pattern.
        LicenseStream.ModeChanged -= OnModeChanged;
        LicenseStream.ModeChanged += OnModeChanged;

        // A cached activation wins, then the cached free mode, otherwise the key prompt.
        // RefreshModeAsync corrects this once the server answers.
        if (License.CheckCached() == LicenseStatus.Activated)
            OpenMain();
        else if (AccessMode.IsFree)
            OpenMain();                          // "free" mode: no license prompt
        else
            OpenActivation(null);

        // Learn whether this device is free or licensed. Updates live after that.
        _ = RefreshModeAsync();
    }

    private void OpenActivation(string? lockedReason)
    {
        var activation = new ActivationWindow(lockedReason);
        _activationWindow = activation;

        // Connect before any prompt so the mode-change listener is live while
        // the activation window is shown.
        LicenseStream.Start(License.CachedKey);

        activation.LicenseActivated += () =>
        {
            // This is set before Close so the Closed handler below does not exit the app.
            _activatedOnce = true;
            // This is cleared so GateForPaid can raise a new gate later.
            _activationWindow = null;
            OpenMain();
            // Closing after OpenMain means _mainWindow is already set when Closed fires.
            activation.Close();
        };

        // If the user closes the activation window without activating AND we never
        // launched the main window, exit the app.
        activation.Closed += (_, _) =>
        {
            // Closed also fires when code closes this window (success, free session). This check
            // limits Exit to a user closing it without a key.
            if (_mainWindow == null && !_activatedOnce)
                Exit();
        };
        activation.Activate();
    }

    private void OpenMain()
    {
        _locked = false;
        var window = new MainWindow();
        _mainWindow = window;
        MainWindowHandle = WinRT.Interop.WindowNative.GetWindowHandle(window);
        window.Activate();
        StartEnforcement();
        var profilePrompt = EnsureProfileAsync(window);
        _ = CheckForUpdatesAsync(profilePrompt);
    }

    // Make sure the customer profile is complete. A complete profile in the cloud
    // is saved locally; otherwise the user is asked with a dismissible dialog.
    private static async Task EnsureProfileAsync(MainWindow main)
    {
        var key = License.CachedKey;
        // With no key (free mode) there is no profile to sync.
        if (string.IsNullOrWhiteSpace(key)) return;

        if (!Profile.ProfileStore.Current.IsComplete)
        {
            var cloud = await Profile.ProfileStore.PullAsync(key);
            if (cloud != null && cloud.IsComplete)
            {
                Profile.ProfileStore.SaveLocal(cloud);  // fills this device; nothing to ask
                return;
            }
        }

        // Checked again because the cloud pull can return null or an incomplete profile.
        if (Profile.ProfileStore.Current.IsComplete) return;

        if (main.Content is not FrameworkElement fe) return;
        // The dialog needs a XamlRoot, which is only available after load. The handler detaches
        // itself so it runs once.
        if (!fe.IsLoaded)
        {
            var loaded = new TaskCompletionSource();
            RoutedEventHandler onLoaded = null!;
            onLoaded = (_, _) => { fe.Loaded -= onLoaded; loaded.TrySetResult(); };
            fe.Loaded += onLoaded;
            await loaded.Task;
        }
        if (fe.XamlRoot == null) return;

        await Profile.ProfileDialog.ShowAsync(fe.XamlRoot, key, firstRun: true);
    }

    // Wire the instant-revocation stream and the periodic safety heartbeat.
    private void StartEnforcement()
    {
        LicenseStream.Revoked -= OnRevoked;
        LicenseStream.Revoked += OnRevoked;
        LicenseStream.ModeChanged -= OnModeChanged;
        LicenseStream.ModeChanged += OnModeChanged;

        var key = License.CachedKey;
        LicenseStream.Start(key);

        // The old timer is stopped so repeated OpenMain calls never leave two heartbeats running.
        // Without a key, no heartbeat is started.
        _heartbeatTimer?.Stop();
        if (string.IsNullOrWhiteSpace(key)) return;

        _heartbeatTimer = _dispatcher!.CreateTimer();
        _heartbeatTimer.Interval = HeartbeatInterval;
        _heartbeatTimer.IsRepeating = true;
        _heartbeatTimer.Tick += async (_, _) => await RunHeartbeatAsync();
        _heartbeatTimer.Start();
    }

    // Pick up whether this device is free or licensed. Offline ⇒ keep last known.
    private async Task RefreshModeAsync()
    {
        var mode = await AccessMode.FetchAsync();
        if (mode == null) return;
        // ApplyMode touches windows, so it is marshalled onto the UI thread.
        _dispatcher?.TryEnqueue(() => ApplyMode(mode));
    }

    // Mode change — free⇄paid, pushed live. Re-gates the app when it flips.
    private void OnModeChanged(string mode)
    {
        _dispatcher?.TryEnqueue(() => ApplyMode(mode));
    }

    private void ApplyMode(string mode)
    {
        AccessMode.SaveCached(mode);
        var licensed = License.CheckCached() == LicenseStatus.Activated;

        if (mode == "free")
        {
            // Freed (or startup free): let the app in without asking for a key.
            if (_mainWindow == null)
                OpenFreeSession();
        }
        else if (!licensed && _mainWindow != null)
        {
            // Dropped back to paid: stop working and wait for a key.
            GateForPaid("This app now requires a license key.");
        }
    }

    private void OpenFreeSession()
    {
        if (_mainWindow != null) return;        // already on screen
        _locked = false;
        _activatedOnce = true;

        // The gate is detached before OpenMain and closed after it, so its Closed handler sees a
        // main window and does not exit.
        var activation = _activationWindow;     // may be gating right now
        _activationWindow = null;
        OpenMain();
        activation?.Close();
    }

    // Close the work window and show activation again (access/policy changed).
    private void GateForPaid(string reason)
    {
        if (_activationWindow != null) return;  // gate already up
        var main = _mainWindow;
        _mainWindow = null;
        OpenActivation(reason);
        main?.Close();
    }

    private async Task RunHeartbeatAsync()
    {
        var result = await License.HeartbeatAsync();
        // A successful or offline check changes nothing.
        if (result.Ok || !result.Online) return;

        // Only lock for a definitive server verdict, not a transient error.
        var definitive = result.Code is "blocked" or "expired" or "store_mismatch" or "invalid_key" or "not_activated";
        if (definitive)
            Lock(string.IsNullOrWhiteSpace(result.Message)
                ? "The license has been stopped."
                : result.Message);
    }

    // Instant cut-off pushed by the server.
    private void OnRevoked(string reason)
    {
        // Revocation can arrive off the UI thread.
        _dispatcher?.TryEnqueue(() =>
            Lock(string.IsNullOrWhiteSpace(reason)
                ? "This device's license has been revoked."
                : reason));
    }

    public void DeactivateAndRelock()
    {
        Lock("You have signed out of the license on this device. Enter a key to reactivate.");
    }

    private void Lock(string reason)
    {
        // Further revocations or heartbeat verdicts are ignored until OpenMain or OpenFreeSession
        // clears the flag.
        if (_locked) return;           // a hard block is already shown
        _locked = true;

        // Stream and timer stop first so no new verdict triggers during the lock.
        LicenseStream.Stop();
        _heartbeatTimer?.Stop();
        License.Deactivate();
        // Customer info is tied to the key — drop it on a hard block / sign-out.
        Profile.ProfileStore.Forget();
        OpenActivation(reason);
        _mainWindow?.Close();
        _mainWindow = null;
    }

    // Non-blocking startup update probe. Nothing found ⇒ no-op. For mandatory
    // builds the app exits after the download is opened. Only one ContentDialog can be open at a
    // time, so the offer waits for the profile prompt to close and for the window to load.
    private async Task CheckForUpdatesAsync(Task profilePrompt)
    {
        try
        {
            var info = await Updater.CheckAsync();
            // WhenAny waits for the prompt without rethrowing its failure.
            await Task.WhenAny(profilePrompt);
            // The main window can be gone if a lock happened while the probe was running.
            if (info == null || _mainWindow == null) return;
            if (_mainWindow.Content is not FrameworkElement fe) return;
            if (!fe.IsLoaded)
            {
                var loaded = new TaskCompletionSource();
                fe.Loaded += (_, _) => loaded.TrySetResult();
                await loaded.Task;
            }

            var dialog = new ContentDialog
            {
                XamlRoot = fe.XamlRoot,
                Title = $"Update available ({info.Version})",
                Content = string.IsNullOrWhiteSpace(info.Notes) ? "A newer version of the program is available." : info.Notes,
                PrimaryButtonText = "Download update",
                CloseButtonText = info.Mandatory ? null : "Later",
                DefaultButton = ContentDialogButton.Primary
            };
            var res = await dialog.ShowAsync();
            if (res == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(info.DownloadUrl))
            {
                await Windows.System.Launcher.LaunchUriAsync(new Uri(info.DownloadUrl));
                // Exit happens only after the download has been opened.
                if (info.Mandatory) Exit();
            }
        }
        catch { /* never break the app over an update probe */ }
    }
}
