namespace JalsaVo.Calculations.Mechanical;

/// <summary>Inputs for the required-ventilation (air-change) calculation.</summary>
public sealed record AchInput
{
    /// <summary>Room volume, m³.</summary>
    public double RoomVolumeM3 { get; init; }

    /// <summary>Required air changes per hour, ACH.</summary>
    public double RequiredAch { get; init; }

    /// <summary>Number of people in the room (optional component).</summary>
    public int People { get; init; }

    /// <summary>Ventilation rate per person, L/s (typically 5–10).</summary>
    public double PersonRateLs { get; init; } = 7.5;

    /// <summary>Floor area, m² (optional component).</summary>
    public double FloorAreaM2 { get; init; }

    /// <summary>Ventilation rate per floor area, L/s per m² (typically 0.3–0.6).</summary>
    public double AreaRateLsM2 { get; init; } = 0.45;
}

/// <summary>Whether the air-change or the ASHRAE 62.1 rate governs.</summary>
public enum AchGoverning { AirChanges, Ashrae621 }

/// <summary>Result of the required-ventilation calculation.</summary>
public sealed record AchResult
{
    /// <summary>Governing airflow, m³/h.</summary>
    public double AirflowM3H { get; init; }

    /// <summary>Governing airflow, L/s.</summary>
    public double AirflowLs { get; init; }

    /// <summary>Governing airflow, CFM.</summary>
    public double AirflowCfm { get; init; }

    /// <summary>Air changes alone, L/s (ACH × Vol / 3.6).</summary>
    public double AchAirflowLs { get; init; }

    /// <summary>ASHRAE 62.1 space requirement, L/s (people + area terms).</summary>
    public double Ashrae62Ls { get; init; }

    /// <summary>Which method governs.</summary>
    public AchGoverning Governing { get; init; }

    /// <summary>Effective air changes actually delivered, 1/h.</summary>
    public double EffectiveAch { get; init; }
}

/// <summary>Required ventilation airflow by air changes or ASHRAE 62.1.</summary>
/// <remarks>
/// Two methods, the larger governs: (1) air changes, Q = ACH·V/3.6 (L/s);
/// (2) simplified ASHRAE 62.1, Q = n·Rp + A·Ra.
/// </remarks>
public static class AchCalculator
{
    /// <summary>m³/h to cfm.</summary>
    public const double M3hToCfm = 0.588578;

    /// <summary>Calculates the required supply airflow.</summary>
    public static AchResult Calculate(AchInput input)
    {
        // Volume must be positive because effective ACH divides by it.
        if (input.RoomVolumeM3 <= 0d)
            throw new ArgumentException("Room volume must be greater than zero.", nameof(input));
        // A zero ACH would make the air-change term vanish and let an empty standard term report
        // no airflow at all.
        if (input.RequiredAch <= 0d)
            throw new ArgumentException("Air changes must be greater than zero.", nameof(input));
        if (input.FloorAreaM2 < 0d)
            throw new ArgumentException("Floor area cannot be negative.", nameof(input));
        if (input.People < 0)
            throw new ArgumentException("People count cannot be negative.", nameof(input));

        // Dividing by 3.6 turns m³/h into L/s (1 L/s = 3.6 m³/h). For example, 4 ACH in a 90 m³
        // room gives 360 m³/h, which is 100 L/s.
        double fromAch = (input.RequiredAch * input.RoomVolumeM3) / 3.6;
        double fromStd62 = (input.People * input.PersonRateLs) + (input.FloorAreaM2 * input.AreaRateLsM2);
        // On a tie, air changes govern, because only a strictly larger standard rate wins. With no
        // people and no floor area the standard term is zero, so air changes always govern.
        bool standardGoverns = fromStd62 > fromAch;
        double governingLs = standardGoverns ? fromStd62 : fromAch;
        // Multiplying by 3.6 converts the governing L/s back to m³/h, which both the CFM value and
        // the effective ACH are derived from.
        double m3h = governingLs * 3.6;

        // Effective ACH equals the requested ACH when air changes govern. It exceeds it only when
        // the standard rate governs.
        return new AchResult
        {
            AirflowM3H = m3h,
            AirflowLs = governingLs,
            AirflowCfm = m3h * M3hToCfm,
            AchAirflowLs = fromAch,
            Ashrae62Ls = fromStd62,
            Governing = standardGoverns ? AchGoverning.Ashrae621 : AchGoverning.AirChanges,
            EffectiveAch = m3h / input.RoomVolumeM3,
        };
    }
}
