namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Minimum interior lighting design.
/// Room index and the utilisation factor interpolated from a room-index table;
/// the luminaire layout and a spacing-to-height check.
/// </summary>
public static class LightingCalculator
{
    private static readonly double[] KTable = { 0.6, 0.8, 1.0, 1.25, 1.5, 2.0, 2.5, 3.0, 4.0, 5.0 };
    private static readonly double[] UfTable = { 0.42, 0.48, 0.53, 0.58, 0.62, 0.68, 0.72, 0.75, 0.79, 0.82 };

    /// <summary>
    /// Linear interpolation k -> Uf over fixed breakpoints; below 0.6 and above 5.0 the
    /// value is clamped rather than extrapolated.
    /// </summary>
    private static double UfFromRoomIndex(double k)
    {
        if (k <= KTable[0])
        {
            return UfTable[0];
        }

        if (k >= KTable[^1])
        {
            return UfTable[^1];
        }

        for (int i = 1; i < KTable.Length; i++)
        {
            if (k <= KTable[i])
            {
                // Example: k = 1.1 falls between 1.0 and 1.25, so fraction = 0.4 and Uf = 0.53 +
                // 0.4 × 0.05 = 0.55.
                double fraction = (k - KTable[i - 1]) / (KTable[i] - KTable[i - 1]);
                return UfTable[i - 1] + fraction * (UfTable[i] - UfTable[i - 1]);
            }
        }

        // This is reached only if no breakpoint matches, for example with NaN input, because the
        // clamps above already cover both ends.
        return UfTable[^1];
    }

    /// <summary>
    /// Calculates required luminaire count, columns/rows layout and spacing-to-height.
    /// </summary>
    /// <param name="input">Valid lighting parameters.</param>
    /// <exception cref="ArgumentException">
    /// Thrown when <see cref="LightingInput.RequiredLux"/>,
    /// <see cref="LightingInput.RoomLengthM"/>, <see cref="LightingInput.RoomWidthM"/>,
    /// <see cref="LightingInput.MountingHeightM"/> or
    /// <see cref="LightingInput.LuminaireLumens"/> is not greater than zero, if a
    /// provided <see cref="LightingInput.UtilizationFactor"/> exceeds 1, or if
    /// <see cref="LightingInput.MaintenanceFactor"/> is outside (0, 1].
    /// </exception>
    public static LightingResult Calculate(LightingInput input)
    {
        if (input.RequiredLux <= 0)
        {
            throw new ArgumentException("Illuminance must be greater than zero.", nameof(input));
        }

        if (input.RoomLengthM <= 0)
        {
            throw new ArgumentException("Room length must be greater than zero.", nameof(input));
        }

        if (input.RoomWidthM <= 0)
        {
            throw new ArgumentException("Room width must be greater than zero.", nameof(input));
        }

        if (input.MountingHeightM <= 0)
        {
            throw new ArgumentException("Mounting height must be greater than zero.", nameof(input));
        }

        if (input.LuminaireLumens <= 0)
        {
            throw new ArgumentException("Lumens per luminaire must be greater than zero.", nameof(input));
        }

        if (input.UtilizationFactor > 1)
        {
            throw new ArgumentException("Utilization factor must be 1 or less.", nameof(input));
        }

        if (input.MaintenanceFactor <= 0 || input.MaintenanceFactor > 1)
        {
            throw new ArgumentException("Maintenance factor must be between 0 and 1.", nameof(input));
        }

        double length = input.RoomLengthM;
        double width = input.RoomWidthM;
        double height = input.MountingHeightM;

        double area = length * width;
        // Example: a 10 m × 5 m room at 2.5 m gives 50 / (2.5 × 15) ≈ 1.33. Lengths must be
        // positive, because a zero sum here would divide by zero.
        double roomIndex = area / (height * (length + width));
        // A zero or negative factor selects table interpolation. The check above has already
        // rejected values over 1.
        bool utilizationAuto = input.UtilizationFactor <= 0;
        double utilizationFactor = utilizationAuto
            ? UfFromRoomIndex(roomIndex)
            : input.UtilizationFactor;

        double rawCount = input.RequiredLux * area
                          / (input.LuminaireLumens * utilizationFactor * input.MaintenanceFactor);
        int luminaireCount = (int)Math.Ceiling(rawCount);

        // Columns follow the room's aspect ratio: sqrt(N × L / W). With 12 luminaires in a 12 m ×
        // 6 m room this is sqrt(24) ≈ 4.9, so 5 columns and then 3 rows. The minimum of 1 keeps
        // the division on the next line safe.
        int columns = Math.Max(1, (int)Math.Round(Math.Sqrt(luminaireCount * length / width)));
        // Rows are rounded up so that rows × columns is never below the luminaire count; with 5
        // luminaires and 2 columns this gives 3 rows and 6 fittings, so the layout can hold more
        // than the calculated count.
        int rows = Math.Max(1, (int)Math.Ceiling((double)luminaireCount / columns));
        int layoutCount = rows * columns;

        double spacingLengthM = length / columns;
        double spacingWidthM = width / rows;
        // A zero MaxSpacingRatio makes the limit zero, so the spacing check fails for any room.
        double maxSpacingM = input.MaxSpacingRatio * height;
        bool spacingOk = spacingLengthM <= maxSpacingM && spacingWidthM <= maxSpacingM;

        // This uses the layout count, not the calculated count, so the achieved illuminance is at
        // least the required value whenever extra fittings are added to fill the grid.
        double achievedLux = layoutCount * input.LuminaireLumens * utilizationFactor
                             * input.MaintenanceFactor / area;

        return new LightingResult
        {
            AreaM2 = area,
            RoomIndex = roomIndex,
            UtilizationFactorUsed = utilizationFactor,
            UtilizationAuto = utilizationAuto,
            RawCount = rawCount,
            LuminaireCount = luminaireCount,
            Columns = columns,
            Rows = rows,
            LayoutCount = layoutCount,
            SpacingLengthM = spacingLengthM,
            SpacingWidthM = spacingWidthM,
            MaxSpacingM = maxSpacingM,
            SpacingOk = spacingOk,
            AchievedLux = achievedLux,
        };
    }
}
