/*
 * Sizes a cable by walking the section list from smallest to largest and finding three separate
 * indices: the first section whose derated ampacity carries the load, the first whose voltage drop
 * from VoltageDropCalculator is within the allowed percent, and the first at least as large as the
 * short-circuit minimum area. The largest of the three indices is chosen, and the criterion that
 * forced it is reported as governing. Ambient and grouping factors multiply each tabulated
 * ampacity. Every ampacity table runs parallel to Sections, so index i in any table means
 * Sections[i]. If any criterion finds no passing section, the result has Found = false and carries
 * only the factors and the minimum area.
 */
namespace JalsaVo.Calculations.Electrical;

public static class CableSizingCalculator
{
    /// <summary>
    /// Cross-sections in mm², ascending; every ampacity table must keep this length and order,
    /// because the search reads all of them with one shared index.
    /// </summary>
    private static readonly double[] Sections =
    {
        1.5, 2.5, 4, 6, 10, 16, 25, 35, 50, 70, 95, 120, 150, 185, 240, 300
    };

    private static readonly double[] CuPvc3 =
    {
        17.5, 24, 32, 41, 57, 76, 101, 125, 151, 192, 232, 269, 309, 353, 415, 477
    };

    private static readonly double[] CuPvc2 =
    {
        19.5, 27, 36, 46, 63, 85, 112, 138, 168, 213, 258, 299, 344, 392, 461, 530
    };

    private static readonly double[] CuXlpe3 =
    {
        23, 31, 42, 54, 75, 100, 133, 164, 198, 253, 306, 354, 407, 464, 546, 628
    };

    private static readonly double[] CuXlpe2 =
    {
        26, 36, 49, 63, 86, 115, 149, 185, 225, 289, 352, 410, 473, 542, 641, 741
    };

    /// <summary>
    /// A zero entry means the section has no rating for this material; the search skips such
    /// entries for all three criteria, so aluminium sizing starts at 16 mm².
    /// </summary>
    private static readonly double[] AlPvc3 =
    {
        0, 0, 0, 0, 0, 60, 78, 96, 117, 150, 183, 212, 245, 280, 330, 381
    };

    private static readonly double[] AlPvc2 =
    {
        0, 0, 0, 0, 0, 66, 83, 103, 125, 160, 195, 226, 261, 298, 352, 406
    };

    private static readonly double[] AlXlpe3 =
    {
        0, 0, 0, 0, 0, 79, 105, 130, 157, 200, 242, 281, 324, 371, 439, 508
    };

    private static readonly double[] AlXlpe2 =
    {
        0, 0, 0, 0, 0, 84, 112, 138, 168, 213, 258, 299, 344, 392, 461, 530
    };

    /// <summary>
    /// Pairs of (ambient °C, factor), ascending by temperature; AmbientFactor interpolates linearly
    /// between neighbouring pairs, and the factor is 1.00 at 30 °C.
    /// </summary>
    private static readonly (double Amb, double F)[] AmbientPvc =
    {
        (10, 1.22), (15, 1.17), (20, 1.12), (25, 1.06), (30, 1.00), (35, 0.94),
        (40, 0.87), (45, 0.79), (50, 0.71), (55, 0.61), (60, 0.50)
    };

    private static readonly (double Amb, double F)[] AmbientXlpe =
    {
        (10, 1.15), (15, 1.12), (20, 1.08), (25, 1.04), (30, 1.00), (35, 0.96),
        (40, 0.91), (45, 0.87), (50, 0.82), (55, 0.76), (60, 0.71), (65, 0.65),
        (70, 0.58), (75, 0.50), (80, 0.41)
    };

    /// <summary>
    /// Entry k applies to k+1 grouped circuits; counts beyond the last entry reuse 0.41.
    /// </summary>
    private static readonly double[] Grouping =
    {
        1.00, 0.80, 0.70, 0.65, 0.60, 0.57, 0.54, 0.52, 0.50, 0.48, 0.45, 0.43, 0.41
    };

    public static CableSizingResult Calculate(CableSizingInput input)
    {
        if (input.LoadCurrentA <= 0)
            throw new ArgumentException("Load current must be greater than zero.", nameof(input));
        if (input.SystemVoltageV <= 0)
            throw new ArgumentException("Voltage must be greater than zero.", nameof(input));
        if (input.LengthM < 0)
            throw new ArgumentException("Cable length cannot be negative.", nameof(input));
        if (input.PowerFactor <= 0 || input.PowerFactor > 1)
            throw new ArgumentException("Power factor must be between 0 and 1.", nameof(input));
        if (input.GroupedCircuits < 1)
            throw new ArgumentException("Grouped circuits must be at least 1.", nameof(input));
        if (input.AllowedDropPercent <= 0)
            throw new ArgumentException("Allowed voltage drop must be greater than zero.", nameof(input));
        if (input.FaultCurrentKa < 0)
            throw new ArgumentException("Fault current cannot be negative.", nameof(input));

        // Three-phase circuits use the three-loaded-conductor tables, and every other system uses
        // the two-conductor tables.
        var loadedConductors = input.System == PhaseSystem.ThreePhase ? 3 : 2;
        var ampacities = AmpacityTable(input.Material, input.Insulation, loadedConductors);
        var tempFactor = AmbientFactor(input.Insulation, input.AmbientTempC);
        var grpFactor = GroupingFactor(input.GroupedCircuits);

        // Conductor temperature passed to the voltage-drop resistance calculation: 90 °C for XLPE,
        // 70 °C otherwise.
        var operatingTemp = input.Insulation == Insulation.Xlpe ? 90.0 : 70.0;
        var minAreaAk = ShortCircuitMinArea(input);

        // Each holds the first passing index for one criterion; null means no section has passed
        // it yet.
        int? seCurrentIndex = null;
        int? seVoltageDropIndex = null;
        int? seFaultIndex = null;

        for (var i = 0; i < Sections.Length; i++)
        {
            if (ampacities[i] <= 0) continue;

            if (seCurrentIndex is null)
            {
                var derated = ampacities[i] * tempFactor * grpFactor;
                if (derated >= input.LoadCurrentA)
                    seCurrentIndex = i;
            }

            if (seVoltageDropIndex is null)
            {
                var drop = VoltageDropCalculator.Calculate(new VoltageDropInput
                {
                    System = input.System,
                    Material = input.Material,
                    SystemVoltageV = input.SystemVoltageV,
                    LoadCurrentA = input.LoadCurrentA,
                    LengthM = input.LengthM,
                    CrossSectionMm2 = Sections[i],
                    PowerFactor = input.PowerFactor,
                    OperatingTempC = operatingTemp,
                    AllowedDropPercent = input.AllowedDropPercent
                });
                if (drop.VoltageDropPercent <= input.AllowedDropPercent)
                    seVoltageDropIndex = i;
            }

            if (seFaultIndex is null && Sections[i] >= minAreaAk)
                seFaultIndex = i;

            // Once all three criteria have an index, larger sections cannot change the outcome.
            if (seCurrentIndex is not null && seVoltageDropIndex is not null && seFaultIndex is not null)
                break;
        }

        if (seCurrentIndex is null || seVoltageDropIndex is null || seFaultIndex is null)
        {
            return new CableSizingResult
            {
                Found = false,
                TempFactor = tempFactor,
                GroupingFactor = grpFactor,
                MinAreaShortCircuitMm2 = minAreaAk
            };
        }

        // Example: current passes at index 3 (6 mm²), drop at 5 (16 mm²), fault area at 7 (35
        // mm²), so index 7 is chosen and 35 mm² is returned.
        var chosenIdx = Math.Max(seCurrentIndex.Value, Math.Max(seVoltageDropIndex.Value, seFaultIndex.Value));

        // Ties resolve to Ampacity when the current index equals the chosen one; if drop and fault
        // indices are equal and both exceed the current index, VoltageDrop wins.
        var governing = chosenIdx == seVoltageDropIndex.Value && seVoltageDropIndex.Value > seCurrentIndex.Value && seVoltageDropIndex.Value >= seFaultIndex.Value
            ? CableGoverning.VoltageDrop
            : chosenIdx == seFaultIndex.Value && seFaultIndex.Value > seCurrentIndex.Value && seFaultIndex.Value >= seVoltageDropIndex.Value
                ? CableGoverning.ShortCircuit
                : CableGoverning.Ampacity;

        // The drop is recomputed because the chosen section can be larger than the one that first
        // passed the drop check.
        var chosenDrop = VoltageDropCalculator.Calculate(new VoltageDropInput
        {
            System = input.System,
            Material = input.Material,
            SystemVoltageV = input.SystemVoltageV,
            LoadCurrentA = input.LoadCurrentA,
            LengthM = input.LengthM,
            CrossSectionMm2 = Sections[chosenIdx],
            PowerFactor = input.PowerFactor,
            OperatingTempC = operatingTemp,
            AllowedDropPercent = input.AllowedDropPercent
        });

        return new CableSizingResult
        {
            CrossSectionMm2 = Sections[chosenIdx],
            DeratedAmpacityA = ampacities[chosenIdx] * tempFactor * grpFactor,
            TempFactor = tempFactor,
            GroupingFactor = grpFactor,
            VoltageDropPercent = chosenDrop.VoltageDropPercent,
            MinAreaShortCircuitMm2 = minAreaAk,
            Governing = governing,
            Found = true
        };
    }

    public static double ShortCircuitMinArea(CableSizingInput input)
    {
        if (input.FaultCurrentKa <= 0)
            return 0;

        var K = MaterialK(input.Material, input.Insulation);
        return input.FaultCurrentKa * 1000.0 * Math.Sqrt(input.FaultClearingTimeS) / K;
    }

    /// <summary>
    /// Any pair not listed falls back to 115.
    /// </summary>
    private static double MaterialK(ConductorMaterial m, Insulation ins) => (m, ins) switch
    {
        (ConductorMaterial.Copper, Insulation.Pvc) => 115,
        (ConductorMaterial.Copper, Insulation.Xlpe) => 143,
        (ConductorMaterial.Aluminum, Insulation.Pvc) => 76,
        (ConductorMaterial.Aluminum, Insulation.Xlpe) => 94,
        _ => 115
    };

    /// <summary>
    /// Any loaded-conductor count other than 3 selects the two-conductor table, and any unmatched
    /// combination falls to AlXlpe2.
    /// </summary>
    private static double[] AmpacityTable(ConductorMaterial m, Insulation ins, int loaded) =>
        (m, ins, loaded) switch
        {
            (ConductorMaterial.Copper, Insulation.Pvc, 3) => CuPvc3,
            (ConductorMaterial.Copper, Insulation.Pvc, _) => CuPvc2,
            (ConductorMaterial.Copper, Insulation.Xlpe, 3) => CuXlpe3,
            (ConductorMaterial.Copper, Insulation.Xlpe, _) => CuXlpe2,
            (ConductorMaterial.Aluminum, Insulation.Pvc, 3) => AlPvc3,
            (ConductorMaterial.Aluminum, Insulation.Pvc, _) => AlPvc2,
            (ConductorMaterial.Aluminum, Insulation.Xlpe, 3) => AlXlpe3,
            _ => AlXlpe2
        };

    /// <summary>
    /// Temperatures outside the table are clamped to its end factors. Example: PVC at 42 °C lies
    /// between 40 °C (0.87) and 45 °C (0.79), giving 0.87 − 0.08 × 2/5 = 0.838.
    /// </summary>
    public static double AmbientFactor(Insulation ins, double ambientC)
    {
        var table = ins == Insulation.Xlpe ? AmbientXlpe : AmbientPvc;
        if (ambientC <= table[0].Amb) return table[0].F;
        if (ambientC >= table[^1].Amb) return table[^1].F;
        for (var i = 1; i < table.Length; i++)
        {
            if (ambientC <= table[i].Amb)
            {
                var (t0, f0) = table[i - 1];
                var (t1, f1) = table[i];
                return f0 + (f1 - f0) * (ambientC - t0) / (t1 - t0);
            }
        }
        // Reached only when no comparison succeeds, such as a NaN ambient, which then yields 1.0.
        return 1.0;
    }

    public static double GroupingFactor(int circuits)
    {
        // Zero or negative counts also return 1.0. Example: 3 circuits give index 2, which is
        // 0.70.
        if (circuits <= 1) return 1.0;
        var idx = Math.Min(circuits, Grouping.Length) - 1;
        return Grouping[idx];
    }
}
