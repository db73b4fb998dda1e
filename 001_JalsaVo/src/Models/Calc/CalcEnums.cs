/*
 * Enums for input field kinds and calculated quantities; each quantity except None ends with its
 * unit.
 */
namespace JalsaVo.Models.Calc;

public enum FieldKind { Number, Choice }

public enum Quantity
{
    /// <summary>
    /// None is zero, so an unset Quantity defaults to it.
    /// </summary>
    None,
    CurrentA,
    FaultCurrentKa,
    PeakFaultKa,
    ActivePowerKw,
    ApparentPowerKva,
    CableSectionMm2,
    CableAmpacityA,
    AirflowM3h,
    StaticPressurePa,
    PumpHeadM,
    MotorKw,
    CoolingKw
}
