namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for a minimum indoor lighting design.
/// </summary>
public sealed record LightingInput
{
    /// <summary>Required average illuminance. Must be greater than zero, in lux.</summary>
    public double RequiredLux { get; init; }

    /// <summary>Room length. Must be greater than zero, in metres.</summary>
    public double RoomLengthM { get; init; }

    /// <summary>Room width. Must be greater than zero, in metres.</summary>
    public double RoomWidthM { get; init; }

    /// <summary>Luminaire mounting height above the work plane. Must be greater than zero, in metres.</summary>
    public double MountingHeightM { get; init; }

    /// <summary>Initial light flux per luminaire. Must be greater than zero, in lumens.</summary>
    public double LuminaireLumens { get; init; }

    /// <summary>
    /// Utilisation factor as 0–1; 0 means interpolate it from the room-index table.
    /// </summary>
    public double UtilizationFactor { get; init; }

    /// <summary>Maintenance factor in (0, 1].</summary>
    public double MaintenanceFactor { get; init; }

    /// <summary>Maximum allowed spacing-to-height ratio.</summary>
    public double MaxSpacingRatio { get; init; }
}
