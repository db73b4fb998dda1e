namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Busbar sizing — the area from a conductor's current density, the area the
/// fault current's heat rise demands, and the electromagnetic force between
/// bars during a fault.
/// </summary>
/// <remarks>
/// <list type="bullet">
///   <item><description>
///   <b>Current-carrying capacity:</b> area = I / (current density × derating),
///   with a default density of 1.6 A/mm².
///   </description></item>
///   <item><description>
///   <b>Short-circuit withstand:</b> area = I_f × √t / k, with k = 159 for
///   copper and 105 for aluminium (SI 22-2546 Rev.01, Table 2) — the
///   adiabatic heat-rise rule.
///   </description></item>
/// </list>
/// <para>
/// The governing area is whichever is larger, and the section that meets it
/// is picked from a catalogue of standard flat bars.
/// </para>
/// <para>
/// The fault-force panel estimates the electromagnetic force per metre between
/// two parallel conductors, F = 2×10⁻⁷ · I_peak² / d (SI 22-2546 Rev.01), with
/// no arrangement or shape factor applied, so it is an estimate rather than a
/// full IEC 60865-1 appraisal.
/// </para>
/// </remarks>
public static class BusbarCalculator
{
    /// <summary>k for copper, A·s^0.5/mm² (SI 22-2546 Rev.01).</summary>
    private const double KCopper = 159.0;

    /// <summary>k for aluminium, A·s^0.5/mm² (SI 22-2546 Rev.01).</summary>
    private const double KAluminum = 105.0;

    /// <summary>
    /// Standard flat bars, as (width × thickness mm, area mm²), in the order
    /// selection picks from. Selection takes the first whose area covers the
    /// governing requirement; the list stops at 200 × 10.
    /// </summary>
    private static readonly (int W, int T, double Area)[] StandardBars =
    [
        (20, 3, 60.0), (25, 3, 75.0), (20, 5, 100.0), (25, 5, 125.0),
        (30, 5, 150.0), (40, 5, 200.0), (50, 5, 250.0), (60, 5, 300.0),
        (50, 10, 500.0), (60, 10, 600.0), (80, 10, 800.0), (100, 10, 1000.0),
        (120, 10, 1200.0), (160, 10, 1600.0), (200, 10, 2000.0)
    ];

    /// <summary>Sizes a busbar from its current and fault duty.</summary>
    public static BusbarResult Calculate(BusbarInput input)
    {
        if (input.CurrentA <= 0)
            throw new ArgumentException("Current must be greater than zero.", nameof(input));
        if (input.CurrentDensity <= 0)
            throw new ArgumentException(
                "Current density must be greater than zero.", nameof(input));
        // Zero is rejected because derating is a divisor; values above 1 would shrink the area
        // below the plain density figure.
        if (input.Derating is <= 0 or > 1)
            throw new ArgumentException("Derating must be between 0 and 1.", nameof(input));
        if (input.FaultCurrentKa < 0)
            throw new ArgumentException(
                "Fault current cannot be negative.", nameof(input));
        if (input.PeakFaultKa < 0)
            throw new ArgumentException(
                "Peak fault cannot be negative.", nameof(input));
        // Spacing is a divisor in the force formula, so it must be positive even when the force is
        // skipped.
        if (input.BarSpacingMm <= 0)
            throw new ArgumentException(
                "Bar spacing must be greater than zero.", nameof(input));

        // With the default 1.6 A/mm² and no derating, 400 A needs 250 mm²; a derating of 0.8
        // raises that to 312.5 mm².
        var areaFromCurrent = input.CurrentA / (input.CurrentDensity * input.Derating);

        // Any material other than aluminium falls back to the copper constant.
        var k = input.Material == ConductorMaterial.Aluminum ? KAluminum : KCopper;
        // Kiloamps are turned into amps before dividing by k, so 25 kA for 0.2 s on copper needs
        // 25000 × 0.447 / 159 ≈ 70 mm².
        var shortCircuitMin = input.FaultCurrentKa > 0
            ? input.FaultCurrentKa * 1000.0 * Math.Sqrt(input.FaultClearingTimeS) / k
            : 0.0;

        var governingArea = Math.Max(areaFromCurrent, shortCircuitMin);
        // On a tie the current requirement is reported as governing, since the comparison is
        // strict.
        var governing = shortCircuitMin > areaFromCurrent
            ? BusbarGoverning.ShortCircuit
            : BusbarGoverning.Continuous;

        var bar = "";
        var barArea = 0.0;
        var found = false;
        foreach (var (w, t, area) in StandardBars)
        {
            // Written as a negation so a NaN governing area matches no bar and leaves Found false;
            // the first bar at or above the area wins, so 130 mm² gives 30 x 5 mm rather than 25 x
            // 5 mm.
            if (!(area >= governingArea)) continue;
            bar = $"{w} x {t} mm";
            barArea = area;
            found = true;
            break;
        }

        var force = 0.0;
        if (input.PeakFaultKa > 0)
        {
            // F = 2×10⁻⁷ · I_peak² / d, with the peak current in amps and the
            // spacing in metres — millimetres divided by 1000.
            var peakAmps = input.PeakFaultKa * 1000.0;
            var spacingMetres = input.BarSpacingMm / 1000.0;
            // At 50 kA peak and 100 mm spacing this gives 2e-7 × 50000² / 0.1 = 5000 N/m.
            force = 2.0e-7 * peakAmps * peakAmps / spacingMetres;
        }

        return new BusbarResult
        {
            AreaFromCurrentMm2 = areaFromCurrent,
            ShortCircuitMinAreaMm2 = shortCircuitMin,
            GoverningAreaMm2 = governingArea,
            Governing = governing,
            SelectedBar = bar,
            SelectedAreaMm2 = barArea,
            Found = found,
            ForcePerMetreN = force
        };
    }
}
