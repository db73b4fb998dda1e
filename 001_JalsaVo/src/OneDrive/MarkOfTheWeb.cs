using System.IO;

namespace JalsaVo.OneDrive;

/// <summary>
/// Windows marks a downloaded file as coming from the internet with a <c>Zone.Identifier</c>
/// stream, and Excel then opens it read-only in Protected View.
/// </summary>
public static class MarkOfTheWeb
{
    /// <summary>Removes the mark so Excel opens the workbook for editing; without one it does nothing.</summary>
    public static void Unblock(string path)
    {
        try { File.Delete(path + ":Zone.Identifier"); }
        catch { /* no stream, or a file system without streams: nothing to remove */ }
    }
}
