namespace JalsaVo.Calculations.Mechanical;

/// <summary>Inputs for the round duct pressure-drop calculation.</summary>
public sealed record DuctInput
{
    /// <summary>Airflow, m³/h.</summary>
    public double AirflowM3H { get; init; }

    /// <summary>Duct velocity, m/s.</summary>
    public double VelocityMs { get; init; } = 5.0;

    /// <summary>Duct length, m.</summary>
    public double LengthM { get; init; } = 20.0;

    /// <summary>Absolute roughness, mm (galvanized steel ≈ 0.15 mm).</summary>
    public double RoughnessMm { get; init; } = 0.15;

    /// <summary>Sum of fitting loss coefficients, dimensionless.</summary>
    public double FittingsK { get; init; } = 1.5;

    /// <summary>Air density, kg/m³.</summary>
    public double AirDensity { get; init; } = 1.2;
}

/// <summary>Result of the duct pressure-drop calculation.</summary>
public sealed record DuctResult
{
    /// <summary>Cross-sectional area, m².</summary>
    public double AreaM2 { get; init; }

    /// <summary>Equivalent round diameter, mm.</summary>
    public double RoundDiameterMm { get; init; }

    /// <summary>Reynolds number.</summary>
    public double ReynoldsNumber { get; init; }

    /// <summary>Darcy friction factor (Swamee–Jain / laminar).</summary>
    public double FrictionFactor { get; init; }

    /// <summary>Velocity pressure, Pa.</summary>
    public double VelocityPressurePa { get; init; }

    /// <summary>Friction pressure gradient, Pa/m.</summary>
    public double FrictionRatePaPerM { get; init; }

    /// <summary>Straight-length pressure loss, Pa.</summary>
    public double StraightLossPa { get; init; }

    /// <summary>Fittings/minor pressure loss, Pa.</summary>
    public double FittingLossPa { get; init; }

    /// <summary>Total branch pressure drop, Pa.</summary>
    public double TotalPressureDropPa { get; init; }
}

/// <summary>Round-duct pressure drop.</summary>
/// <remarks>
/// ΔP = (f·(L/D) + K)·(ρV²/2), f from Swamee–Jain (laminar 64/Re below 2300),
/// D = √(4Q / (π·V)).
/// </remarks>
public static class DuctCalculator
{
    private const double AirViscosity = 1.81e-05; // Pa·s

    /// <summary>Calculates duct area, Re, friction factor and pressure drop.</summary>
    public static DuctResult Calculate(DuctInput input)
    {
        if (input.AirflowM3H <= 0d)
            throw new ArgumentException("Airflow must be greater than zero.", nameof(input));
        if (input.VelocityMs <= 0d)
            throw new ArgumentException("Velocity must be greater than zero.", nameof(input));
        if (input.LengthM < 0d)
            throw new ArgumentException("Length cannot be negative.", nameof(input));
        if (input.RoughnessMm < 0d)
            throw new ArgumentException("Roughness cannot be negative.", nameof(input));
        if (input.FittingsK < 0d)
            throw new ArgumentException("Fittings K cannot be negative.", nameof(input));
        if (input.AirDensity <= 0d)
            throw new ArgumentException("Air density must be greater than zero.", nameof(input));

        double v = input.VelocityMs;
        double rho = input.AirDensity;

        // Area is Q/V with Q converted from m³/h to m³/s. For example, 720 m³/h at 5 m/s gives
        // 0.04 m².
        double area = input.AirflowM3H / (3600d * v); // m²
        // Equivalent round diameter comes from A = πD²/4. An area of 0.04 m² gives a D of about
        // 0.226 m.
        double d = Math.Sqrt((4d * area) / Math.PI);  // m
        double eps = input.RoughnessMm / 1000d; // m

        // Reynolds number uses the diameter derived from flow and velocity, together with a fixed
        // air viscosity. At 5 m/s, ρ 1.2 and D 0.2 m, Re comes to about 66 000, which is
        // turbulent.
        double re = (rho * v * d) / AirViscosity;
        double f = FrictionFactor(re, eps, d);
        // Velocity pressure ρV²/2 at 5 m/s and 1.2 kg/m³ is 15 Pa. Fittings then add K × 15 Pa, so
        // the default K of 1.5 gives 22.5 Pa.
        double velocityPressure = rho * v * v / 2d;
        // The friction gradient is f/D times the velocity pressure, in Pa/m. Length 0 therefore
        // leaves only the fitting loss.
        double rate = f * (1d / d) * velocityPressure;
        double straight = rate * input.LengthM;
        double fittings = input.FittingsK * velocityPressure;

        return new DuctResult
        {
            AreaM2 = area,
            RoundDiameterMm = d * 1000d,
            ReynoldsNumber = re,
            FrictionFactor = f,
            VelocityPressurePa = velocityPressure,
            FrictionRatePaPerM = rate,
            StraightLossPa = straight,
            FittingLossPa = fittings,
            TotalPressureDropPa = straight + fittings,
        };
    }

    private static double FrictionFactor(double re, double eps, double d)
    {
        // Below Re 2300 the laminar 64/Re is used. Clamping Re to at least 1 caps f at 64, so a
        // tiny Re cannot blow the factor up.
        if (re < 2300d)
            return 64d / Math.Max(re, 1d);
        // This is the Swamee–Jain explicit approximation of Colebrook. Roughness here must be in
        // metres, the same unit as D, so the ratio is dimensionless. Zero roughness leaves only
        // the smooth-pipe term.
        double inner = Math.Log10((eps / (3.7 * d)) + (5.74 / Math.Pow(re, 0.9)));
        return 0.25 / (inner * inner);
    }
}
