/*
 * Estimates a room's cooling load from building, occupancy and ventilation inputs, returning every
 * component in watts along with totals in tons and BTU per hour. CoolingLoadInput carries the
 * inputs, Calculate checks them and does the arithmetic, and CoolingLoadResult returns the
 * breakdown. Sensible and latent gains are summed separately. Their total is then raised by the
 * safety percentage before the unit conversions.
 */
using System;

namespace JalsaVo.Calculations.Mechanical;

/// <summary>
/// Any property left unset keeps its default. Areas, people, equipment and fresh air start at zero,
/// so those components add nothing unless set.
/// </summary>
public sealed record CoolingLoadInput
{
    public double EnvelopeAreaM2 { get; init; }
    public double EnvelopeU { get; init; } = 1.5;
    public double GlassAreaM2 { get; init; }
    public double GlassU { get; init; } = 3.0;
    public double SolarGainWm2 { get; init; } = 400;
    public double ShadingFactor { get; init; } = 1.0;
    public double DeltaTK { get; init; } = 12;
    public int People { get; init; }
    public double FloorAreaM2 { get; init; }
    public double LightingWm2 { get; init; } = 12;
    public double EquipmentW { get; init; }
    public double FreshAirLs { get; init; }
    public double HumidityDiffGkg { get; init; } = 6;
    public double SafetyPercent { get; init; } = 10;
}

/// <summary>
/// SensibleWatt and LatentWatt are sums of the components listed above them. TotalWatt is the only
/// value that includes the safety margin, and Tons and BtuPerHour are derived from it.
/// </summary>
public sealed record CoolingLoadResult
{
    public double EnvelopeWatt { get; init; }
    public double GlassConductionWatt { get; init; }
    public double SolarWatt { get; init; }
    public double PeopleSensibleWatt { get; init; }
    public double LightingWatt { get; init; }
    public double EquipmentWatt { get; init; }
    public double FreshAirSensibleWatt { get; init; }
    public double SensibleWatt { get; init; }
    public double PeopleLatentWatt { get; init; }
    public double FreshAirLatentWatt { get; init; }
    public double LatentWatt { get; init; }
    public double TotalBeforeSafetyWatt { get; init; }
    public double TotalWatt { get; init; }
    public double Tons { get; init; }
    public double BtuPerHour { get; init; }
    public double SensibleHeatRatio { get; init; }
}

public static class CoolingLoadCalculator
{
    public const double WattsPerTon = 3516.85;
    public const double BtuPerWatt = 3.412142;
    public const double PersonSensibleW = 75;
    public const double PersonLatentW = 55;
    public const double FreshAirSensibleCoeff = 1.23;
    public const double FreshAirLatentCoeff = 3.0;

    public static CoolingLoadResult Calculate(CoolingLoadInput input)
    {
        // All checks run before any arithmetic, so invalid input throws ArgumentException and no
        // partial result is returned.
        if (input.EnvelopeAreaM2 < 0 || input.GlassAreaM2 < 0 || input.FloorAreaM2 < 0)
            throw new ArgumentException("Areas cannot be negative.", nameof(input));
        if (input.EnvelopeU < 0 || input.GlassU < 0 || input.SolarGainWm2 < 0 ||
            input.LightingWm2 < 0 || input.EquipmentW < 0)
            throw new ArgumentException("Loads and U-values cannot be negative.", nameof(input));
        // The range is inclusive: 0 removes solar gain entirely and 1 applies it in full.
        if (input.ShadingFactor is < 0 or > 1)
            throw new ArgumentException("Shading factor must be between 0 and 1.", nameof(input));
        if (input.People < 0 || input.FreshAirLs < 0)
            throw new ArgumentException("People and fresh-air flow cannot be negative.", nameof(input));
        if (input.SafetyPercent < 0)
            throw new ArgumentException("Safety factor cannot be negative.", nameof(input));

        var envelope = input.EnvelopeU * input.EnvelopeAreaM2 * input.DeltaTK;
        var glass = input.GlassU * input.GlassAreaM2 * input.DeltaTK;
        // Solar gain ignores DeltaTK. For example, 10 m² of glass at 400 W/m² with a shading
        // factor of 0.5 adds 2000 W.
        var solar = input.GlassAreaM2 * input.SolarGainWm2 * input.ShadingFactor;
        var people = input.People * PersonSensibleW;
        var lighting = input.LightingWm2 * input.FloorAreaM2;
        var equipment = input.EquipmentW;
        // For example, 50 L/s of fresh air at a 12 K difference gives 1.23 × 50 × 12 = 738 W.
        var freshAir = FreshAirSensibleCoeff * input.FreshAirLs * input.DeltaTK;

        var sensible = envelope + glass + solar + people + lighting + equipment + freshAir;
        var latentPeople = input.People * PersonLatentW;
        // With the same 50 L/s and the default humidity difference of 6 g/kg, this gives 3.0 × 50
        // × 6 = 900 W.
        var latentFresh = FreshAirLatentCoeff * input.FreshAirLs * input.HumidityDiffGkg;
        var latent = latentPeople + latentFresh;
        var before = sensible + latent;
        // With the default 10 percent, a 10000 W load before safety becomes 11000 W.
        var total = before * (1 + input.SafetyPercent / 100.0);

        // Continuing the example, 11000 W is about 3.13 tons and 37534 BTU/h. The ratio falls back
        // to 0 when the pre-safety total is not positive, which avoids dividing by zero for
        // all-zero input.
        return new CoolingLoadResult
        {
            EnvelopeWatt = envelope,
            GlassConductionWatt = glass,
            SolarWatt = solar,
            PeopleSensibleWatt = people,
            LightingWatt = lighting,
            EquipmentWatt = equipment,
            FreshAirSensibleWatt = freshAir,
            SensibleWatt = sensible,
            PeopleLatentWatt = latentPeople,
            FreshAirLatentWatt = latentFresh,
            LatentWatt = latent,
            TotalBeforeSafetyWatt = before,
            TotalWatt = total,
            Tons = total / WattsPerTon,
            BtuPerHour = total * BtuPerWatt,
            SensibleHeatRatio = before > 0 ? sensible / before : 0
        };
    }
}
