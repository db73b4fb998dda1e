/*
 * Sizes a fan and its motor from airflow and static pressure. Calculate validates the input, then
 * works in a chain: it turns air power into fan shaft power using the fan efficiency, and into
 * electrical motor input using the motor efficiency. It adds a margin to the shaft power and picks
 * the first standard motor that covers it. It also reports specific fan power from the motor
 * input.
 */
using System;

namespace JalsaVo.Calculations.Mechanical;

public sealed record FanInput
{
    public double AirflowM3H { get; init; }
    public double StaticPressurePa { get; init; }
    public double Efficiency { get; init; } = 0.65;
    public double MotorEfficiency { get; init; } = 0.90;
    public double MotorMarginPercent { get; init; } = 15;
}

public sealed record FanResult
{
    public double AirPowerWatt { get; init; }
    public double PowerWatt { get; init; }
    public double PowerKw { get; init; }
    public double MotorInputKw { get; init; }
    public double RequiredMotorKw { get; init; }
    public double RecommendedMotorKw { get; init; }
    public bool MotorFound { get; init; }
    public double SpecificFanPowerWPerLs { get; init; }
}

public static class FanCalculator
{
    /// <summary>
    /// Ascending standard motor sizes in kW; the loop below relies on this order so the first match
    /// is the smallest adequate motor.
    /// </summary>
    private static readonly double[] StandardMotorKw = { 0.37, 0.55, 0.75, 1.1, 1.5, 2.2, 3, 4, 5.5, 7.5, 11, 15, 18.5, 22, 30, 37, 45, 55, 75, 90, 110, 132, 160, 200, 250, 315 };

    public static FanResult Calculate(FanInput input)
    {
        if (input.AirflowM3H <= 0) throw new ArgumentException("Airflow must be greater than zero.", nameof(input));
        if (input.StaticPressurePa <= 0) throw new ArgumentException("Pressure must be greater than zero.", nameof(input));
        if (input.Efficiency <= 0 || input.Efficiency > 1) throw new ArgumentException("Efficiency must be between 0 and 1.", nameof(input));
        if (input.MotorEfficiency <= 0 || input.MotorEfficiency > 1) throw new ArgumentException("Motor efficiency must be between 0 and 1.", nameof(input));
        if (input.MotorMarginPercent < 0) throw new ArgumentException("Motor margin cannot be negative.", nameof(input));

        // m³/h divided by 3600 gives m³/s, and m³/s times Pa gives watts; 3600 m³/h at 500 Pa
        // yields 500 W.
        double airPowerW = (input.AirflowM3H / 3600.0) * input.StaticPressurePa;
        double fanPowerW = airPowerW / input.Efficiency;
        double motorInputW = fanPowerW / input.MotorEfficiency;
        // The margin applies to shaft power, not motor input: 500 W air power at 0.65 gives 769 W,
        // and a 15% margin gives 885 W.
        double requiredMotorW = fanPowerW * (1.0 + input.MotorMarginPercent / 100.0);

        double recommended = 0;
        bool found = false;
        // With 885 W required, 0.75 kW is too small and 1.1 kW is chosen; above 315 kW nothing
        // matches, so the result stays 0 with MotorFound false.
        foreach (var size in StandardMotorKw)
        {
            if (size * 1000.0 >= requiredMotorW)
            {
                recommended = size;
                found = true;
                break;
            }
        }

        // Dividing m³/h by 3.6 gives litres per second, so specific fan power is motor input watts
        // per l/s; 3600 m³/h with 855 W input gives about 0.85.
        double airflowLs = input.AirflowM3H / 3.6;
        double sfp = airflowLs > 0 ? motorInputW / airflowLs : 0;

        return new FanResult
        {
            AirPowerWatt = airPowerW,
            PowerWatt = fanPowerW,
            PowerKw = fanPowerW / 1000.0,
            MotorInputKw = motorInputW / 1000.0,
            RequiredMotorKw = requiredMotorW / 1000.0,
            RecommendedMotorKw = recommended,
            MotorFound = found,
            SpecificFanPowerWPerLs = sfp
        };
    }
}
