namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Conduit sizing. A manual fill ratio, when given, overrides the automatic
/// NEC Chapter 9 figure.
/// </summary>
public static class ConduitCalculator
{
    /// <summary>
    /// Standard metric conduit sizes (mm), smallest first.
    /// </summary>
    private static readonly double[] StandardConduits =
    {
        16, 20, 25, 32, 40, 50, 63, 75, 90, 110,
    };

    /// <summary>
    /// NEC Chapter 9 fill ratio: 1 conductor -> 53%, 2 -> 31%, 3 or more -> 40%.
    /// </summary>
    public static double NecFillRatio(int n)
    {
        // Any count not matched above, 3 or more, uses 40%. Zero and negative counts also fall
        // here, but Calculate rejects them first.
        return n switch
        {
            1 => 0.53,
            2 => 0.31,
            _ => 0.40,
        };
    }

    /// <summary>
    /// Calculates total cable area, required and recommended conduit inner diameter.
    /// </summary>
    /// <param name="input">Valid conduit sizing parameters.</param>
    /// <exception cref="ArgumentException">
    /// Thrown when <see cref="ConduitInput.CableCount"/> or
    /// <see cref="ConduitInput.CableDiameterMm"/> is not greater than zero, or if
    /// <see cref="ConduitInput.FillRatio"/> exceeds 1.
    /// </exception>
    public static ConduitResult Calculate(ConduitInput input)
    {
        if (input.CableCount <= 0)
        {
            throw new ArgumentException("Number of cables must be greater than zero.", nameof(input));
        }

        if (input.CableDiameterMm <= 0)
        {
            throw new ArgumentException("Cable diameter must be greater than zero.", nameof(input));
        }

        if (input.FillRatio > 1)
        {
            throw new ArgumentException("Fill ratio must be 1 or less.", nameof(input));
        }

        bool fillAuto = input.FillRatio <= 0;
        // An automatic ratio is never zero, so the division below is defined. A manual ratio over
        // 1 has already been rejected.
        double fillRatioUsed = fillAuto ? NecFillRatio(input.CableCount) : input.FillRatio;

        double totalCableAreaMm2 = input.CableCount * Math.PI * input.CableDiameterMm
                                   * input.CableDiameterMm / 4.0;

        double requiredAreaMm2 = totalCableAreaMm2 / fillRatioUsed;
        // This converts the area back to a diameter. Example: 3 cables of 10 mm at 40% give 235.6
        // / 0.4 = 589 mm², which is about 27.4 mm, so 32 is chosen.
        double requiredDiameterMm = Math.Sqrt(4.0 * requiredAreaMm2 / Math.PI);

        foreach (double standardMm in StandardConduits)
        {
            // Sizes are checked in ascending order, so the first one that is large enough is the
            // smallest that fits.
            if (standardMm < requiredDiameterMm)
            {
                continue;
            }

            double candidateAreaMm2 = Math.PI * standardMm * standardMm / 4.0;
            // The jam check compares the conduit diameter with the cable diameter. It uses the
            // chosen standard size, not the required diameter.
            double ratio = standardMm / input.CableDiameterMm;

            return new ConduitResult
            {
                TotalCableAreaMm2 = totalCableAreaMm2,
                FillRatioUsed = fillRatioUsed,
                FillAuto = fillAuto,
                RequiredInnerDiameterMm = requiredDiameterMm,
                RecommendedConduitMm = standardMm,
                ActualFillPercent = totalCableAreaMm2 / candidateAreaMm2 * 100.0,
                JamRisk = input.CableCount == 3 && ratio >= 2.8 && ratio <= 3.2,
                Found = true,
            };
        }

        // Nothing in the standard range is large enough for this fill demand.
        return new ConduitResult
        {
            TotalCableAreaMm2 = totalCableAreaMm2,
            FillRatioUsed = fillRatioUsed,
            FillAuto = fillAuto,
            RequiredInnerDiameterMm = requiredDiameterMm,
            Found = false,
        };
    }
}
