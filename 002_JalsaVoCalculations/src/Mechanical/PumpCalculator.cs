/*
 * Sizes a pump and its motor from flow and head, and optionally checks suction conditions against
 * the pump's required NPSH. Calculate validates the input, derives hydraulic, shaft and motor
 * input power, then picks the first catalogue motor rating that covers the shaft power plus
 * margin. The NPSH check runs only when NpshRequiredM is above zero; otherwise its result fields
 * stay unset.
 */
using System;

namespace JalsaVo.Calculations.Mechanical;

/// <summary>
/// StaticSuctionM is added to NPSH available and SuctionLossM is subtracted from it; Efficiency and
/// MotorEfficiency must lie in (0, 1].
/// </summary>
public sealed record PumpInput
{
    public double FlowM3H { init; get; }
    public double HeadM { init; get; }
    public double Efficiency { get; init; } = 0.70;
    public double FluidDensity { get; init; } = 1000;
    public double MotorEfficiency { get; init; } = 0.90;
    public double MotorMarginPercent { get; init; } = 15;
    public double StaticSuctionM { init; get; }
    public double SuctionLossM { init; get; }
    public double NpshRequiredM { init; get; }
}

/// <summary>
/// NpshMarginM and NpshOk are null, and NpshAvailableM is 0, when no NPSH required value was given;
/// RecommendedMotorKw is 0 when MotorFound is false.
/// </summary>
public sealed record PumpResult
{
    public double HydraulicPowerW { init; get; }
    public double ShaftPowerW { init; get; }
    public double ShaftPowerKw { init; get; }
    public double MotorInputKw { init; get; }
    public double RequiredMotorKw { init; get; }
    public double RecommendedMotorKw { init; get; }
    public bool MotorFound { init; get; }
    public double NpshAvailableM { init; get; }
    public double? NpshMarginM { init; get; }
    public bool? NpshOk { init; get; }
}

public static class PumpCalculator
{
    public const double Gravity = 9.81;
    /// <summary>
    /// Atmospheric pressure as metres of water head, the starting term of NPSH available.
    /// </summary>
    public const double AtmosphericHeadM = 10.33;
    public const double VaporHeadM = 0.25;
    /// <summary>
    /// Extra head NPSH available must exceed NPSH required by before NpshOk is true.
    /// </summary>
    public const double NpshSafetyM = 0.5;

    /// <summary>
    /// Ratings in kW, kept in ascending order, since the selection loop takes the first entry large
    /// enough as the smallest fit.
    /// </summary>
    private static readonly double[] StandardMotorKw =
    [
        0.37, 0.55, 0.75, 1.1, 1.5, 2.2, 3, 4, 5.5,
        7.5, 11, 15, 18.5, 22, 30, 37, 45, 55, 75,
        90, 110, 132, 160, 200, 250, 315
    ];

    public static PumpResult Calculate(PumpInput input)
    {
        if (input.FlowM3H <= 0)
        {
            throw new ArgumentException("Flow rate must be greater than zero.", nameof(input));
        }

        if (input.HeadM <= 0)
        {
            throw new ArgumentException("Head must be greater than zero.", nameof(input));
        }

        if (input.Efficiency <= 0 || input.Efficiency > 1)
        {
            throw new ArgumentException("Efficiency must be between 0 and 1.", nameof(input));
        }

        if (input.FluidDensity <= 0)
        {
            throw new ArgumentException("Fluid density must be greater than zero.", nameof(input));
        }

        if (input.MotorEfficiency <= 0 || input.MotorEfficiency > 1)
        {
            throw new ArgumentException("Motor efficiency must be between 0 and 1.", nameof(input));
        }

        if (input.MotorMarginPercent < 0)
        {
            throw new ArgumentException("Motor margin cannot be negative.", nameof(input));
        }

        if (input.NpshRequiredM < 0)
        {
            throw new ArgumentException("NPSH required cannot be negative.", nameof(input));
        }

        // Example: 36 m³/h is 0.01 m³/s; with 20 m head and water, hydraulic power is 1000 × 9.81
        // × 0.01 × 20 = 1962 W.
        var volumetricFlowM3PerS = input.FlowM3H / 3600.0;
        var hydraulicPower = input.FluidDensity * Gravity * volumetricFlowM3PerS * input.HeadM;
        // Continuing the example: 1962 / 0.70 ≈ 2803 W at the shaft, and 2803 / 0.90 ≈ 3114 W
        // drawn by the motor.
        var shaftPower = hydraulicPower / input.Efficiency;
        var motorInput = shaftPower / input.MotorEfficiency;
        // The margin is applied to shaft power, not motor input: 2803 × 1.15 ≈ 3223 W required.
        var required = shaftPower * (1 + (input.MotorMarginPercent / 100));

        var recommended = 0d;
        var motorFound = false;
        // Ratings compare in watts; 3 kW falls short of 3223 W, so 4 kW is chosen. Above 315 kW
        // nothing matches and motorFound stays false.
        foreach (var standardKw in StandardMotorKw)
        {
            if (standardKw * 1000 >= required)
            {
                recommended = standardKw;
                motorFound = true;
                break;
            }
        }

        var npshAvailable = 0d;
        double? npshMargin = null;
        bool? npshOk = null;
        if (input.NpshRequiredM > 0)
        {
            // Example: 10.33 − 0.25 + 2 m static suction − 1 m suction loss = 11.08 m available;
            // with 3 m required the margin is 8.08 m and the check passes because 11.08 ≥ 3.5.
            npshAvailable = AtmosphericHeadM - VaporHeadM + input.StaticSuctionM - input.SuctionLossM;
            npshMargin = npshAvailable - input.NpshRequiredM;
            npshOk = npshAvailable >= input.NpshRequiredM + NpshSafetyM;
        }

        return new PumpResult
        {
            HydraulicPowerW = hydraulicPower,
            ShaftPowerW = shaftPower,
            ShaftPowerKw = shaftPower / 1000,
            MotorInputKw = motorInput / 1000,
            RequiredMotorKw = required / 1000,
            RecommendedMotorKw = recommended,
            MotorFound = motorFound,
            NpshAvailableM = npshAvailable,
            NpshMarginM = npshMargin,
            NpshOk = npshOk
        };
    }
}
