namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Circuit-breaker sizing against protection-coordination limits — In ≥ Ib,
/// In ≤ Iz, I₂ = 1.45 · In ≤ 1.45 · Iz, Icu ≥ Ik″.
/// </summary>
/// <remarks>
/// <para>
/// This picks the lowest standard rating that covers the required current and
/// checks it against the cable's ampacity and the fault level. Pair with
/// <see cref="LoadCalculator"/> (for Ib), <see cref="CableSelectionCalculator"/> and
/// <see cref="VoltageDropCalculator"/> (for Iz), and
/// <see cref="ShortCircuitCalculator"/> (for Ik″).
/// </para>
/// <para>
/// I₂ is the conventional fuse/breaker operating current, taken as 1.45 × In.
/// Derating In — ambient temperature, grouping — is the caller's remit.
/// </para>
/// </remarks>
public static class CircuitBreakerCalculator
{
    /// <summary>
    /// I₂ as a multiple of In (SI 22-2546 Rev.01) — the conventional
    /// fuse/breaker operating current. The I₂ check compares against this same
    /// multiple of Iz.
    /// </summary>
    public const double I2Factor = 1.45;

    /// <summary>Standard breaker ratings (A), in ascending order.</summary>
    private static readonly double[] Standard =
    [
        6, 10, 16, 20, 25, 32, 40, 50, 63, 80,
        100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600
    ];

    /// <summary>
    /// Sizes a breaker from the design current, the cable's ampacity, and the
    /// fault level.
    /// </summary>
    public static BreakerResult Calculate(BreakerInput input)
    {
        if (input.DesignCurrentA <= 0)
            throw new ArgumentException(
                "Design current must be greater than zero.", nameof(input));
        if (input.Factor < 1)
            throw new ArgumentException(
                "Loading factor must not be less than 1.", nameof(input));
        if (input.CableAmpacityA < 0)
            throw new ArgumentException(
                "Cable ampacity cannot be negative.", nameof(input));
        if (input.ProspectiveFaultKa < 0)
            throw new ArgumentException(
                "Fault current cannot be negative.", nameof(input));
        if (input.DeviceIcuKa < 0)
            throw new ArgumentException(
                "Device breaking capacity cannot be negative.", nameof(input));

        var required = input.DesignCurrentA * input.Factor;

        var recommended = 0.0;
        var found = false;
        foreach (var rating in Standard)
        {
            // Written as a negation so a NaN requirement matches no rating; ratings are ascending,
            // so the first match is the smallest, e.g. 42 A gives 50 A.
            if (!(rating >= required)) continue;
            recommended = rating;
            found = true;
            break;
        }

        // When no rating is found, recommended stays 0 and so does I2, which the I2 check below
        // then sees as passing.
        var i2 = I2Factor * recommended;

        bool inAboveIb;
        bool? inBelowIz, i2WithinCable, breakingAdequate;

        // InAboveIb compares the standard In with the bare design current,
        // without the loading factor.
        inAboveIb = found && recommended >= input.DesignCurrentA;
        // A zero ampacity means no cable was given, so the check is left null instead of failing.
        inBelowIz = input.CableAmpacityA > 0
            ? found && recommended <= input.CableAmpacityA
            : null;
        i2WithinCable = input.CableAmpacityA > 0
            ? i2 <= I2Factor * input.CableAmpacityA
            : null;
        // Null unless both values are given; a fault level without a device capacity is not
        // judged.
        breakingAdequate = input.ProspectiveFaultKa > 0 && input.DeviceIcuKa > 0
            ? input.DeviceIcuKa >= input.ProspectiveFaultKa
            : null;

        // Null checks count as passes, so only evaluated checks can fail the result, but a missing
        // rating always fails it.
        var allPass = found && inAboveIb
            && (inBelowIz ?? true) && (i2WithinCable ?? true) && (breakingAdequate ?? true);

        return new BreakerResult
        {
            RequiredRatingA = required,
            RecommendedRatingA = recommended,
            Found = found,
            I2A = i2,
            InAboveIb = inAboveIb,
            InBelowIz = inBelowIz,
            I2WithinCable = i2WithinCable,
            BreakingAdequate = breakingAdequate,
            AllChecksPass = allPass
        };
    }
}
