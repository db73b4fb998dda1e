namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for a power-factor correction (PFC) size calculation.
/// </summary>
public sealed record PfcInput
{
    /// <summary>Active working load (kW).</summary>
    public double ActivePowerKw { get; init; }

    /// <summary>Present power factor (0-1), e.g. 0.72.</summary>
    public double CurrentPf { get; init; }

    /// <summary>Desired target power factor (0-1), e.g. 0.95.</summary>
    public double TargetPf { get; init; } = 0.95;

    /// <summary>System voltage in volts (line-to-line for three-phase).</summary>
    public double LineVoltageV { get; init; } = 400.0;

    /// <summary>
    /// Suggested reactive-power step from a fixed capacitor bank in kvar (optional).
    /// </summary>
    public double StepKvar { get; init; } = 25.0;
}
