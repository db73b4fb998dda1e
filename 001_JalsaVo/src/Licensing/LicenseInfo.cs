namespace JalsaVo.Licensing;

/// <summary>The stored licence as Settings shows it; LicenseType is "—" when the licence names none.</summary>
public sealed record LicenseInfo(string Key, string LicenseType, DateTimeOffset? SubscriptionEnd,
    DateTimeOffset? GraceUntil, string DeviceId);
