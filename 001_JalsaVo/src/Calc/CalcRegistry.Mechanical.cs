using System.Collections.Generic;
using JalsaVo.Calculations.Mechanical;
using JalsaVo.Models.Calc;
using Microsoft.UI.Xaml.Controls;
using static System.FormattableString;

namespace JalsaVo.Calc;

public static partial class CalcRegistry
{
    /// <summary>The seven mechanical and HVAC tools, in the same form as the electrical ones.</summary>
    private static Dictionary<string, CalcSpec> Mechanical() => new()
    {
        ["cooling-load"] = new()
        {
            Title = "Cooling Load",
            Subtitle = "Cooling Load",
            Reference = "Simplified cooling load: conduction, solar, internal and fresh-air gains, sensible and latent",
            Assumptions =
            [
                "Each person adds 75 W sensible and 55 W latent",
                "Fresh air: sensible 1.23·Q·ΔT, latent 3.0·Q·Δw (Q in L/s, Δw in g/kg)",
                "Solar gain on the glass only, times the shading factor",
                "The safety margin applies to the sum of sensible and latent; 1 TR = 3516.85 W",
            ],
            Fields =
            [
                new() { Key = "wall", Label = "Envelope area (m²)", Default = 100 },
                new() { Key = "wallU", Label = "Envelope U (W/m²K)", Default = 1.5, SmallChange = 0.1 },
                new() { Key = "glass", Label = "Glass area (m²)", Default = 20 },
                new() { Key = "glassU", Label = "Glass U (W/m²K)", Default = 3, SmallChange = 0.1 },
                new() { Key = "solar", Label = "Solar gain (W/m²)", Default = 400 },
                new() { Key = "shade", Label = "Shading factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "dt", Label = "Temperature difference (K)", Default = 12 },
                new() { Key = "people", Label = "People", Default = 10 },
                new() { Key = "floor", Label = "Floor area (m²)", Default = 100 },
                new() { Key = "light", Label = "Lighting (W/m²)", Default = 12 },
                new() { Key = "equip", Label = "Equipment (W)", Default = 1000, SmallChange = 100 },
                new() { Key = "air", Label = "Fresh air (L/s)", Default = 100 },
                new() { Key = "dw", Label = "Humidity difference (g/kg)", Default = 6 },
                new() { Key = "safety", Label = "Safety (%)", Default = 10 },
            ],
            Compute = c =>
            {
                var i = new CoolingLoadInput
                {
                    EnvelopeAreaM2 = c.Num("wall"), EnvelopeU = c.Num("wallU"), GlassAreaM2 = c.Num("glass"), GlassU = c.Num("glassU"), SolarGainWm2 = c.Num("solar"),
                    ShadingFactor = c.Num("shade"), DeltaTK = c.Num("dt"), People = (int)c.Num("people"), FloorAreaM2 = c.Num("floor"), LightingWm2 = c.Num("light"),
                    EquipmentW = c.Num("equip"), FreshAirLs = c.Num("air"), HumidityDiffGkg = c.Num("dw"), SafetyPercent = c.Num("safety"),
                };
                var r = CoolingLoadCalculator.Calculate(i);
                return new CalcOutcome()
                    .AddLinked("Cooling load", r.TotalWatt / 1000, Quantity.CoolingKw, true)
                    .Add("Cooling load (TR)", $"{r.Tons:0.##} TR")
                    .Add("Cooling load (BTU/h)", $"{r.BtuPerHour:0} BTU/h")
                    .Add("Sensible / latent", $"{r.SensibleWatt:0} / {r.LatentWatt:0} W")
                    .Add("Sensible heat ratio", $"{r.SensibleHeatRatio:0.##}")
                    .Add("Envelope / glass / solar", $"{r.EnvelopeWatt:0} / {r.GlassConductionWatt:0} / {r.SolarWatt:0} W")
                    .Add("People / lighting / equipment", $"{r.PeopleSensibleWatt:0} / {r.LightingWatt:0} / {r.EquipmentWatt:0} W")
                    .Add("Fresh air sensible / latent", $"{r.FreshAirSensibleWatt:0} / {r.FreshAirLatentWatt:0} W")
                    .Step("Conduction", Invariant($"Q_c = ({i.EnvelopeU} * {i.EnvelopeAreaM2} + {i.GlassU} * {i.GlassAreaM2}) * {i.DeltaTK} = {r.EnvelopeWatt + r.GlassConductionWatt:0} W"))
                    .Step("Solar", Invariant($"Q_s = {i.GlassAreaM2} * {i.SolarGainWm2} * {i.ShadingFactor} = {r.SolarWatt:0} W"))
                    .Step("Internal", Invariant($"Q_i = {i.People} * {CoolingLoadCalculator.PersonSensibleW} + {i.LightingWm2} * {i.FloorAreaM2} + {i.EquipmentW} = {r.PeopleSensibleWatt + r.LightingWatt + r.EquipmentWatt:0} W"))
                    .Step("Fresh air sensible", Invariant($"Q_fa = {CoolingLoadCalculator.FreshAirSensibleCoeff} * {i.FreshAirLs} * {i.DeltaTK} = {r.FreshAirSensibleWatt:0} W"))
                    .Step("Latent", Invariant($"Q_L = {i.People} * {CoolingLoadCalculator.PersonLatentW} + {CoolingLoadCalculator.FreshAirLatentCoeff} * {i.FreshAirLs} * {i.HumidityDiffGkg} = {r.LatentWatt:0} W"))
                    .Step("Total with safety", Invariant($"Q = ({r.SensibleWatt:0} + {r.LatentWatt:0}) * (1 + {i.SafetyPercent} / 100) = {r.TotalWatt:0} W"))
                    .Step("In tons", Invariant($"TR = {r.TotalWatt:0} / {CoolingLoadCalculator.WattsPerTon} = {r.Tons:0.##} TR"));
            },
        },

        ["ach"] = new()
        {
            Title = "Air Changes",
            Subtitle = "Air Changes Per Hour",
            Reference = "The larger of air changes Q = ACH·V / 3.6 and the simplified ASHRAE 62.1 rate Q = n·Rp + A·Ra (L/s)",
            Standards = ["ASHRAE 62.1 (simplified): people rate plus floor-area rate"],
            Assumptions =
            [
                "Air changes govern on a tie",
                "1 L/s = 3.6 m³/h; 1 m³/h = 0.5886 CFM",
            ],
            Fields =
            [
                new() { Key = "vol", Label = "Room volume (m³)", Default = 90 },
                new() { Key = "ach", Label = "Required air changes (1/h)", Default = 4 },
                new() { Key = "people", Label = "People", Default = 5 },
                new() { Key = "rp", Label = "Rate per person (L/s)", Default = 7.5, SmallChange = 0.5 },
                new() { Key = "area", Label = "Floor area (m²)", Default = 30 },
                new() { Key = "ra", Label = "Rate per floor area (L/s·m²)", Default = 0.45, SmallChange = 0.05 },
            ],
            Compute = c =>
            {
                var i = new AchInput { RoomVolumeM3 = c.Num("vol"), RequiredAch = c.Num("ach"), People = (int)c.Num("people"), PersonRateLs = c.Num("rp"), FloorAreaM2 = c.Num("area"), AreaRateLsM2 = c.Num("ra") };
                var r = AchCalculator.Calculate(i);
                return new CalcOutcome()
                    .AddLinked("Required airflow", r.AirflowM3H, Quantity.AirflowM3h, true, "0.#")
                    .Add("Airflow (L/s)", $"{r.AirflowLs:0.#} L/s")
                    .Add("Airflow (CFM)", $"{r.AirflowCfm:0} CFM")
                    .Add("By air changes / ASHRAE 62.1", $"{r.AchAirflowLs:0.#} / {r.Ashrae62Ls:0.#} L/s")
                    .Add("Governed by", r.Governing == AchGoverning.Ashrae621 ? "ASHRAE 62.1" : "Air changes")
                    .Add("Effective air changes", $"{r.EffectiveAch:0.##} 1/h")
                    .Step("By air changes", Invariant($"Q_ACH = {i.RequiredAch} * {i.RoomVolumeM3} / 3.6 = {r.AchAirflowLs:0.#} L/s"))
                    .Step("By ASHRAE 62.1", Invariant($"Q_std = {i.People} * {i.PersonRateLs} + {i.FloorAreaM2} * {i.AreaRateLsM2} = {r.Ashrae62Ls:0.#} L/s"))
                    .Step("Governing airflow", Invariant($"Q = max({r.AchAirflowLs:0.#}, {r.Ashrae62Ls:0.#}) * 3.6 = {r.AirflowM3H:0.#} m3/h"))
                    .Step("Effective air changes", Invariant($"ACH = {r.AirflowM3H:0.#} / {i.RoomVolumeM3} = {r.EffectiveAch:0.##}"));
            },
        },

        ["duct"] = new()
        {
            Title = "Duct Sizing",
            Subtitle = "Duct Sizing",
            Reference = "Round duct: D = √(4Q/(πV)); ΔP = (f·L/D + ΣK)·ρV²/2",
            Standards = ["Darcy–Weisbach with the Swamee–Jain friction factor (laminar 64/Re below Re 2300)"],
            Assumptions =
            [
                "Air viscosity 1.81×10⁻⁵ Pa·s",
                "The diameter follows from the airflow and the chosen velocity; it is not rounded to a standard size",
            ],
            Fields =
            [
                new() { Key = "q", Label = "Airflow (m³/h)", Default = 1800, SmallChange = 100, Accepts = Quantity.AirflowM3h },
                new() { Key = "v", Label = "Velocity (m/s)", Default = 5, SmallChange = 0.5 },
                new() { Key = "l", Label = "Length (m)", Default = 20 },
                new() { Key = "eps", Label = "Roughness (mm)", Default = 0.15, SmallChange = 0.01 },
                new() { Key = "k", Label = "Fittings ΣK", Default = 1.5, SmallChange = 0.1 },
                new() { Key = "rho", Label = "Air density (kg/m³)", Default = 1.2, SmallChange = 0.01 },
            ],
            Compute = c =>
            {
                var i = new DuctInput { AirflowM3H = c.Num("q"), VelocityMs = c.Num("v"), LengthM = c.Num("l"), RoughnessMm = c.Num("eps"), FittingsK = c.Num("k"), AirDensity = c.Num("rho") };
                var r = DuctCalculator.Calculate(i);
                var d = r.RoundDiameterMm / 1000;
                return new CalcOutcome()
                    .Add("Round duct diameter", $"{r.RoundDiameterMm:0} mm", true)
                    .AddLinked("Airflow", i.AirflowM3H, Quantity.AirflowM3h)
                    .AddLinked("Total pressure drop", r.TotalPressureDropPa, Quantity.StaticPressurePa, format: "0.#")
                    .Add("Area", $"{r.AreaM2:0.####} m²")
                    .Add("Reynolds number", $"{r.ReynoldsNumber:0}")
                    .Add("Friction factor", $"{r.FrictionFactor:0.#####}")
                    .Add("Friction rate", $"{r.FrictionRatePaPerM:0.##} Pa/m")
                    .Add("Straight / fittings loss", $"{r.StraightLossPa:0.#} / {r.FittingLossPa:0.#} Pa")
                    .Step("Area", Invariant($"A = {i.AirflowM3H} / (3600 * {i.VelocityMs}) = {r.AreaM2:0.####} m2"))
                    .Step("Diameter", Invariant($"D = sqrt(4 * {r.AreaM2:0.####} / π) = {d:0.####} m"))
                    .Step("Reynolds number", Invariant($"Re = {i.AirDensity} * {i.VelocityMs} * {d:0.####} / 0.0000181 = {r.ReynoldsNumber:0}"))
                    .Step("Friction factor", r.ReynoldsNumber < 2300
                        ? Invariant($"f = 64 / {r.ReynoldsNumber:0} = {r.FrictionFactor:0.#####}")
                        : Invariant($"f = 0.25 / log10({i.RoughnessMm / 1000:0.#######} / (3.7 * {d:0.####}) + 5.74 / {r.ReynoldsNumber:0}^0.9)^2 = {r.FrictionFactor:0.#####}"))
                    .Step("Velocity pressure", Invariant($"p_v = {i.AirDensity} * {i.VelocityMs}^2 / 2 = {r.VelocityPressurePa:0.##} Pa"))
                    .Step("Pressure drop", Invariant($"ΔP = ({r.FrictionFactor:0.#####} * {i.LengthM} / {d:0.####} + {i.FittingsK}) * {r.VelocityPressurePa:0.##} = {r.TotalPressureDropPa:0.#} Pa"));
            },
        },

        ["chilled-pipe"] = new()
        {
            Title = "Chilled Water Pipe",
            Subtitle = "Chilled Water Pipe Sizing",
            Reference = "Round pipe: D = √(4Q/(πV)); ΔP = (f·L/D + ΣK)·ρV²/2; head h = ΔP/(ρg)",
            Standards = ["Darcy–Weisbach with the Swamee–Jain friction factor (laminar 64/Re below Re 2300)"],
            Assumptions =
            [
                "The diameter follows from the flow and the chosen velocity; it is not rounded to a standard size",
                "g = 9.81 m/s²; the head is in metres of the flowing fluid",
            ],
            Fields =
            [
                new() { Key = "q", Label = "Flow rate (L/s)", Default = 2, SmallChange = 0.5 },
                new() { Key = "v", Label = "Velocity (m/s)", Default = 1.5, SmallChange = 0.1 },
                new() { Key = "l", Label = "Length (m)", Default = 50 },
                new() { Key = "eps", Label = "Roughness (mm)", Default = 0.045, SmallChange = 0.005 },
                new() { Key = "k", Label = "Fittings ΣK", Default = 5, SmallChange = 0.5 },
                new() { Key = "rho", Label = "Fluid density (kg/m³)", Default = 1000, SmallChange = 10 },
                new() { Key = "mu", Label = "Viscosity (Pa·s)", Default = 0.0013, SmallChange = 0.0001 },
            ],
            Compute = c =>
            {
                var i = new PipeInput { FlowLs = c.Num("q"), VelocityMs = c.Num("v"), LengthM = c.Num("l"), RoughnessMm = c.Num("eps"), FittingsK = c.Num("k"), FluidDensity = c.Num("rho"), ViscosityPaS = c.Num("mu") };
                var r = PipeCalculator.Calculate(i);
                var d = r.DiameterMm / 1000;
                return new CalcOutcome()
                    .Add("Pipe inner diameter", $"{r.DiameterMm:0.#} mm", true)
                    .AddLinked("Head loss", r.HeadLossM, Quantity.PumpHeadM)
                    .Add("Total pressure drop", $"{r.TotalPressureDropPa / 1000:0.##} kPa")
                    .Add("Friction rate", $"{r.FrictionRatePaPerM:0.#} Pa/m")
                    .Add("Straight / fittings loss", $"{r.StraightLossPa / 1000:0.##} / {r.FittingLossPa / 1000:0.##} kPa")
                    .Add("Reynolds number", $"{r.ReynoldsNumber:0}")
                    .Add("Friction factor", $"{r.FrictionFactor:0.#####}")
                    .Step("Diameter", Invariant($"D = sqrt(4 * {i.FlowLs} / 1000 / (π * {i.VelocityMs})) = {d:0.####} m"))
                    .Step("Reynolds number", Invariant($"Re = {i.FluidDensity} * {i.VelocityMs} * {d:0.####} / {i.ViscosityPaS} = {r.ReynoldsNumber:0}"))
                    .Step("Friction factor", r.ReynoldsNumber < 2300
                        ? Invariant($"f = 64 / {r.ReynoldsNumber:0} = {r.FrictionFactor:0.#####}")
                        : Invariant($"f = 0.25 / log10({i.RoughnessMm / 1000:0.#######} / (3.7 * {d:0.####}) + 5.74 / {r.ReynoldsNumber:0}^0.9)^2 = {r.FrictionFactor:0.#####}"))
                    .Step("Pressure drop", Invariant($"ΔP = ({r.FrictionFactor:0.#####} * {i.LengthM} / {d:0.####} + {i.FittingsK}) * {r.VelocityPressurePa:0.#} = {r.TotalPressureDropPa:0} Pa"))
                    .Step("Head loss", Invariant($"h = {r.TotalPressureDropPa:0} / ({i.FluidDensity} * 9.81) = {r.HeadLossM:0.##} m"));
            },
        },

        ["fan"] = new()
        {
            Title = "Fan Selection",
            Subtitle = "Fan Selection",
            Reference = "Fan power P = Q·Δp / η; motor from the standard sizes 0.37–315 kW",
            Assumptions =
            [
                "The motor margin applies to the fan shaft power, not to the motor input",
                "Specific fan power uses the electrical motor input per L/s",
            ],
            Fields =
            [
                new() { Key = "q", Label = "Airflow (m³/h)", Default = 3600, SmallChange = 100, Accepts = Quantity.AirflowM3h },
                new() { Key = "p", Label = "Static pressure (Pa)", Default = 250, SmallChange = 10, Accepts = Quantity.StaticPressurePa },
                new() { Key = "eff", Label = "Fan efficiency", Default = 0.65, SmallChange = 0.01 },
                new() { Key = "motorEff", Label = "Motor efficiency", Default = 0.9, SmallChange = 0.01 },
                new() { Key = "margin", Label = "Motor margin (%)", Default = 15 },
            ],
            Compute = c =>
            {
                var i = new FanInput { AirflowM3H = c.Num("q"), StaticPressurePa = c.Num("p"), Efficiency = c.Num("eff"), MotorEfficiency = c.Num("motorEff"), MotorMarginPercent = c.Num("margin") };
                var r = FanCalculator.Calculate(i);
                var o = new CalcOutcome();
                if (r.MotorFound) o.AddLinked("Recommended motor", r.RecommendedMotorKw, Quantity.MotorKw, true);
                else o.Add("Recommended motor", "None up to 315 kW", true);
                o.Add("Required motor", $"{r.RequiredMotorKw:0.###} kW")
                 .Add("Fan shaft power", $"{r.PowerKw:0.###} kW")
                 .Add("Motor input", $"{r.MotorInputKw:0.###} kW")
                 .Add("Air power", $"{r.AirPowerWatt:0} W")
                 .Add("Specific fan power", $"{r.SpecificFanPowerWPerLs:0.##} W/(L/s)")
                 .Step("Air power", Invariant($"P_air = {i.AirflowM3H} / 3600 * {i.StaticPressurePa} = {r.AirPowerWatt:0.#} W"))
                 .Step("Fan shaft power", Invariant($"P_fan = {r.AirPowerWatt:0.#} / {i.Efficiency} = {r.PowerWatt:0.#} W"))
                 .Step("Required motor", Invariant($"P_req = {r.PowerWatt:0.#} * (1 + {i.MotorMarginPercent} / 100) = {r.RequiredMotorKw * 1000:0.#} W"))
                 .Step("Specific fan power", Invariant($"SFP = {r.MotorInputKw * 1000:0.#} / ({i.AirflowM3H} / 3.6) = {r.SpecificFanPowerWPerLs:0.##} W/(L/s)"));
                if (!r.MotorFound)
                    o.Status(InfoBarSeverity.Warning, "No standard motor found",
                        $"The required {r.RequiredMotorKw:0.#} kW exceeds the largest standard motor (315 kW). Use fans in parallel.");
                return o;
            },
        },

        ["heat-loss"] = new()
        {
            Title = "Heat Loss",
            Subtitle = "Heat Loss / Heating",
            Reference = "Steady-state heat loss: fabric U·A·ΔT plus air 0.33·V̇·ΔT (V̇ in m³/h)",
            Assumptions =
            [
                "Air heat capacity 0.33 Wh/m³K",
                "Infiltration airflow = air changes × room volume",
                "The safety margin applies to the total",
            ],
            Fields =
            [
                new() { Key = "wall", Label = "Envelope area (m²)", Default = 100 },
                new() { Key = "wallU", Label = "Envelope U (W/m²K)", Default = 0.6, SmallChange = 0.1 },
                new() { Key = "glass", Label = "Glass area (m²)", Default = 20 },
                new() { Key = "glassU", Label = "Glass U (W/m²K)", Default = 2.8, SmallChange = 0.1 },
                new() { Key = "dt", Label = "Temperature difference (K)", Default = 25 },
                new() { Key = "vol", Label = "Room volume (m³)", Default = 300 },
                new() { Key = "ach", Label = "Infiltration (air changes/h)", Default = 0.5, SmallChange = 0.1 },
                new() { Key = "vent", Label = "Ventilation (m³/h)", Default = 100, SmallChange = 10, Accepts = Quantity.AirflowM3h },
                new() { Key = "safety", Label = "Safety (%)", Default = 10 },
            ],
            Compute = c =>
            {
                var i = new HeatLossInput
                {
                    EnvelopeAreaM2 = c.Num("wall"), EnvelopeU = c.Num("wallU"), GlassAreaM2 = c.Num("glass"), GlassU = c.Num("glassU"), DeltaT = c.Num("dt"),
                    RoomVolumeM3 = c.Num("vol"), InfiltrationAch = c.Num("ach"), VentilationM3H = c.Num("vent"), SafetyPercent = c.Num("safety"),
                };
                var r = HeatLossCalculator.Calculate(i);
                return new CalcOutcome()
                    .Add("Heat loss", $"{r.Kw:0.##} kW", true)
                    .Add("Heat loss (BTU/h)", $"{r.BtuPerHour:0} BTU/h")
                    .Add("Fabric", $"{r.FabricWatt:0} W")
                    .Add("Infiltration", $"{r.InfiltrationWatt:0} W")
                    .Add("Ventilation", $"{r.VentilationWatt:0} W")
                    .Add("Before safety", $"{r.TotalBeforeSafetyWatt:0} W")
                    .Step("Fabric", Invariant($"Q_f = ({i.EnvelopeU} * {i.EnvelopeAreaM2} + {i.GlassU} * {i.GlassAreaM2}) * {i.DeltaT} = {r.FabricWatt:0} W"))
                    .Step("Infiltration", Invariant($"Q_inf = {HeatLossCalculator.AirFactor} * {i.InfiltrationAch} * {i.RoomVolumeM3} * {i.DeltaT} = {r.InfiltrationWatt:0} W"))
                    .Step("Ventilation", Invariant($"Q_v = {HeatLossCalculator.AirFactor} * {i.VentilationM3H} * {i.DeltaT} = {r.VentilationWatt:0} W"))
                    .Step("Total with safety", Invariant($"Q = {r.TotalBeforeSafetyWatt:0} * (1 + {i.SafetyPercent} / 100) = {r.Watt:0} W"));
            },
        },

        ["pump"] = new()
        {
            Title = "Pump Sizing",
            Subtitle = "Pump Sizing",
            Reference = "Pump power P = ρ·g·Q·H / η; NPSHa = Ha − Hv + Hs − Hf",
            Assumptions =
            [
                "Atmospheric head 10.33 m and vapour head 0.25 m (cold water at sea level); g = 9.81 m/s²",
                "NPSH is adequate with 0.5 m over the required value; a required NPSH of 0 skips the check",
                "The motor margin applies to the shaft power; motors from the standard sizes 0.37–315 kW",
            ],
            Fields =
            [
                new() { Key = "q", Label = "Flow rate (m³/h)", Default = 36 },
                new() { Key = "h", Label = "Head (m)", Default = 20, Accepts = Quantity.PumpHeadM },
                new() { Key = "eff", Label = "Pump efficiency", Default = 0.7, SmallChange = 0.01 },
                new() { Key = "rho", Label = "Fluid density (kg/m³)", Default = 1000, SmallChange = 10 },
                new() { Key = "motorEff", Label = "Motor efficiency", Default = 0.9, SmallChange = 0.01 },
                new() { Key = "margin", Label = "Motor margin (%)", Default = 15 },
                new() { Key = "hs", Label = "Static suction head (m, lift negative)", Default = 2, SmallChange = 0.5 },
                new() { Key = "hf", Label = "Suction losses (m)", Default = 1, SmallChange = 0.1 },
                new() { Key = "npshr", Label = "NPSH required (m, 0 = skip)", Default = 3, SmallChange = 0.5 },
            ],
            Compute = c =>
            {
                var i = new PumpInput
                {
                    FlowM3H = c.Num("q"), HeadM = c.Num("h"), Efficiency = c.Num("eff"), FluidDensity = c.Num("rho"), MotorEfficiency = c.Num("motorEff"),
                    MotorMarginPercent = c.Num("margin"), StaticSuctionM = c.Num("hs"), SuctionLossM = c.Num("hf"), NpshRequiredM = c.Num("npshr"),
                };
                var r = PumpCalculator.Calculate(i);
                var o = new CalcOutcome();
                if (r.MotorFound) o.AddLinked("Recommended motor", r.RecommendedMotorKw, Quantity.MotorKw, true);
                else o.Add("Recommended motor", "None up to 315 kW", true);
                o.Add("Required motor", $"{r.RequiredMotorKw:0.###} kW")
                 .Add("Shaft power", $"{r.ShaftPowerKw:0.###} kW")
                 .Add("Motor input", $"{r.MotorInputKw:0.###} kW")
                 .Add("Hydraulic power", $"{r.HydraulicPowerW:0} W")
                 .Step("Hydraulic power", Invariant($"P_h = {i.FluidDensity} * {PumpCalculator.Gravity} * {i.FlowM3H} / 3600 * {i.HeadM} = {r.HydraulicPowerW:0} W"))
                 .Step("Shaft power", Invariant($"P_s = {r.HydraulicPowerW:0} / {i.Efficiency} = {r.ShaftPowerW:0} W"))
                 .Step("Required motor", Invariant($"P_req = {r.ShaftPowerW:0} * (1 + {i.MotorMarginPercent} / 100) = {r.RequiredMotorKw * 1000:0} W"));
                if (r.NpshOk is bool ok)
                    o.Add("NPSH available / margin", $"{r.NpshAvailableM:0.##} / {r.NpshMarginM:0.##} m")
                     .Step("NPSH available", Invariant($"NPSH_a = {PumpCalculator.AtmosphericHeadM} - {PumpCalculator.VaporHeadM} + {i.StaticSuctionM} - {i.SuctionLossM} = {r.NpshAvailableM:0.##} m"))
                     .Step("NPSH check", Invariant($"NPSH_a = {r.NpshAvailableM:0.##} m >= {i.NpshRequiredM} + {PumpCalculator.NpshSafetyM} = {i.NpshRequiredM + PumpCalculator.NpshSafetyM:0.##} m{(ok ? " (OK)" : " (FAIL)")}"));
                if (!r.MotorFound)
                    o.Status(InfoBarSeverity.Warning, "No standard motor found",
                        $"The required {r.RequiredMotorKw:0.#} kW exceeds the largest standard motor (315 kW). Use pumps in parallel.");
                else if (r.NpshOk == false)
                    o.Status(InfoBarSeverity.Warning, "NPSH short",
                        $"NPSH available {r.NpshAvailableM:0.##} m is less than the required {i.NpshRequiredM:0.##} m plus 0.5 m. Raise the suction level or cut suction losses.");
                return o;
            },
        },
    };
}
