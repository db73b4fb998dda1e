using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;

namespace JalsaVo.Services;

/// <summary>Opens Windows' share sheet for a file. A desktop window has no CoreWindow, so the
/// DataTransferManager is reached through its window-handle interop.</summary>
public static class ShareHelper
{
    public static async Task ShareFileAsync(nint hwnd, string path, string title, string description)
    {
        var file = await StorageFile.GetFileFromPathAsync(path);
        var manager = DataTransferManagerInterop.GetForWindow(hwnd);
        // The handler serves this one request and then detaches, so repeated shares do not stack.
        TypedEventHandler<DataTransferManager, DataRequestedEventArgs>? onRequested = null;
        onRequested = (sender, args) =>
        {
            sender.DataRequested -= onRequested;
            var data = args.Request.Data;
            data.Properties.Title = title;
            data.Properties.Description = description;
            data.SetStorageItems(new IStorageItem[] { file });
        };
        manager.DataRequested += onRequested;
        DataTransferManagerInterop.ShowShareUIForWindow(hwnd);
    }
}
