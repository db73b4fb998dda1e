namespace JalsaVo.Licensing;

/// <summary>A newer release the platform offers (<see cref="UpdateChecker"/>).</summary>
public sealed record UpdateInfo(string Version, int VersionCode, string DownloadUrl, string Notes, bool Mandatory);
