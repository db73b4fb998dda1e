namespace JalsaVo.Calculations.Electrical;

/// <summary>Inputs to the busbar calculator.</summary>
public sealed record BusbarInput
{
    /// <summary>Load current (A).</summary>
    public required double CurrentA { get; init; }

    /// <summary>Conductor material.</summary>
    public required ConductorMaterial Material { get; init; }

    /// <summary>
    /// Current density the bar is sized for, A/mm²; defaults to 1.6.
    /// </summary>
    public double CurrentDensity { get; init; } = 1.6;

    /// <summary>
    /// Derating factor applied to the density — ambient temperature, grouping;
    /// defaults to 1.0. Set it below 1 to account for a hot or crowded
    /// enclosure.
    /// </summary>
    public double Derating { get; init; } = 1.0;

    /// <summary>
    /// Fault current in kiloamps; 0 skips the short-circuit check.
    /// </summary>
    public double FaultCurrentKa { get; init; }

    /// <summary>Fault clearing time in seconds; defaults to 0.2.</summary>
    public double FaultClearingTimeS { get; init; } = 0.2;

    /// <summary>
    /// Peak fault current in kiloamps, for the inter-bar force; 0 skips the
    /// force panel.
    /// </summary>
    public double PeakFaultKa { get; init; }

    /// <summary>Centre-to-centre bar spacing in millimetres; defaults to 100.</summary>
    public double BarSpacingMm { get; init; } = 100.0;
}

/// <summary>
/// Outcome of a busbar calculation.
/// </summary>
public sealed record BusbarResult
{
    /// <summary>Area required by the current alone, mm².</summary>
    public double AreaFromCurrentMm2 { get; init; }

    /// <summary>Area the fault's heat rise demands, mm²; 0 if not computed.</summary>
    public double ShortCircuitMinAreaMm2 { get; init; }

    /// <summary>The larger of the two areas — what the bar must cover.</summary>
    public double GoverningAreaMm2 { get; init; }

    /// <summary>Which requirement set the larger area.</summary>
    public BusbarGoverning Governing { get; init; }

    /// <summary>The chosen standard bar, e.g. "50 x 5 mm"; empty if none was found.</summary>
    public string SelectedBar { get; init; } = "";

    /// <summary>The selected bar's cross-section.</summary>
    public double SelectedAreaMm2 { get; init; }

    /// <summary>Whether a standard bar covers the governing area.</summary>
    public bool Found { get; init; }

    /// <summary>Electromagnetic force per metre between the bars at the peak fault current, N/m; 0 if not computed.</summary>
    public double ForcePerMetreN { get; init; }
}

/// <summary>Inputs to the circuit-breaker calculator.</summary>
public sealed record BreakerInput
{
    /// <summary>Design current — the load current being protected, A.</summary>
    public required double DesignCurrentA { get; init; }

    /// <summary>Loading factor the design current is multiplied by to find In; defaults to 1.0.</summary>
    public double Factor { get; init; } = 1.0;

    /// <summary>
    /// The cable's ampacity Iz, A; 0 skips the breaker-versus-cable checks.
    /// </summary>
    public double CableAmpacityA { get; init; }

    /// <summary>
    /// Prospective short-circuit current at this point, kA; 0 skips the
    /// breaking-capacity check.
    /// </summary>
    public double ProspectiveFaultKa { get; init; }

    /// <summary>
    /// The device's rated breaking capacity Icu, kA; 0 skips the
    /// breaking-capacity check.
    /// </summary>
    public double DeviceIcuKa { get; init; }
}

/// <summary>
/// Outcome of a circuit-breaker sizing.
/// </summary>
public sealed record BreakerResult
{
    /// <summary>Design current multiplied by the factor.</summary>
    public double RequiredRatingA { get; init; }

    /// <summary>The smallest standard rating at or above <see cref="RequiredRatingA"/>; 0 if none.</summary>
    public double RecommendedRatingA { get; init; }

    /// <summary>Whether such a standard rating exists.</summary>
    public bool Found { get; init; }

    /// <summary>I₂, the conventional fuse/breaker operating current — 1.45 × <see cref="RecommendedRatingA"/>.</summary>
    public double I2A { get; init; }

    /// <summary>In ≥ Ib — the rating covers the load current.</summary>
    public bool InAboveIb { get; init; }

    /// <summary>In ≤ Iz — the breaker protects the cable; <c>null</c> without a cable ampacity.</summary>
    public bool? InBelowIz { get; init; }

    /// <summary>I₂ ≤ 1.45 · Iz; <c>null</c> without a cable ampacity.</summary>
    public bool? I2WithinCable { get; init; }

    /// <summary>Icu ≥ the prospective fault current; <c>null</c> without both a fault current and a breaking capacity.</summary>
    public bool? BreakingAdequate { get; init; }

    /// <summary>A standard rating was found and every check that could be evaluated passed.</summary>
    public bool AllChecksPass { get; init; }
}
