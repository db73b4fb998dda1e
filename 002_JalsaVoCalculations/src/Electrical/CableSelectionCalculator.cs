/*
 * Selects the smallest cable cross-section whose tabulated ampacity covers a design current once
 * that current has been divided by the temperature and grouping derating factors. Calculate
 * validates the input and picks one of two size/ampacity tables by the number of loaded
 * conductors. It then scans that table in ascending order and returns the first row that fits, or
 * a result with Found false when no row does.
 */
namespace JalsaVo.Calculations.Electrical;

public sealed record CableSelectionResult
{
    public double RequiredAmpacityA { get; init; }

    public double CrossSectionMm2 { get; init; }

    public double CableAmpacityA { get; init; }

    public bool Found { get; init; }
}

public static class CableSelectionCalculator
{
    /// <summary>
    /// Rows ascend by both cross-section and ampacity, and Calculate relies on this order so that
    /// the first matching row is the smallest size.
    /// </summary>
    private static readonly (double SectionMm2, double AmpacityA)[] CopperPvc2Loaded =
    [
        (1.5, 19.5),
        (2.5, 27.0),
        (4.0, 36.0),
        (6.0, 46.0),
        (10.0, 63.0),
        (16.0, 85.0),
        (25.0, 112.0),
        (35.0, 138.0),
        (50.0, 168.0),
        (70.0, 213.0),
        (95.0, 258.0),
        (120.0, 299.0),
        (150.0, 344.0),
        (185.0, 392.0),
        (240.0, 461.0),
        (300.0, 530.0),
    ];

    /// <summary>
    /// Used when LoadedConductors is 3; every ampacity here is lower than the 2-conductor row of
    /// the same size.
    /// </summary>
    private static readonly (double SectionMm2, double AmpacityA)[] CopperPvc3Loaded =
    [
        (1.5, 17.5),
        (2.5, 24.0),
        (4.0, 32.0),
        (6.0, 41.0),
        (10.0, 57.0),
        (16.0, 76.0),
        (25.0, 101.0),
        (35.0, 125.0),
        (50.0, 151.0),
        (70.0, 192.0),
        (95.0, 232.0),
        (120.0, 269.0),
        (150.0, 309.0),
        (185.0, 353.0),
        (240.0, 415.0),
        (300.0, 477.0),
    ];

    public static CableSelectionResult Calculate(CableSelectionInput input)
    {
        // Validate inputs
        if (input.DesignCurrentA <= 0)
        {
            throw new ArgumentException("Design current must be greater than zero.", nameof(input));
        }

        if (input.LoadedConductors != 2 && input.LoadedConductors != 3)
        {
            throw new ArgumentException("Loaded conductors must be 2 (single-phase) or 3 (three-phase).", nameof(input));
        }

        // Both factors must lie in (0, 1], so the corrected current is never below the design
        // current and the divisor is never zero.
        if (input.TempDerating <= 0 || input.TempDerating > 1)
        {
            throw new ArgumentException("Temperature derating must be between 0 and 1.", nameof(input));
        }

        if (input.GroupingDerating <= 0 || input.GroupingDerating > 1)
        {
            throw new ArgumentException("Grouping derating must be between 0 and 1.", nameof(input));
        }

        // correctedCurrentA = Ib / (tempFactor * groupFactor)
        var correctedCurrentA = input.DesignCurrentA / (input.TempDerating * input.GroupingDerating);

        var table = input.LoadedConductors == 2 ? CopperPvc2Loaded : CopperPvc3Loaded;

        foreach (var (cableSize, ampacity) in table)
        {
            // Equality counts as a fit; continuing the example with the 3-conductor table, 57 A
            // falls short, so 16 mm² at 76 A is returned.
            if (ampacity >= correctedCurrentA)
            {
                return new CableSelectionResult
                {
                    RequiredAmpacityA = correctedCurrentA,
                    CableAmpacityA = ampacity,
                    CrossSectionMm2 = cableSize,
                    Found = true,
                };
            }
        }

        // Reached when the corrected current exceeds the last row (530 A or 477 A); section and
        // ampacity are then zero, while RequiredAmpacityA still reports the corrected current.
        return new CableSelectionResult
        {
            RequiredAmpacityA = correctedCurrentA,
            CrossSectionMm2 = 0,
            CableAmpacityA = 0,
            Found = false,
        };
    }
}
