using System;

namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for sizing a generator set: steady load plus the worst-case
/// motor-starting step and the transient voltage dip it causes.
/// </summary>
public sealed record GeneratorInput
{
    /// <summary>Load power in kW.</summary>
    public double LoadKw { get; init; }

    /// <summary>Power factor between 0 and 1. Default: 0.8.</summary>
    public double PowerFactor { get; init; } = 0.8;

    /// <summary>Spare / growth allowance in percent. Default: 10%.</summary>
    public double SparePercent { get; init; } = 10.0;

    /// <summary>Three-phase line-to-line voltage in V. Default: 400.</summary>
    public double LineVoltageV { get; init; } = 400.0;

    /// <summary>Subtransient reactance as a per-unit on the alternator's own kVA base. Default: 0.15.</summary>
    public double SubtransientReactance { get; init; } = 0.15;

    /// <summary>Rated output of the largest motor on the set, in kW. Zero skips the motor-start check.</summary>
    public double LargestMotorKw { get; init; }

    /// <summary>Locked-rotor kVA as a multiple of the motor running kVA. Default: 6.</summary>
    public double StartingMultiple { get; init; } = 6.0;

    /// <summary>Maximum acceptable voltage dip on starting, in percent. Default: 15.0.</summary>
    public double MaxDipPercent { get; init; } = 15.0;
}

/// <summary>
/// Results of the generator calculation.
/// </summary>
public sealed record GeneratorResult
{
    /// <summary>Required apparent power for the steady load in kVA.</summary>
    public double RequiredKva { get; init; }

    /// <summary>Recommended standard alternator rating in kVA (0 if none).</summary>
    public double RecommendedKva { get; init; }

    /// <summary>True when a standard rating covers the requirement.</summary>
    public bool Found { get; init; }

    /// <summary>Line current at the recommended rating in A (per phase).</summary>
    public double FullLoadCurrentA { get; init; }

    /// <summary>Locked-rotor apparent power drawn when the largest motor starts, in kVA; zero when not checked.</summary>
    public double MotorStartKva { get; init; }

    /// <summary>Transient voltage dip on motor start, in percent; zero when not checked.</summary>
    public double VoltageDipPercent { get; init; }

    /// <summary>True when the dip is within <see cref="GeneratorInput.MaxDipPercent"/> or there is no motor to check.</summary>
    public bool DipOk { get; init; }

    /// <summary>True when a valid motor-start check was performed.</summary>
    public bool MotorStartChecked { get; init; }
}

/// <summary>
/// Sizes a generator set from steady load demand and the worst-case motor-starting step.
/// </summary>
public static class GeneratorCalculator
{
    /// <summary>
    /// Combined efficiency and power factor used to turn motor kW into running kVA.
    /// </summary>
    internal const double MotorEffPf = 0.72;

    /// <summary>
    /// Standard alternator (kVA) ratings available.
    /// </summary>
    private static readonly double[] Standard =
        { 10, 15, 20, 30, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000 };

    /// <summary>
    /// Calculates the generator set.
    /// </summary>
    /// <param name="input">Inputs (must not be null).</param>
    /// <returns>A populated <see cref="GeneratorResult"/>.</returns>
    /// <exception cref="ArgumentException">Thrown when an input is invalid.</exception>
    public static GeneratorResult Calculate(GeneratorInput input)
    {
        if (input.LoadKw <= 0)
        {
            throw new ArgumentException("Load must be greater than zero.", nameof(input));
        }

        if (input.PowerFactor <= 0 || input.PowerFactor > 1)
        {
            throw new ArgumentException("Power factor must be between 0 and 1.", nameof(input));
        }

        if (input.SparePercent < 0)
        {
            throw new ArgumentException("Spare cannot be negative.", nameof(input));
        }

        // Worked example: 40 kW at 0.8 pf is 50 kVA, and a 10% spare raises it to 55 kVA, which
        // picks the 63 kVA rating.
        double required = (input.LoadKw / input.PowerFactor) * (1 + (input.SparePercent / 100d));
        // The generator reuses the transformer lookup with its own ascending table. Above 1000 kVA
        // nothing is found.
        SizingResult sized = TransformerCalculator.PickStandard(required, GeneratorCalculator.Standard);

        double currentA = 0;
        double motorKva = 0;
        double dip = 0;
        // The motor check needs a found rating as its base, plus a positive motor size and
        // reactance. A zero reactance skips the check rather than throwing.
        bool checkMotor = input.LargestMotorKw > 0 && sized.Found && input.SubtransientReactance > 0;

        // Line current is worked out whenever a rating is found, even when the motor check is
        // skipped.
        if (sized.Found)
        {
            currentA = (sized.RecommendedKva * 1000d) / (Math.Sqrt(3) * input.LineVoltageV);
        }

        if (checkMotor)
        {
            // Dividing by the combined 0.72 turns shaft kW into running kVA. For 7.5 kW this is
            // about 10.42 kVA.
            double runningKva = input.LargestMotorKw / GeneratorCalculator.MotorEffPf;
            // The locked-rotor kVA is the running kVA times the starting multiple: 6 × 10.42 ≈
            // 62.5 kVA.
            motorKva = input.StartingMultiple * runningKva;
            double reactiveStep = motorKva * input.SubtransientReactance;
            // The dip is step / (rating + step), so it always stays below 100%. For 62.5 × 0.15 =
            // 9.375 on 63 kVA: 9.375 / 72.375 ≈ 12.95%, within the default 15%.
            dip = ((reactiveStep / (sized.RecommendedKva + reactiveStep)) * 100d);
        }

        // When the check is skipped, DipOk reports true and MotorStartKva and the dip stay zero.
        // Callers need MotorStartChecked to tell this apart from a pass.
        return new GeneratorResult
        {
            RequiredKva = required,
            RecommendedKva = sized.RecommendedKva,
            Found = sized.Found,
            FullLoadCurrentA = currentA,
            MotorStartKva = motorKva,
            VoltageDipPercent = dip,
            DipOk = !checkMotor || dip <= input.MaxDipPercent,
            MotorStartChecked = checkMotor,
        };
    }
}
