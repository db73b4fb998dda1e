namespace JalsaVo.Licensing;

/// <summary>Result of a heartbeat: Online is false when the platform could not be reached.</summary>
public sealed record HeartbeatResult(bool Ok, bool Online, string Code, string Message);
