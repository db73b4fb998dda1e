using static System.Math;

namespace JalsaVo.Calculations.Mechanical;

/// <summary>
/// The per-person and per-area rates are both in L/s. Defaults are 2.5 L/s per person and 0.3 L/s
/// per square metre.
/// </summary>
public sealed record AchInput
{
    public double RoomVolumeM3 { get; init; }
    public double RequiredAch { get; init; }
    public double FloorAreaM2 { get; init; }
    public int People { get; init; }
    public double PersonRateLs { get; init; } = 2.5;
    public double AreaRateLsM2 { get; init; } = 0.3;
}
