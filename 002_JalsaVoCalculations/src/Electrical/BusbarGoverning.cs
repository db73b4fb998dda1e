namespace JalsaVo.Calculations.Electrical;

/// <summary>What governs the busbar size.</summary>
public enum BusbarGoverning
{
    /// <summary>Continuous ampacity governs.</summary>
    Continuous,
    /// <summary>Short-circuit thermal demand governs.</summary>
    ShortCircuit,
}
