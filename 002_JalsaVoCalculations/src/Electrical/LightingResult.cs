namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Indoor lighting design result (utilisation factor, spacing check).
/// </summary>
public sealed record LightingResult
{
    /// <summary>Room floor area in square metres.</summary>
    public double AreaM2 { get; init; }

    /// <summary>Room index k = (L × W) / (h × (L + W)).</summary>
    public double RoomIndex { get; init; }

    /// <summary>Utilisation factor used (user-supplied or interpolated from the room-index table).</summary>
    public double UtilizationFactorUsed { get; init; }

    /// <summary>True when the utilisation factor was looked up automatically; false when user-supplied.</summary>
    public bool UtilizationAuto { get; init; }

    /// <summary>Required luminaires before rounding up.</summary>
    public double RawCount { get; init; }

    /// <summary>Required luminaires, rounded up.</summary>
    public int LuminaireCount { get; init; }

    /// <summary>Luminaire columns along the room length.</summary>
    public int Columns { get; init; }

    /// <summary>Luminaire rows along the room width.</summary>
    public int Rows { get; init; }

    /// <summary>actual layout count = columns × rows.</summary>
    public int LayoutCount { get; init; }

    /// <summary>Spacing along the length: L / columns, metres.</summary>
    public double SpacingLengthM { get; init; }

    /// <summary>Spacing along the width: W / rows, metres.</summary>
    public double SpacingWidthM { get; init; }

    /// <summary>Maximum allowed spacing = ratio × mounting height.</summary>
    public double MaxSpacingM { get; init; }

    /// <summary>True when both spacings are within <see cref="MaxSpacingM"/>.</summary>
    public bool SpacingOk { get; init; }

    /// <summary>Illuminance achieved by the selected layout, lux.</summary>
    public double AchievedLux { get; init; }
}
