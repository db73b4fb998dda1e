using System;

namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for sizing a three-phase distribution transformer and
/// sanity-checking its secondary fault current.
/// </summary>
public sealed record TransformerInput
{
    /// <summary>Load power in kW.</summary>
    public double LoadKw { get; init; }

    /// <summary>Power factor between 0 and 1. Default: 0.8.</summary>
    public double PowerFactor { get; init; } = 0.8;

    /// <summary>Spare / growth allowance in percent. Default: 25%.</summary>
    public double SparePercent { get; init; } = 25.0;

    /// <summary>Secondary line-to-line voltage in V (three-phase). Default: 400.</summary>
    public double LineVoltageV { get; init; } = 400.0;

    /// <summary>Transformer impedance in percent. Default: 5%.</summary>
    public double ImpedancePercent { get; init; } = 5.0;
}

/// <summary>
/// Result of sizing the demand and looking up a standard rating.
/// </summary>
public sealed record SizingResult
{
    /// <summary>Required apparent power in kVA.</summary>
    public double RequiredKva { get; init; }

    /// <summary>Recommended standard rating in kVA (0 if none).</summary>
    public double RecommendedKva { get; init; }

    /// <summary>True when a standard rating covers the requirement.</summary>
    public bool Found { get; init; }
}

/// <summary>
/// Results of the transformer calculation.
/// </summary>
public sealed record TransformerResult
{
    /// <summary>Apparent power of the load at full load in kVA.</summary>
    public double LoadKva { get; init; }

    /// <summary>Required nameplate apparent power in kVA.</summary>
    public double RequiredKva { get; init; }

    /// <summary>Recommended standard rating in kVA (0 if none).</summary>
    public double RecommendedKva { get; init; }

    /// <summary>True when a standard rating covers the requirement.</summary>
    public bool Found { get; init; }

    /// <summary>Secondary full-load current in A (per phase).</summary>
    public double FullLoadCurrentA { get; init; }

    /// <summary>Secondary symmetrical fault current in kA.</summary>
    public double SecondaryFaultKa { get; init; }

    /// <summary>Fault MVA (rated MVA divided by the per-unit impedance).</summary>
    public double SecondaryFaultMva { get; init; }

    /// <summary>Load as a percentage of the rating (loading check).</summary>
    public double LoadingPercent { get; init; }
}

/// <summary>
/// Sizes a distribution transformer from load demand and estimates its
/// secondary fault current.
/// </summary>
public static class TransformerCalculator
{
    /// <summary>
    /// The standard rating table in kVA.
    /// </summary>
    private static readonly double[] Standard =
        { 25, 50, 100, 160, 250, 400, 630, 800, 1000, 1250, 1600, 2000, 2500 };

    /// <summary>
    /// Calculates the transformer.
    /// </summary>
    /// <param name="input">Inputs (must not be null).</param>
    /// <returns>A populated <see cref="TransformerResult"/>.</returns>
    /// <exception cref="ArgumentException">Thrown when an input is invalid.</exception>
    public static TransformerResult Calculate(TransformerInput input)
    {
        // Each check throws before any arithmetic, so the divisions below never see a zero or
        // negative load, power factor, voltage or impedance.
        if (input.LoadKw <= 0)
        {
            throw new ArgumentException("Load must be greater than zero.", nameof(input));
        }

        // A power factor of exactly 1 is accepted; zero is rejected because it is the divisor in
        // the kVA step.
        if (input.PowerFactor <= 0 || input.PowerFactor > 1)
        {
            throw new ArgumentException("Power factor must be between 0 and 1.", nameof(input));
        }

        // A spare of zero is allowed and sizes to the bare load kVA.
        if (input.SparePercent < 0)
        {
            throw new ArgumentException("Spare cannot be negative.", nameof(input));
        }

        if (input.LineVoltageV <= 0)
        {
            throw new ArgumentException("Line voltage must be greater than zero.", nameof(input));
        }

        if (input.ImpedancePercent <= 0)
        {
            throw new ArgumentException("Impedance must be greater than zero.", nameof(input));
        }

        // Worked example: 100 kW at 0.8 pf gives 125 kVA, and a 25% spare raises it to 156.25 kVA,
        // which picks the 160 kVA rating.
        double loadKva = input.LoadKw / input.PowerFactor;
        double required = loadKva * (1 + (input.SparePercent / 100d));

        // The table must stay in ascending order, because PickStandard returns the first entry
        // that is large enough.
        SizingResult sized = TransformerCalculator.PickStandard(required, TransformerCalculator.Standard);

        double currentA = 0, faultKa = 0, faultMva = 0, loading = 0;
        // When the requirement exceeds 2500 kVA, every derived figure stays zero, matching
        // RecommendedKva of 0.
        if (sized.Found)
        {
            // This is the current at the recommended rating, not at the load. For 160 kVA at 400
            // V: 160000 / (1.732 × 400) ≈ 230.9 A.
            currentA = (sized.RecommendedKva * 1000d) / (Math.Sqrt(3) * input.LineVoltageV);
            // Fault current is the rated current divided by the per-unit impedance, with the
            // source impedance taken as zero. For 230.9 A at 5%: 230.9 × 100 / 5 / 1000 ≈ 4.62 kA.
            faultKa = (currentA * 100d) / input.ImpedancePercent / 1000d;
            // For 160 kVA at 5%: 0.16 MVA / 0.05 = 3.2 MVA.
            faultMva = (sized.RecommendedKva / 1000d) / (input.ImpedancePercent / 100d);
            // Loading uses the load kVA without the spare, so the spare shows as headroom. For 125
            // / 160 this gives about 78.1%.
            loading = (loadKva / sized.RecommendedKva) * 100d;
        }

        return new TransformerResult
        {
            LoadKva = loadKva,
            RequiredKva = required,
            RecommendedKva = sized.RecommendedKva,
            Found = sized.Found,
            FullLoadCurrentA = currentA,
            SecondaryFaultKa = faultKa,
            SecondaryFaultMva = faultMva,
            LoadingPercent = loading,
        };
    }

    /// <summary>
    /// Returns the smallest standard value greater than or equal to the
    /// requirement, or a not-found result when none covers it.
    /// </summary>
    /// <param name="required">Required value (kVA or kW).</param>
    /// <param name="table">Standard rating table.</param>
    /// <returns>A <see cref="SizingResult"/> with the recommended standard.</returns>
    internal static SizingResult PickStandard(double required, double[] table)
    {
        // The first match wins, so duplicate entries do no harm. A NaN requirement fails every
        // comparison and ends as not found.
        foreach (double value in table)
        {
            if (value >= required)
            {
                return new SizingResult { RequiredKva = required, RecommendedKva = value, Found = true };
            }
        }

        // RecommendedKva keeps its default of 0 here, which callers read together with Found =
        // false.
        return new SizingResult { RequiredKva = required, Found = false };
    }
}
