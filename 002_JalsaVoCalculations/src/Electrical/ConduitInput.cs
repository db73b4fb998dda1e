namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for conductor conduit selection.
/// </summary>
public sealed record ConduitInput
{
    /// <summary>Number of cables run in the conduit. Must be greater than zero.</summary>
    public int CableCount { get; init; }

    /// <summary>Outside cable diameter. Must be greater than zero, in millimetres.</summary>
    public double CableDiameterMm { get; init; }

    /// <summary>
    /// Conductor fill ratio as 0–1; 0 means use NEC Chapter 9 automatically (53%/31%/40%).
    /// </summary>
    public double FillRatio { get; init; }
}
