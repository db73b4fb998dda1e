namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for a minimum indoor lighting design; defaults describe a 6 × 4 m room at 500 lux.
/// </summary>
public sealed record LightingInput
{
    /// <summary>Required average illuminance. Must be greater than zero, in lux.</summary>
    public double RequiredLux { get; init; } = 500;

    /// <summary>Room length. Must be greater than zero, in metres.</summary>
    public double RoomLengthM { get; init; } = 6.0;

    /// <summary>Room width. Must be greater than zero, in metres.</summary>
    public double RoomWidthM { get; init; } = 4.0;

    /// <summary>Luminaire mounting height above the work plane. Must be greater than zero, in metres.</summary>
    public double MountingHeightM { get; init; } = 2.5;

    /// <summary>Initial light flux per luminaire. Must be greater than zero, in lumens.</summary>
    public double LuminaireLumens { get; init; } = 1500;

    /// <summary>
    /// Utilisation factor as 0–1; 0 means interpolate it from the room-index table.
    /// </summary>
    public double UtilizationFactor { get; init; } = 0.6;

    /// <summary>Maintenance factor in (0, 1].</summary>
    public double MaintenanceFactor { get; init; } = 0.8;

    /// <summary>Maximum allowed spacing-to-height ratio.</summary>
    public double MaxSpacingRatio { get; init; } = 1.5;
}
