/*
 * Works out a room's design heat loss in watts from fabric conduction, infiltration and mechanical
 * ventilation, then adds a percentage safety allowance. Calculate first rejects negative inputs
 * and a non-positive temperature difference, then sums the three losses. The result record keeps
 * every stage, so callers can show the breakdown next to the total in W, kW and BTU/h.
 */
using System;

namespace JalsaVo.Calculations.Mechanical;

public sealed record HeatLossResult
{
    public double FabricWatt { init; get; }
    public double InfiltrationWatt { init; get; }
    public double VentilationWatt { init; get; }
    public double TotalBeforeSafetyWatt { init; get; }
    public double Watt { init; get; }
    public double Kw { init; get; }
    public double BtuPerHour { init; get; }
}

public static class HeatLossCalculator
{
    /// <summary>
    /// Heat carried by air in W per (m³/h) per kelvin; it turns an airflow in m³/h straight into
    /// watts.
    /// </summary>
    public const double AirFactor = 0.33;
    /// <summary>
    /// BTU per hour in one watt, used only for the BtuPerHour output.
    /// </summary>
    public const double BtuPerWatt = 3.412142;

    public static HeatLossResult Calculate(HeatLossInput input)
    {
        if (input.EnvelopeAreaM2 < 0 || input.GlassAreaM2 < 0 || input.RoomVolumeM3 < 0)
        {
            throw new ArgumentException("Areas and volume cannot be negative.", nameof(input));
        }

        if (input.EnvelopeU < 0 || input.GlassU < 0)
        {
            throw new ArgumentException("U-values cannot be negative.", nameof(input));
        }

        // Zero is rejected here even though zero areas and flows are allowed, so every accepted
        // input gives a heat loss above zero only if some area or airflow is non-zero.
        if (input.DeltaT <= 0)
        {
            throw new ArgumentException("Temperature difference must be greater than zero.", nameof(input));
        }

        if (input.InfiltrationAch < 0 || input.VentilationM3H < 0)
        {
            throw new ArgumentException("Infiltration and ventilation cannot be negative.", nameof(input));
        }

        if (input.SafetyPercent < 0)
        {
            throw new ArgumentException("Safety cannot be negative.", nameof(input));
        }

        // U times area, summed for opaque envelope and glass, gives W/K; e.g. (0.5 × 100 + 2.8 ×
        // 10) × 20 K = 1560 W.
        var fabricWatts = (input.EnvelopeU * input.EnvelopeAreaM2 + input.GlassU * input.GlassAreaM2) * input.DeltaT;
        // Air changes per hour times room volume gives infiltration airflow in m³/h; e.g. 0.5 ×
        // 200 = 100 m³/h, so 0.33 × 100 × 20 = 660 W.
        var airChangeVolume = input.InfiltrationAch * input.RoomVolumeM3;
        var infiltrationWatts = AirFactor * airChangeVolume * input.DeltaT;
        var ventilationWatts = AirFactor * input.VentilationM3H * input.DeltaT;
        var totalBeforeSafety = fabricWatts + infiltrationWatts + ventilationWatts;
        // The safety percentage scales the whole sum; e.g. (1560 + 660 + 330) × 1.10 = 2805 W,
        // which is 2.805 kW and about 9571 BTU/h.
        var totalWatts = totalBeforeSafety * (1 + input.SafetyPercent / 100);

        return new HeatLossResult
        {
            FabricWatt = fabricWatts,
            InfiltrationWatt = infiltrationWatts,
            VentilationWatt = ventilationWatts,
            TotalBeforeSafetyWatt = totalBeforeSafety,
            Watt = totalWatts,
            Kw = totalWatts / 1000,
            BtuPerHour = totalWatts * BtuPerWatt
        };
    }
}
