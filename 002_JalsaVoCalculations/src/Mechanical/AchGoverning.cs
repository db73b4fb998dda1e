namespace JalsaVo.Calculations.Mechanical;

/// <summary>
/// Identifies which criterion, air changes or ASHRAE 62, governs the ventilation rate.
/// </summary>
public enum AchGoverning { AirChanges, Ashrae62 }
