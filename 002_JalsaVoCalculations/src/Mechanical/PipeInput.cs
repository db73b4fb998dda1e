namespace JalsaVo.Calculations.Mechanical;

/// <summary>Inputs for the round-pipe pressure-drop calculation.</summary>
public sealed record PipeInput
{
    /// <summary>Flow rate, L/s.</summary>
    public double FlowLs { get; init; }

    /// <summary>Mean velocity, m/s.</summary>
    public double VelocityMs { get; init; } = 1.5;

    /// <summary>Pipe length, m.</summary>
    public double LengthM { get; init; } = 50;

    /// <summary>Absolute roughness, mm (commercial steel ≈ 0.045 mm).</summary>
    public double RoughnessMm { get; init; } = 0.045;

    /// <summary>Sum of fitting loss coefficients, dimensionless.</summary>
    public double FittingsK { get; init; } = 5;

    /// <summary>Fluid density, kg/m³.</summary>
    public double FluidDensity { get; init; } = 1000;

    /// <summary>Dynamic viscosity, Pa·s.</summary>
    public double ViscosityPaS { get; init; } = 0.0013;
}
