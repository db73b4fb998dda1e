
/*
 * Maps each Quantity value to an English display label and a unit symbol. Any value not listed
 * gets an empty string from both methods.
 */
namespace JalsaVo.Models.Calc;

public static class QuantityInfo
{
    public static string Label(Quantity q) => q switch
    {
        Quantity.CurrentA         => "Current",
        Quantity.FaultCurrentKa   => "Fault current",
        Quantity.PeakFaultKa      => "Peak fault current",
        Quantity.ActivePowerKw    => "Active power",
        Quantity.ApparentPowerKva => "Apparent power",
        Quantity.CableSectionMm2  => "Cable section",
        Quantity.CableAmpacityA   => "Cable ampacity",
        Quantity.AirflowM3h       => "Airflow",
        Quantity.StaticPressurePa => "Static pressure",
        Quantity.PumpHeadM        => "Head",
        Quantity.MotorKw          => "Motor power",
        Quantity.CoolingKw        => "Cooling load",
        _ => "",
    };
    /// <summary>
    /// Units are plain ASCII such as "mm2" and "m3/h". Several quantities share a unit, for example
    /// CurrentA and CableAmpacityA both give "A", so the unit alone does not identify the quantity.
    /// </summary>
    public static string Unit(Quantity q) => q switch
    {
        Quantity.CurrentA => "A", Quantity.FaultCurrentKa => "kA", Quantity.PeakFaultKa => "kA",
        Quantity.ActivePowerKw => "kW", Quantity.ApparentPowerKva => "kVA",
        Quantity.CableSectionMm2 => "mm2", Quantity.CableAmpacityA => "A",
        Quantity.AirflowM3h => "m3/h", Quantity.StaticPressurePa => "Pa",
        Quantity.PumpHeadM => "m", Quantity.MotorKw => "kW", Quantity.CoolingKw => "kW",
        _ => "",
    };
}
