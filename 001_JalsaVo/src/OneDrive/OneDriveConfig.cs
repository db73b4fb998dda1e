namespace JalsaVo.OneDrive;

/// <summary>
/// OneDrive sync configuration. Resolved at runtime from
/// <c>AppContext.BaseDirectory/onedrive-clientid.txt</c> so that an installed
/// app can be re-pointed at a different Azure app registration without
/// rebuilding (useful until the production id is provisioned).
/// </summary>
public static class OneDriveConfig
{
    /// <summary>Default placeholder — register an app and override at runtime.</summary>
    public const string ClientIdDefault = "";

    /// <summary>
    /// Graph resolves the shared link itself; write access is what permits
    /// uploading edits back into the same file.
    /// </summary>
    public static readonly string[] Scopes =
    {
        "Files.ReadWrite.All",   // download + write back the shared sheet
        "User.Read",             // identity for the token cache account
    };

    /// <summary>
    /// The common endpoint accepts both work or school and personal Microsoft accounts.
    /// </summary>
    public const string Authority = "https://login.microsoftonline.com/common";

    /// <summary>
    /// Native apps listen on a loopback URI; MSAL opens the system browser and
    /// captures the redirect.
    /// </summary>
    public const string RedirectUri = "http://localhost";

    /// <summary>
    /// Returns the configured client id, or an empty string if none has been
    /// provisioned. Reads <c>onedrive-clientid.txt</c> next to the executable
    /// so an operator can swap the install's identity without rebuilding.
    /// </summary>
    public static string ResolveClientId()
    {
        try
        {
            // Read on every call, so a file dropped in beside the executable takes effect without
            // restarting, although an already built MSAL app keeps its id.
            var path = Path.Combine(AppContext.BaseDirectory, "onedrive-clientid.txt");
            if (File.Exists(path))
            {
                var content = File.ReadAllText(path).Trim();
                // A blank or whitespace-only file counts as not configured.
                if (!string.IsNullOrWhiteSpace(content))
                    return content;
            }
        }
        catch
        {
            // fall through to default
        }
        return ClientIdDefault;
    }

    /// <summary>
    /// Re-reads the file each time it is checked.
    /// </summary>
    public static bool IsConfigured => !string.IsNullOrWhiteSpace(ResolveClientId());
}
