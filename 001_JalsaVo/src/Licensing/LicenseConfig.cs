namespace JalsaVo.Licensing;

public static class LicenseConfig
{
    public const string AppId = "mt-jalsavo";
    /// Production platform. The shipped app may override this at runtime
    /// via <see cref="ResolvePlatformBaseUrl"/> (platform-url.txt beside the exe).
    public const string PlatformBaseUrlDefault = "https://mt-themes.example";
    /// Per-product shared app key.
    public const string AppKey = "YOUR_APP_KEY";

    /// Platform base URL for THIS install:
    ///   1. <app>\platform-url.txt — deployment override.
    ///   2. Plain default.
    public static string ResolvePlatformBaseUrl()
    {
        try
        {
            // Read on every call, so an edited file takes effect on the next call without a
            // rebuild.
            var cfg = Path.Combine(AppContext.BaseDirectory, "platform-url.txt");
            if (File.Exists(cfg))
            {
                var u = File.ReadAllText(cfg).Trim();
                // Trailing slashes are stripped, so appending "/api/..." never produces a double
                // slash.
                if (!string.IsNullOrWhiteSpace(u)) return u.TrimEnd('/');
            }
        }
        catch { }
        // A missing file, a blank file or any read error falls back to the compiled default.
        return PlatformBaseUrlDefault.TrimEnd('/');
    }
    public const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnJfqIH9OknHzxWACaL2E\n" +
        "wssqQo2N/nzEJ+KCVhAoJuxIMIxEiOFI6dp9LCdIYM8QwVHKUtUYRBTGo0Blbzda\n" +
        "pyY0+6IVEQthr1z4R856gx3XMaFTgCnQ8r3T8ZHxNTSvRSmldc/XfSTsBU8R2g64\n" +
        "QAPTDw0E+HRMHVGRWsM7XM8oQJAi3U0RsiYpPDYuAQjF381se6Zmd9IKhEF/FQf/\n" +
        "5/IlUlWTXBTMnJOdvnq60XqeHvAIducG+6nGHN2V18gsvpTg2MH8ulmSJEKPkh6M\n" +
        "F6GzA6dS8IlzbIdUCCnWAq1QP3HgVdMzUWU79l4bI+UBbsKy5BlyvWaMadrZ4yi8\n" +
        "owIDAQAB\n" +
        "-----END PUBLIC KEY-----";
}
