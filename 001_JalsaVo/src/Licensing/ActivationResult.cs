namespace JalsaVo.Licensing;

/// <summary>Result of a license activation or validation.</summary>
public sealed record ActivationResult(bool Ok, string Code, string Message);
