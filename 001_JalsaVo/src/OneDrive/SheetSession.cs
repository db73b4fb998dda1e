using System.Diagnostics;

namespace JalsaVo.OneDrive;

/// <summary>
/// Keeps one shared OneDrive sheet in sync: the file is downloaded to a local
/// temp copy and opened in Excel, and every save is uploaded back to the same
/// drive item after a short debounce.
/// </summary>
public sealed class SheetSession : IAsyncDisposable
{
    /// <summary>Raised with a human status line whenever something changes.</summary>
    public event Action<string>? Status;

    private readonly OneDriveClient _client;
    private readonly OneDriveClient.DriveItemRef _item;
    private readonly string _localPath;
    private readonly nint _owner;
    private FileSystemWatcher? _watcher;
    private CancellationTokenSource? _debounce;
    private volatile bool _uploading;
    private volatile bool _disposed;
    private volatile bool _pending;
    private DateTime _lastUploadUtc;

    public string LocalPath => _localPath;
    public string Name => _item.Name;

    private SheetSession(OneDriveClient client, OneDriveClient.DriveItemRef item, string localPath, nint owner)
    {
        _client = client;
        _item = item;
        _localPath = localPath;
        _owner = owner;
        // The downloaded copy counts as sent, so a sheet closed without edits is not uploaded over
        // others' changes.
        _lastUploadUtc = File.GetLastWriteTimeUtc(localPath);
    }

    /// <summary>Resolve the shared link, download a local copy, watch it and open it in Excel.</summary>
    public static async Task<SheetSession> OpenAsync(OneDriveClient client, string shareUrl,
        nint owner, IProgress<string>? progress = null)
    {
        progress?.Report("Resolving link…");
        var item = await client.ResolveShareAsync(shareUrl, owner);

        var dir = Path.Combine(Path.GetTempPath(), "MT JalsaVo", "sheets");
        Directory.CreateDirectory(dir);
        // Two links whose files share a name map to the same local path, and the later download
        // overwrites the earlier copy.
        var localPath = Path.Combine(dir, item.Name);

        progress?.Report("Downloading…");
        await client.DownloadAsync(item, localPath, owner);
        // Opened before watching starts so the download itself does not trigger an upload.
        MarkOfTheWeb.Unblock(localPath);

        var session = new SheetSession(client, item, localPath, owner);
        session.StartWatching();
        progress?.Report("Opening in Excel…");
        session.OpenInExcel();
        return session;
    }

    private void OpenInExcel()
    {
        try
        {
            // Shell execute opens the file with whatever handler is registered for its extension.
            Process.Start(new ProcessStartInfo(_localPath) { UseShellExecute = true });
        }
        catch { /* best effort */ }
    }

    private void StartWatching()
    {
        var dir = Path.GetDirectoryName(_localPath)!;
        var file = Path.GetFileName(_localPath);
        _watcher = new FileSystemWatcher(dir, file)
        {
            NotifyFilter = NotifyFilters.Size | NotifyFilters.LastWrite,
            EnableRaisingEvents = true,
        };
        // Every Changed event restarts the debounce; Excel's multi-step save raises several.
        _watcher.Changed += (_, _) => DebouncedUpload();
    }

    /// <summary>Excel writes a file in several steps; upload once it has been quiet for a moment.</summary>
    private void DebouncedUpload()
    {
        // Cancelling the previous delay means only the last change in a two-second quiet window
        // uploads.
        _debounce?.Cancel();
        _debounce = new CancellationTokenSource();
        var token = _debounce.Token;
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(2), token);
                // Guards the gap between the delay ending and a cancel arriving.
                if (!token.IsCancellationRequested)
                    await UploadAsync();
            }
            catch (TaskCanceledException) { }
        }, token);
    }

    private async Task UploadAsync(bool flush = false)
    {
        // A change arriving mid-upload is queued and uploaded once the running upload ends.
        if (_uploading) _pending = true;
        if ((_disposed && !flush) || _uploading) return;
        _uploading = true;
        try
        {
            Status?.Invoke("Uploading changes…");
            // Up to five attempts 800 ms apart, about four seconds in all, and only IOException is
            // retried.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    // Taken before the upload, so a save made while it runs still counts as unsent.
                    var started = DateTime.UtcNow;
                    await _client.UploadAsync(_item, _localPath, _owner);
                    // Used at dispose to decide whether the local file has unsent changes.
                    _lastUploadUtc = started;
                    Status?.Invoke($"Saved to OneDrive • {DateTime.Now:HH:mm:ss}");
                    return;
                }
                catch (IOException)
                {
                    // Excel still holds the file — wait and retry.
                    await Task.Delay(800);
                }
            }
            Status?.Invoke("Could not upload (file in use). Will retry on next save.");
        }
        catch (Exception ex)
        {
            Status?.Invoke("Upload failed: " + ex.Message);
        }
        finally
        {
            _uploading = false;
            if (_pending && !_disposed) { _pending = false; DebouncedUpload(); }
        }
    }

    /// <summary>Stop watching and push any change not yet uploaded.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;

        if (_watcher is not null)
        {
            _watcher.EnableRaisingEvents = false;
            _watcher.Dispose();
        }
        _debounce?.Cancel();

        try
        {
            // Compares the file's UTC write time with the last successful upload, or with the
            // download when nothing was uploaded yet.
            if (File.GetLastWriteTimeUtc(_localPath) > _lastUploadUtc)
            {
                // Clears the flag so a still-running debounced upload cannot block the final
                // flush.
                _uploading = false;
                await UploadAsync(flush: true);
            }
        }
        catch { /* best effort */ }
    }
}

/// <summary>
/// Keeps exactly one session alive per shared link. Re-clicking a sheet returns
/// the existing session instead of downloading and launching a second Excel.
/// </summary>
public static class SheetSyncManager
{
    /// <summary>
    /// Keyed by the exact link string, so two spellings of one link open two sessions.
    /// </summary>
    private static readonly Dictionary<string, SheetSession> Active = new();

    public static bool IsActive(string shareUrl) => Active.ContainsKey(shareUrl);

    public static SheetSession? Get(string shareUrl) => Active.TryGetValue(shareUrl, out var s) ? s : null;

    /// <summary>Return the running session for a link, or open a new one.</summary>
    public static async Task<SheetSession> StartAsync(string shareUrl, nint owner,
        IProgress<string>? progress = null)
    {
        // Two calls before the first completes both miss here and each opens a session; the later
        // one is closed and the first keeps the slot.
        if (Active.TryGetValue(shareUrl, out var existing))
            return existing;

        var session = await SheetSession.OpenAsync(App.OneDrive, shareUrl, owner, progress);
        if (Active.TryGetValue(shareUrl, out existing))
        {
            await session.DisposeAsync();
            return existing;
        }
        Active[shareUrl] = session;
        return session;
    }

    public static async Task StopAsync(string shareUrl)
    {
        if (Active.Remove(shareUrl, out var session))
            await session.DisposeAsync();
    }
}
