/*
 * Holds the inputs for a room heat-loss estimate: envelope and glass areas with U-values,
 * temperature difference, volume, air changes, ventilation flow and a safety percentage.
 */
namespace JalsaVo.Calculations.Mechanical;

public sealed record HeatLossInput
{
    public double EnvelopeAreaM2 { get; init; }
    public double EnvelopeU { get; init; } = 0.6;
    public double GlassAreaM2 { get; init; }
    public double GlassU { get; init; } = 2.8;
    public double DeltaT { get; init; } = 25;
    public double RoomVolumeM3 { get; init; }
    public double InfiltrationAch { get; init; } = 0.5;
    public double VentilationM3H { get; init; }
    public double SafetyPercent { get; init; } = 10;
}
