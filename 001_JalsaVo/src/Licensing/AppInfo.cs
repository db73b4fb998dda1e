namespace JalsaVo.Licensing;

/// <summary>Identitas aplikasi. Tersentral di sini = vN.
/// Versi tajuk mengikuti SemVer: MAJOR.MINOR.PATCH.</summary>
public static class AppInfo
{
    public const string ProductName = "MT JalsaVo";

    // ⚠️ UPDATE PER RILIS — Version (SemVer) + VersionCode (angka monoton).
    public const string Version = "1.3.0";
    /// <summary>
    /// VersionCode must only grow between releases, even when Version changes in its minor or patch
    /// part; raise both together.
    /// </summary>
    public const int VersionCode = 4;
}
