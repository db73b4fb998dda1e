namespace JalsaVo.Projects;

/// <summary>Hasil panggilan API yang terklasifikasi.</summary>
public enum ApiOutcome
{
    /// <summary>
    /// Only Ok means the call succeeded; every other member names a failure category.
    /// </summary>
    Ok,
    Offline,
    Conflict,
    Forbidden,
    NotFound,
    NeedsUsername,
    Rejected
}
