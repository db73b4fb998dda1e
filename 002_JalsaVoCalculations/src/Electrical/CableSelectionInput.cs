/*
 * Immutable input record with design current, loaded conductor count (default 3) and two derating
 * factors (default 1.0).
 */
namespace JalsaVo.Calculations.Electrical;

public sealed record CableSelectionInput
{
    public double DesignCurrentA { init; get; }
    public int LoadedConductors { get; init; } = 3;
    public double TempDerating { get; init; } = 1.0;
    public double GroupingDerating { get; init; } = 1.0;
}
