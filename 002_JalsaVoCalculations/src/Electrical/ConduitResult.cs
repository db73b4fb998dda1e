namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Conduit sizing result.
/// </summary>
public sealed record ConduitResult
{
    /// <summary>Total cable cross-sectional area, square millimetres.</summary>
    public double TotalCableAreaMm2 { get; init; }

    /// <summary>Fill ratio used (user-supplied or automatic NEC 53%/31%/40%), after normalising <= 0 to automatic.</summary>
    public double FillRatioUsed { get; init; }

    /// <summary>True when the fill ratio was chosen automatically; false when user-supplied.</summary>
    public bool FillAuto { get; init; }

    /// <summary>Required conduit inner diameter, millimetres.</summary>
    public double RequiredInnerDiameterMm { get; init; }

    /// <summary>Recommended standard metric conduit, millimetres; 0 when nothing standard is found.</summary>
    public double RecommendedConduitMm { get; init; }

    /// <summary>Actual conductor fill of the recommended conduit, percent; 0 when nothing standard is found.</summary>
    public double ActualFillPercent { get; init; }

    /// <summary>True when three cables sit in a conduit whose diameter is 2.8–3.2 times the cable diameter. Informational only; does not affect the conduit size.</summary>
    public bool JamRisk { get; init; }

    /// <summary>False when the required diameter exceeds every standard size available.</summary>
    public bool Found { get; init; }
}
