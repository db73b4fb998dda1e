/*
 * Estimates earth-electrode resistance for one or more vertical rods. It first computes a
 * single-rod resistance from soil resistivity, rod length and diameter. For several rods it
 * divides that value by the count and raises it by a mutual-interference term, the product of a
 * tabulated lambda and a spacing-based alpha. The result reports the intermediates and whether the
 * target is met.
 */
namespace JalsaVo.Calculations.Electrical;

public sealed record EarthingInput
{
    public double SoilResistivity { get; init; } = 100;
    public double RodLengthM { get; init; } = 3.0;
    public double RodDiameterM { get; init; } = 0.016;
    public int RodCount { get; init; } = 1;
    public double SpacingM { get; init; } = 6.0;
    /// <summary>
    /// A target of zero or less disables the check, and WithinTarget is then always true.
    /// </summary>
    public double TargetOhm { get; init; } = 5.0;
}

public sealed record EarthingResult
{
    public double SingleRodOhm { get; init; }
    public double Lambda { get; init; }
    public double Alpha { get; init; }
    public double ResistanceOhm { get; init; }
    public bool WithinTarget { get; init; }
}

public static class EarthingCalculator
{
    /// <summary>
    /// Lambda values for 2 to 10 rods; the value for n rods sits at index n − 2.
    /// </summary>
    private static readonly double[] LambdaTable =
    {
        1.00, 1.66, 2.15, 2.54, 2.87, 3.15, 3.39, 3.61, 3.80
    };

    /// <summary>
    /// One rod gives 0. Two rods give 1.00 and ten give 3.80. Above ten, each extra rod adds 0.1,
    /// so twelve rods give 4.00.
    /// </summary>
    private static double LambdaForN(int n)
    {
        if (n <= 1) return 0;
        if (n <= 10) return LambdaTable[n - 2];
        return LambdaTable[^1] + (n - 10) * 0.1;
    }

    public static EarthingResult Calculate(EarthingInput input)
    {
        if (input.SoilResistivity <= 0)
            throw new ArgumentException("Soil resistivity must be greater than zero.", nameof(input));
        if (input.RodLengthM <= 0)
            throw new ArgumentException("Rod length must be greater than zero.", nameof(input));
        if (input.RodDiameterM <= 0)
            throw new ArgumentException("Rod diameter must be greater than zero.", nameof(input));
        if (input.RodCount < 1)
            throw new ArgumentException("Rod count must be at least 1.", nameof(input));
        if (input.RodCount > 1 && input.SpacingM <= 0)
            throw new ArgumentException("Spacing must be greater than zero.", nameof(input));

        // Single-rod formula ρ/(2πL)·(ln(4L/d) − 1). With the defaults: 100/(2π·3) ≈ 5.31, and
        // ln(750) − 1 ≈ 5.62, so r1 ≈ 29.8 Ω.
        var r1 = input.SoilResistivity / (2 * Math.PI * input.RodLengthM) *
                 (Math.Log(4 * input.RodLengthM / input.RodDiameterM) - 1);
        double lambda = 0, alpha = 0;
        double resistance;

        if (input.RodCount > 1)
        {
            lambda = LambdaForN(input.RodCount);
            // Alpha falls as spacing grows, so wider spacing lowers the interference term.
            alpha = input.SoilResistivity / (2 * Math.PI * r1 * input.SpacingM);
            // The parallel value r1/n is increased by the factor (1 + λα) to account for the rods'
            // interaction.
            resistance = r1 / input.RodCount * (1 + lambda * alpha);
        }
        else
        {
            resistance = r1;
        }

        return new EarthingResult
        {
            SingleRodOhm = r1,
            Lambda = lambda,
            Alpha = alpha,
            ResistanceOhm = resistance,
            WithinTarget = input.TargetOhm <= 0 || resistance <= input.TargetOhm
        };
    }
}
