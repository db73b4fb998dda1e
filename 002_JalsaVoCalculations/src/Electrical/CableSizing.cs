/*
 * Holds the inputs and outputs of a cable sizing calculation covering load current, run length,
 * voltage drop, ambient temperature, grouping and fault withstand. Unset properties default to
 * three-phase at 400 V, power factor 0.85, 30 °C ambient, one circuit, a 3 % allowed drop and 0.1
 * s clearing time.
 */
namespace JalsaVo.Calculations.Electrical;

public sealed record CableSizingInput
{
    public PhaseSystem System { get; init; } = PhaseSystem.ThreePhase;
    public ConductorMaterial Material { get; init; }
    public Insulation Insulation { get; init; }
    public double SystemVoltageV { get; init; } = 400;
    public double LoadCurrentA { get; init; }
    public double LengthM { get; init; }
    public double PowerFactor { get; init; } = 0.85;
    public double AmbientTempC { get; init; } = 30;
    public int GroupedCircuits { get; init; } = 1;
    public double AllowedDropPercent { get; init; } = 3;
    /// <summary>
    /// Has no initializer, so it defaults to 0 unless the caller sets it.
    /// </summary>
    public double FaultCurrentKa { get; init; }
    public double FaultClearingTimeS { get; init; } = 0.1;
}

public sealed record CableSizingResult
{
    public double CrossSectionMm2 { get; init; }

    public double DeratedAmpacityA { get; init; }
    public double TempFactor { get; init; }
    public double GroupingFactor { get; init; }
    public double VoltageDropPercent { get; init; }
    public double MinAreaShortCircuitMm2 { get; init; }
    public CableGoverning Governing { get; init; }
    public bool Found { get; init; }
}
