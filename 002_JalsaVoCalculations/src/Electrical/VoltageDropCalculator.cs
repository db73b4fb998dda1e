namespace JalsaVo.Calculations.Electrical;

/// <summary>Supply system type.</summary>
public enum PhaseSystem
{
    /// <summary>Single-phase (typically line-to-neutral voltage).</summary>
    SinglePhase,
    /// <summary>Three-phase (line-to-line voltage).</summary>
    ThreePhase
}

/// <summary>Inputs for a voltage-drop calculation.</summary>
public sealed record VoltageDropInput
{
    /// <summary>Supply system type.</summary>
    public PhaseSystem System { get; init; } = PhaseSystem.ThreePhase;
    /// <summary>Conductor material.</summary>
    public ConductorMaterial Material { get; init; } = ConductorMaterial.Copper;
    /// <summary>Supply voltage (V) — line-to-line for three-phase, phase-to-neutral for single-phase.</summary>
    public double SystemVoltageV { get; init; }
    /// <summary>Load current (A).</summary>
    public double LoadCurrentA { get; init; }
    /// <summary>One-way cable length (m).</summary>
    public double LengthM { get; init; }
    /// <summary>Conductor size of <b>one</b> conductor per phase (mm²).</summary>
    public double CrossSectionMm2 { get; init; }
    /// <summary>Number of conductors per phase in parallel.</summary>
    public int ConductorsPerPhase { get; init; } = 1;
    /// <summary>Load power factor (0–1).</summary>
    public double PowerFactor { get; init; } = 0.85;
    /// <summary>Conductor operating temperature (°C) for the resistance.</summary>
    public double OperatingTempC { get; init; } = 70;
    /// <summary>Conductor reactance per metre (Ω/m); approx. 0.08 mΩ/m for conventional cables.</summary>
    public double ReactancePerMeterOhm { get; init; } = 0.00008;
    /// <summary>Allowed voltage drop (percent). Defaults to 3 %.</summary>
    public double AllowedDropPercent { get; init; } = 3.0;
}

/// <summary>The voltage-drop result.</summary>
public sealed record VoltageDropResult
{
    /// <summary>Conductor resistivity at the operating temperature (Ω·mm²/m).</summary>
    public double ResistivityAtTemp { get; init; }
    /// <summary>Effective AC resistance per metre per conductor (Ω/m).</summary>
    public double ResistancePerMeterOhm { get; init; }
    /// <summary>Effective reactance per metre per conductor (Ω/m).</summary>
    public double ReactancePerMeterOhm { get; init; }
    /// <summary>System factor √3 (three-phase) or 2 (single-phase, counting both conductors).</summary>
    public double SystemFactor { get; init; }
    /// <summary>Volts dropped across the resistance (V).</summary>
    public double ResistiveDropV { get; init; }
    /// <summary>Volts dropped across the reactance (V).</summary>
    public double ReactiveDropV { get; init; }
    /// <summary>Total voltage drop (V).</summary>
    public double VoltageDropV { get; init; }
    /// <summary>Voltage drop as a percentage of the system voltage.</summary>
    public double VoltageDropPercent { get; init; }
    /// <summary>Voltage remaining at the load end (V).</summary>
    public double VoltageAtLoadV { get; init; }
    /// <summary>True when the drop is within the allowed percentage.</summary>
    public bool IsWithinLimit { get; init; }
}

/// <summary>
/// Voltage-drop calculation. Resistive drop uses the operating-temperature resistivity;
/// the reactive drop uses a typical conductor reactance.
/// </summary>
public static class VoltageDropCalculator
{
    /// <summary>Annealed copper resistivity at 20 °C (Ω·mm²/m).</summary>
    public const double ResistivityCopper20 = 0.017241;
    /// <summary>Aluminum resistivity at 20 °C (Ω·mm²/m).</summary>
    public const double ResistivityAluminum20 = 0.028264;
    /// <summary>Copper temperature coefficient per °C.</summary>
    public const double TempCoeffCopper = 0.00393;
    /// <summary>Aluminum temperature coefficient per °C.</summary>
    public const double TempCoeffAluminum = 0.00403;

    /// <summary>
    /// Reactance is stored in ohms per kilometre, so every lookup divides by 1000 to give ohms per
    /// metre. Sizes must stay in ascending order because the interpolation below relies on it.
    /// </summary>
    private static readonly (double SizeMm2, double XOhmPerKm)[] ReactanceTable =
    [
        (1.5, 0.115), (2.5, 0.110), (4, 0.107), (6, 0.100), (10, 0.094),
        (16, 0.091), (25, 0.089), (35, 0.086), (50, 0.083), (70, 0.082),
        (95, 0.082), (120, 0.080), (150, 0.079), (185, 0.077), (240, 0.076),
        (300, 0.075)
    ];

    /// <summary>Typical single-core cable reactance per metre (Ω/m) by conductor size.</summary>
    public static double TypicalReactancePerMeterOhm(double crossSectionMm2)
    {
        // Sizes outside the table are clamped to the end values rather than extrapolated.
        if (crossSectionMm2 <= ReactanceTable[0].SizeMm2) return ReactanceTable[0].XOhmPerKm / 1000.0;
        if (crossSectionMm2 >= ReactanceTable[^1].SizeMm2) return ReactanceTable[^1].XOhmPerKm / 1000.0;
        for (int i = 1; i < ReactanceTable.Length; i++)
        {
            if (crossSectionMm2 <= ReactanceTable[i].SizeMm2)
            {
                var (a, av) = ReactanceTable[i - 1];
                var (b, bv) = ReactanceTable[i];
                // Linear interpolation between neighbouring sizes. For example, 20 mm² lies
                // between 16 (0.091) and 25 (0.089), giving about 0.0901 Ω/km, or 0.0000901 Ω/m.
                return (av + (bv - av) * (crossSectionMm2 - a) / (b - a)) / 1000.0;
            }
        }
        // This line is reached only if the loop finds no bracketing size, which the clamp above
        // already rules out.
        return ReactanceTable[^1].XOhmPerKm / 1000.0;
    }

    /// <summary>Calculates the voltage drop and whether it is within the allowed limit.</summary>
    public static VoltageDropResult Calculate(VoltageDropInput input)
    {
        // Validation runs first, so the system voltage and cross-section used as divisors below
        // are always positive.
        Validate(input);
        double rho20 = input.Material == ConductorMaterial.Aluminum ? ResistivityAluminum20 : ResistivityCopper20;
        double alpha = input.Material == ConductorMaterial.Aluminum ? TempCoeffAluminum : TempCoeffCopper;
        // Linear temperature correction from 20 °C. For copper at 70 °C this gives 0.017241 × (1 +
        // 0.00393 × 50) ≈ 0.020629 Ω·mm²/m.
        double rho = rho20 * (1 + alpha * (input.OperatingTempC - 20));
        int n = input.ConductorsPerPhase;
        // Parallel conductors divide both resistance and reactance by their count.
        double r = rho / input.CrossSectionMm2 / n;
        double x = input.ReactancePerMeterOhm / n;
        double cos = input.PowerFactor;
        // The clamp keeps rounding from making the square root argument negative when the power
        // factor is exactly 1, in which case the reactive drop is zero.
        double sin = Math.Sqrt(Math.Max(0.0, 1 - cos * cos));
        // With √3, line-to-line drop follows from phase current for three-phase; with 2, both go
        // and return conductors are counted for single-phase.
        double sysFactor = input.System == PhaseSystem.ThreePhase ? Math.Sqrt(3) : 2;
        // The result is the approximate drop I·L·(R·cosφ + X·sinφ), scaled by the system factor.
        double resistive = sysFactor * input.LoadCurrentA * input.LengthM * r * cos;
        double reactive = sysFactor * input.LoadCurrentA * input.LengthM * x * sin;
        double dv = resistive + reactive;
        // The percentage is taken against the supply voltage as given, which is line-to-line for
        // three-phase.
        double pct = dv / input.SystemVoltageV * 100;
        return new VoltageDropResult
        {
            ResistivityAtTemp = rho,
            ResistancePerMeterOhm = r,
            ReactancePerMeterOhm = x,
            SystemFactor = sysFactor,
            ResistiveDropV = resistive,
            ReactiveDropV = reactive,
            VoltageDropV = dv,
            VoltageDropPercent = pct,
            VoltageAtLoadV = input.SystemVoltageV - dv,
            IsWithinLimit = pct <= input.AllowedDropPercent
        };
    }

    /// <summary>
    /// A zero length, zero current, zero power factor or zero reactance is accepted. Operating
    /// temperature and allowed drop are not checked.
    /// </summary>
    private static void Validate(VoltageDropInput input)
    {
        if (input.SystemVoltageV <= 0) throw new ArgumentException("System voltage must be greater than zero.", nameof(input));
        if (input.CrossSectionMm2 <= 0) throw new ArgumentException("Conductor cross-section must be greater than zero.", nameof(input));
        if (input.ConductorsPerPhase < 1) throw new ArgumentException("Conductors per phase must be at least 1.", nameof(input));
        if (input.LengthM < 0) throw new ArgumentException("Cable length cannot be negative.", nameof(input));
        if (input.LoadCurrentA < 0) throw new ArgumentException("Load current cannot be negative.", nameof(input));
        if (input.PowerFactor is < 0 or > 1) throw new ArgumentException("Power factor must be between 0 and 1.", nameof(input));
        if (input.ReactancePerMeterOhm < 0) throw new ArgumentException("Reactance cannot be negative.", nameof(input));
    }
}
