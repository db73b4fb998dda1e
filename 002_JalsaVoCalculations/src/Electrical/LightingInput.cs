using JalsaVo.Core.Models;

namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Input data for room lighting design; defaults describe a 6 × 4 m room at 500 lux.
/// </summary>
public sealed record LightingInput
{
    public double RequiredLux { get; init; } = 500;
    public double RoomLengthM { get; init; } = 6.0;
    public double RoomWidthM { get; init; } = 4.0;
    public double MountingHeightM { get; init; } = 2.5;
    public double LuminaireLumens { get; init; } = 1500;
    public double UtilizationFactor { get; init; } = 0.6;
    public double MaintenanceFactor { get; init; } = 0.8;
    public double MaxSpacingRatio { get; init; } = 1.5;
}
