using System;
using System.Collections.Generic;
using System.Linq;
using JalsaVo.Calculations.Electrical;
using JalsaVo.Models.Calc;
using Microsoft.UI.Xaml.Controls;
using static System.FormattableString;

namespace JalsaVo.Calc;

public static partial class CalcRegistry
{
    /// <summary>
    /// The twelve electrical tools. Choice lists follow their enum's member order, so an index
    /// casts straight to the member. Step lines are "lhs = rhs unit" in invariant numbers, the form
    /// the math renderers lay out.
    /// </summary>
    private static Dictionary<string, CalcSpec> Electrical() => new()
    {
        ["voltage-drop"] = new()
        {
            Title = "Voltage Drop",
            Subtitle = "Voltage Drop",
            Reference = "Voltage drop ΔV = k·I·L·(R·cosφ + X·sinφ), k = √3 three-phase, 2 single-phase",
            Assumptions =
            [
                "Resistivity at 20 °C (copper 0.017241, aluminium 0.028264 Ω·mm²/m) corrected linearly to the conductor temperature",
                "Reactance: a typical single-core cable value for the conductor size (0.075–0.115 Ω/km)",
                "Three-phase uses the line-to-line voltage; single-phase counts both go and return conductors",
                "Parallel conductors divide R and X by their number",
            ],
            Fields =
            [
                new() { Key = "system", Label = "System", Kind = FieldKind.Choice, Choices = ["Single-phase", "Three-phase"], DefaultChoice = 1 },
                new() { Key = "material", Label = "Conductor", Kind = FieldKind.Choice, Choices = ["Copper", "Aluminium"] },
                new() { Key = "v", Label = "System voltage (V)", Default = 400 },
                new() { Key = "i", Label = "Load current (A)", Default = 100, Accepts = Quantity.CurrentA },
                new() { Key = "l", Label = "Length, one way (m)", Default = 50 },
                new() { Key = "s", Label = "Conductor size (mm²)", Default = 35, Accepts = Quantity.CableSectionMm2 },
                new() { Key = "n", Label = "Conductors per phase", Default = 1 },
                new() { Key = "pf", Label = "Power factor", Default = 0.85, SmallChange = 0.01 },
                new() { Key = "t", Label = "Conductor temperature (°C)", Default = 70 },
                new() { Key = "limit", Label = "Allowed drop (%)", Default = 3, SmallChange = 0.5 },
            ],
            Compute = c =>
            {
                var s = c.Num("s");
                var x = VoltageDropCalculator.TypicalReactancePerMeterOhm(s);
                var r = VoltageDropCalculator.Calculate(new VoltageDropInput
                {
                    System = (PhaseSystem)c.Choice("system"), Material = (ConductorMaterial)c.Choice("material"),
                    SystemVoltageV = c.Num("v"), LoadCurrentA = c.Num("i"), LengthM = c.Num("l"), CrossSectionMm2 = s,
                    ConductorsPerPhase = (int)c.Num("n"), PowerFactor = c.Num("pf"), OperatingTempC = c.Num("t"),
                    ReactancePerMeterOhm = x, AllowedDropPercent = c.Num("limit"),
                });
                var k = r.SystemFactor == 2 ? "2" : "sqrt(3)";
                var o = new CalcOutcome()
                    .Add("Voltage drop", $"{r.VoltageDropPercent:0.##} %", true)
                    .Add("Voltage drop (V)", $"{r.VoltageDropV:0.##} V")
                    .Add("Voltage at load", $"{r.VoltageAtLoadV:0.#} V")
                    .Add("Resistive / reactive drop", $"{r.ResistiveDropV:0.##} / {r.ReactiveDropV:0.##} V")
                    .Add("Allowed drop", $"{c.Num("limit"):0.##} %")
                    .Step("Resistance per conductor", Invariant($"R = {r.ResistivityAtTemp:0.######} / ({s} * {c.Num("n")}) = {r.ResistancePerMeterOhm:0.#######} ohm/m"))
                    .Step("Reactance per conductor", Invariant($"X = {x:0.#######} / {c.Num("n")} = {r.ReactancePerMeterOhm:0.#######} ohm/m"))
                    .Step("Voltage drop", Invariant($"ΔV = {k} * {c.Num("i")} * {c.Num("l")} * ({r.ResistancePerMeterOhm:0.#######} * {c.Num("pf")} + {r.ReactancePerMeterOhm:0.#######} * {Math.Sqrt(1 - c.Num("pf") * c.Num("pf")):0.####}) = {r.VoltageDropV:0.##} V"))
                    .Step("Drop in percent", Invariant($"ΔV% = 100 * {r.VoltageDropV:0.###} / {c.Num("v")} = {r.VoltageDropPercent:0.##} %"));
                if (!r.IsWithinLimit)
                    o.Status(InfoBarSeverity.Warning, "Voltage drop over the limit",
                        $"{r.VoltageDropPercent:0.##} % exceeds the allowed {c.Num("limit"):0.##} %. Use a larger section, parallel conductors or a shorter run.");
                return o;
            },
        },

        ["short-circuit"] = new()
        {
            Title = "Short Circuit",
            Subtitle = "Short Circuit Current",
            Reference = "Simplified three-phase short circuit at a transformer's secondary bus",
            Standards =
            [
                "Transformer impedance Zt = %Z·U² / (100·S)",
                "Upstream network Zq = c·U² / Sk",
                "Initial symmetrical current Ik'' = c·U / (√3·Zk)",
                "Peak factor κ = 1.02 + 0.98·e^(−3R/X), peak ip = κ·√2·Ik''",
            ],
            Assumptions =
            [
                "Upstream network X/R = 10; an upstream fault level of 0 treats the supply as infinite",
                "Motor contribution: rated current over a subtransient reactance of 0.25 pu, peak factor 1.65",
                "The device is checked against the symmetrical Ik'' with the motors, not against the peak",
            ],
            Fields =
            [
                new() { Key = "kva", Label = "Transformer rating (kVA)", Default = 1000, Accepts = Quantity.ApparentPowerKva },
                new() { Key = "v", Label = "Secondary voltage (V)", Default = 400 },
                new() { Key = "z", Label = "Impedance %Z", Default = 6, SmallChange = 0.5 },
                new() { Key = "mva", Label = "Upstream fault level (MVA, 0 = infinite)", Default = 250 },
                new() { Key = "xr", Label = "Transformer X/R", Default = 7 },
                new() { Key = "motor", Label = "Motor load (kVA)", Default = 0 },
                new() { Key = "c", Label = "Voltage factor c", Default = 1.05, SmallChange = 0.05 },
                new() { Key = "icu", Label = "Device breaking capacity (kA, 0 = skip)", Default = 36 },
            ],
            Compute = c =>
            {
                var r = ShortCircuitCalculator.Calculate(new ShortCircuitInput
                {
                    TransformerKva = c.Num("kva"), LineVoltageV = c.Num("v"), ImpedancePercent = c.Num("z"), UpstreamFaultMva = c.Num("mva"),
                    TransformerXr = c.Num("xr"), MotorLoadKva = c.Num("motor"), VoltageFactorC = c.Num("c"), DeviceBreakingKa = c.Num("icu"),
                });
                var net = r.InitialSymmetricalKa - r.MotorContributionKa;
                var o = new CalcOutcome()
                    .AddLinked("Initial symmetrical current Ik''", r.InitialSymmetricalKa, Quantity.FaultCurrentKa, true)
                    .AddLinked("Peak current ip", r.PeakKa, Quantity.PeakFaultKa)
                    .Add("Fault level", $"{r.ShortCircuitMva:0.##} MVA")
                    .Add("Motor contribution", $"{r.MotorContributionKa:0.##} kA")
                    .Add("Peak factor κ", $"{r.PeakFactorKappa:0.###}")
                    .Add("Total impedance Zk", $"{r.TotalImpedanceOhm * 1000:0.###} mΩ")
                    .AddLinked("Transformer full-load current", r.FullLoadCurrentA, Quantity.CurrentA, format: "0.#")
                    .Step("Transformer impedance", Invariant($"Z_T = {c.Num("z")} / 100 * {c.Num("v")}^2 / {c.Num("kva")} = {r.TransformerImpedanceOhm * 1000:0.###} mohm"));
                if (r.SourceImpedanceOhm > 0)
                    o.Step("Upstream network impedance", Invariant($"Z_Q = {c.Num("c")} * {c.Num("v")}^2 / ({c.Num("mva")} * 10^3) = {r.SourceImpedanceOhm * 1000:0.###} mohm"));
                o.Step("Total impedance", Invariant($"Z_k = sqrt({r.ResistanceOhm * 1000:0.####}^2 + {r.ReactanceOhm * 1000:0.####}^2) = {r.TotalImpedanceOhm * 1000:0.###} mohm"))
                 .Step("Network current", Invariant($"I_k'' = {c.Num("c")} * {c.Num("v")} / (sqrt(3) * {r.TotalImpedanceOhm * 1000:0.###}) = {net:0.##} kA"));
                if (r.MotorContributionKa > 0)
                    o.Step("With motor contribution", Invariant($"I_k'' = {net:0.##} + {r.MotorContributionKa:0.##} = {r.InitialSymmetricalKa:0.##} kA"));
                o.Step("Peak factor", Invariant($"κ = 1.02 + 0.98 * exp(-3 / {r.ReactanceOhm / r.ResistanceOhm:0.##}) = {r.PeakFactorKappa:0.###}"))
                 .Step("Peak current", r.MotorContributionKa > 0
                     ? Invariant($"i_p = {r.PeakFactorKappa:0.###} * sqrt(2) * {net:0.##} + 1.65 * sqrt(2) * {r.MotorContributionKa:0.##} = {r.PeakKa:0.##} kA")
                     : Invariant($"i_p = {r.PeakFactorKappa:0.###} * sqrt(2) * {net:0.##} = {r.PeakKa:0.##} kA"))
                 .Step("Fault level", Invariant($"S_k'' = sqrt(3) * {c.Num("v")} * {r.InitialSymmetricalKa:0.##} / 1000 = {r.ShortCircuitMva:0.##} MVA"));
                if (r.DeviceAdequate is bool ok)
                    o.Add("Device breaking capacity", ok ? "Adequate" : "Under-rated");
                if (r.DeviceAdequate == false)
                    o.Status(InfoBarSeverity.Warning, "Device under-rated",
                        $"The breaking capacity {c.Num("icu"):0.##} kA is below Ik'' = {r.InitialSymmetricalKa:0.##} kA.");
                return o;
            },
        },

        ["cable-sizing"] = new()
        {
            Title = "Cable Sizing",
            Subtitle = "Ampacity · Voltage drop · Short circuit",
            Reference = "Smallest standard section that meets derated ampacity, voltage drop and short-circuit withstand",
            Standards =
            [
                "Adiabatic withstand S = I·√t / k, k = 115 Cu/PVC, 143 Cu/XLPE, 76 Al/PVC, 94 Al/XLPE",
                "Voltage drop ΔV = k·I·L·(R·cosφ + X·sinφ)",
            ],
            Assumptions =
            [
                "Tabulated ampacities for two (single-phase) or three (three-phase) loaded conductors, 1.5–300 mm²; aluminium from 16 mm²",
                "Ambient factors relative to 30 °C, interpolated; grouping factors for up to 13 circuits",
                "Voltage drop at the insulation's maximum temperature: 70 °C PVC, 90 °C XLPE",
                "A fault current of 0 skips the short-circuit check",
            ],
            Fields =
            [
                new() { Key = "system", Label = "System", Kind = FieldKind.Choice, Choices = ["Single-phase", "Three-phase"], DefaultChoice = 1 },
                new() { Key = "material", Label = "Conductor", Kind = FieldKind.Choice, Choices = ["Copper", "Aluminium"] },
                new() { Key = "insulation", Label = "Insulation", Kind = FieldKind.Choice, Choices = ["PVC", "XLPE"] },
                new() { Key = "v", Label = "System voltage (V)", Default = 400 },
                new() { Key = "i", Label = "Load current (A)", Default = 100, Accepts = Quantity.CurrentA },
                new() { Key = "l", Label = "Length, one way (m)", Default = 50 },
                new() { Key = "pf", Label = "Power factor", Default = 0.85, SmallChange = 0.01 },
                new() { Key = "ambient", Label = "Ambient temperature (°C)", Default = 30 },
                new() { Key = "group", Label = "Grouped circuits", Default = 1 },
                new() { Key = "limit", Label = "Allowed drop (%)", Default = 3, SmallChange = 0.5 },
                new() { Key = "ik", Label = "Fault current (kA)", Default = 10, Accepts = Quantity.FaultCurrentKa },
                new() { Key = "t", Label = "Fault clearing time (s)", Default = 0.1, SmallChange = 0.05 },
            ],
            Compute = c =>
            {
                var input = new CableSizingInput
                {
                    System = (PhaseSystem)c.Choice("system"), Material = (ConductorMaterial)c.Choice("material"), Insulation = (Insulation)c.Choice("insulation"),
                    SystemVoltageV = c.Num("v"), LoadCurrentA = c.Num("i"), LengthM = c.Num("l"), PowerFactor = c.Num("pf"), AmbientTempC = c.Num("ambient"),
                    GroupedCircuits = (int)c.Num("group"), AllowedDropPercent = c.Num("limit"), FaultCurrentKa = c.Num("ik"), FaultClearingTimeS = c.Num("t"),
                };
                var r = CableSizingCalculator.Calculate(input);
                var f = r.TempFactor * r.GroupingFactor;
                var o = new CalcOutcome();
                if (r.Found)
                    o.AddLinked("Cable section", r.CrossSectionMm2, Quantity.CableSectionMm2, true)
                     .AddLinked("Derated ampacity Iz", r.DeratedAmpacityA, Quantity.CableAmpacityA, format: "0.#")
                     .Add("Voltage drop", $"{r.VoltageDropPercent:0.##} %")
                     .Add("Governed by", r.Governing switch { CableGoverning.VoltageDrop => "Voltage drop", CableGoverning.ShortCircuit => "Short circuit", _ => "Ampacity" });
                else
                    o.Add("Cable section", "No standard size", true);
                o.Add("Temperature / grouping factor", $"{r.TempFactor:0.###} / {r.GroupingFactor:0.##}")
                 .Add("Minimum section for the fault", $"{r.MinAreaShortCircuitMm2:0.##} mm²")
                 .Step("Derating factor", Invariant($"k = {r.TempFactor:0.###} * {r.GroupingFactor:0.##} = {f:0.###}"));
                if (r.Found)
                    o.Step("Derated ampacity", Invariant($"I_z = {r.DeratedAmpacityA / f:0.#} * {f:0.###} = {r.DeratedAmpacityA:0.#} A >= {input.LoadCurrentA} A"))
                     .Step("Voltage drop", Invariant($"ΔV% = {r.VoltageDropPercent:0.##} % <= {input.AllowedDropPercent} %"));
                if (r.MinAreaShortCircuitMm2 > 0)
                    o.Step("Short-circuit withstand", Invariant($"S_min = {input.FaultCurrentKa * 1000:0.##} * sqrt({input.FaultClearingTimeS}) / {input.FaultCurrentKa * 1000 * Math.Sqrt(input.FaultClearingTimeS) / r.MinAreaShortCircuitMm2:0} = {r.MinAreaShortCircuitMm2:0.##} mm2"));
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard size found",
                        "No section up to 300 mm² meets ampacity, voltage drop and short circuit together. Use parallel cables or a shorter run.");
                return o;
            },
        },

        ["load-calc"] = new()
        {
            Title = "Load Calculation",
            Subtitle = "Load Calculation",
            Reference = "NEC 220.40 standard method: feeder and service demand load",
            Standards =
            [
                "NEC 220.40: connected loads times their demand factors",
                "The single largest motor is increased by 25 % of its rating",
            ],
            Assumptions =
            [
                "The largest motor is part of the motor load; only its 25 % uplift is added",
                "Current I = S / (√3·U) three-phase, S / U single-phase",
                "The main breaker is the smallest standard rating (16–2500 A) at or above the design current",
            ],
            Fields =
            [
                new() { Key = "light", Label = "Lighting load (kW)", Default = 10 },
                new() { Key = "lightDf", Label = "Lighting demand factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "recep", Label = "Receptacle load (kW)", Default = 15 },
                new() { Key = "recepDf", Label = "Receptacle demand factor", Default = 0.7, SmallChange = 0.05 },
                new() { Key = "hvac", Label = "HVAC load (kW)", Default = 20 },
                new() { Key = "hvacDf", Label = "HVAC demand factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "motor", Label = "Motor load (kW)", Default = 10, Accepts = Quantity.MotorKw },
                new() { Key = "motorDf", Label = "Motor demand factor", Default = 0.8, SmallChange = 0.05 },
                new() { Key = "largest", Label = "Largest motor (kW)", Default = 5 },
                new() { Key = "other", Label = "Other load (kW)", Default = 0 },
                new() { Key = "otherDf", Label = "Other demand factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "pf", Label = "Power factor", Default = 0.85, SmallChange = 0.01 },
                new() { Key = "v", Label = "Voltage (V)", Default = 400 },
                new() { Key = "system", Label = "System", Kind = FieldKind.Choice, Choices = ["Single-phase", "Three-phase"], DefaultChoice = 1 },
                new() { Key = "spare", Label = "Spare (%)", Default = 25 },
            ],
            Compute = c =>
            {
                var i = new LoadCalcInput
                {
                    LightingKw = c.Num("light"), LightingDemand = c.Num("lightDf"), ReceptacleKw = c.Num("recep"), ReceptacleDemand = c.Num("recepDf"),
                    HvacKw = c.Num("hvac"), HvacDemand = c.Num("hvacDf"), MotorKw = c.Num("motor"), MotorDemand = c.Num("motorDf"), LargestMotorKw = c.Num("largest"),
                    OtherKw = c.Num("other"), OtherDemand = c.Num("otherDf"), PowerFactor = c.Num("pf"), VoltageV = c.Num("v"),
                    ThreePhase = c.Choice("system") == 1, SparePercent = c.Num("spare"),
                };
                var r = LoadCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .AddLinked("Maximum demand", r.MaxDemandKw, Quantity.ActivePowerKw, true)
                    .Add("Connected load", $"{r.TotalConnectedKw:0.##} kW")
                    .Add("Overall diversity", $"{r.OverallDiversity:0.###}")
                    .AddLinked("Apparent power", r.ApparentKva, Quantity.ApparentPowerKva)
                    .AddLinked("Full-load current", r.CurrentA, Quantity.CurrentA, format: "0.#")
                    .AddLinked("Design current (with spare)", r.DesignCurrentA, Quantity.CurrentA, format: "0.#")
                    .Add("Main breaker", r.Found ? $"{r.RecommendedMainA:0} A" : "None up to 2500 A")
                    .Step("Maximum demand", Invariant($"P_d = {i.LightingKw} * {i.LightingDemand} + {i.ReceptacleKw} * {i.ReceptacleDemand} + {i.HvacKw} * {i.HvacDemand} + {i.MotorKw} * {i.MotorDemand} + {i.OtherKw} * {i.OtherDemand} + 0.25 * {i.LargestMotorKw} = {r.MaxDemandKw:0.##} kW"))
                    .Step("Apparent power", Invariant($"S = {r.MaxDemandKw:0.##} / {i.PowerFactor} = {r.ApparentKva:0.##} kVA"))
                    .Step("Full-load current", i.ThreePhase
                        ? Invariant($"I = {r.ApparentKva:0.##} * 1000 / (sqrt(3) * {i.VoltageV}) = {r.CurrentA:0.#} A")
                        : Invariant($"I = {r.ApparentKva:0.##} * 1000 / {i.VoltageV} = {r.CurrentA:0.#} A"))
                    .Step("Design current", Invariant($"I_d = {r.CurrentA:0.#} * (1 + {i.SparePercent} / 100) = {r.DesignCurrentA:0.#} A"));
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard size found",
                        $"The design current {r.DesignCurrentA:0} A exceeds the largest standard breaker (2500 A). Split the load or use parallel feeders.");
                return o;
            },
        },

        ["power-factor"] = new()
        {
            Title = "Power Factor",
            Subtitle = "Power Factor Correction",
            Reference = "Power triangle: Q = P·tan(acos PF); capacitor bank rounded up to whole commercial steps",
            Assumptions =
            [
                "Currents are three-phase, I = S / (√3·U); a voltage of 0 leaves them out",
                "The bank is rounded up to whole steps; a step of 0 installs exactly the need",
                "Over-correction is judged against the reactive power before correction (the unity point)",
            ],
            Fields =
            [
                new() { Key = "p", Label = "Active power (kW)", Default = 100, Accepts = Quantity.ActivePowerKw },
                new() { Key = "pf1", Label = "Present power factor", Default = 0.8, SmallChange = 0.01 },
                new() { Key = "pf2", Label = "Target power factor", Default = 0.95, SmallChange = 0.01 },
                new() { Key = "v", Label = "Voltage (V)", Default = 400 },
                new() { Key = "step", Label = "Bank step (kvar, 0 = none)", Default = 25, SmallChange = 5 },
            ],
            Compute = c =>
            {
                var i = new PfcInput { ActivePowerKw = c.Num("p"), CurrentPf = c.Num("pf1"), TargetPf = c.Num("pf2"), LineVoltageV = c.Num("v"), StepKvar = c.Num("step") };
                var r = PowerFactorCorrectionCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .Add("Installed bank", r.Steps > 0 ? $"{r.InstalledKvar:0.##} kvar ({r.Steps} × {i.StepKvar:0.##})" : $"{r.InstalledKvar:0.##} kvar", true)
                    .Add("Required compensation", $"{r.RequiredKvar:0.##} kvar")
                    .Add("Resulting power factor", $"{r.ResultingPf:0.###}")
                    .Add("Reactive power before / after", $"{r.ReactiveBeforeKvar:0.##} / {r.ReactiveAfterKvar:0.##} kvar")
                    .Add("Apparent power before / after", $"{r.ApparentBeforeKva:0.##} / {r.ApparentAfterKva:0.##} kVA")
                    .Add("Apparent power released", $"{r.ApparentReleasedKva:0.##} kVA");
                if (i.LineVoltageV > 0)
                    o.Add("Current before", $"{r.CurrentBeforeA:0.#} A")
                     .AddLinked("Current after", r.CurrentAfterA, Quantity.CurrentA, format: "0.#")
                     .Add("Current reduction", $"{r.CurrentReductionPercent:0.#} %");
                o.Step("Reactive power before", Invariant($"Q_1 = {i.ActivePowerKw} * tan(acos({i.CurrentPf})) = {r.ReactiveBeforeKvar:0.##} kvar"))
                 .Step("Reactive power after", Invariant($"Q_2 = {i.ActivePowerKw} * tan(acos({i.TargetPf})) = {r.ReactiveAfterKvar:0.##} kvar"))
                 .Step("Required compensation", Invariant($"Q_c = {r.ReactiveBeforeKvar:0.##} - {r.ReactiveAfterKvar:0.##} = {r.RequiredKvar:0.##} kvar"));
                if (r.Steps > 0)
                    o.Step("Steps", Invariant($"n = ceil({r.RequiredKvar:0.##} / {i.StepKvar}) = {r.Steps}"))
                     .Step("Resulting power factor", Invariant($"PF = {i.ActivePowerKw} / sqrt({i.ActivePowerKw}^2 + ({r.ReactiveBeforeKvar:0.##} - {r.InstalledKvar:0.##})^2) = {r.ResultingPf:0.###}"));
                if (i.LineVoltageV > 0)
                    o.Step("Current after", Invariant($"I_2 = {r.ApparentAfterKva:0.##} * 1000 / (sqrt(3) * {i.LineVoltageV}) = {r.CurrentAfterA:0.#} A"));
                if (r.OverCorrected)
                    o.Status(InfoBarSeverity.Warning, "Over-corrected",
                        $"The installed {r.InstalledKvar:0.##} kvar exceeds the load's {r.ReactiveBeforeKvar:0.##} kvar; the power factor turns leading. Use a smaller step.");
                return o;
            },
        },

        ["transformer"] = new()
        {
            Title = "Transformer",
            Subtitle = "Transformer Sizing",
            Reference = "Transformer sizing from the load demand, with a secondary fault estimate",
            Assumptions =
            [
                "Standard ratings 25–2500 kVA; the smallest at or above the load kVA plus spare",
                "Secondary fault current = rated current / per-unit impedance, with zero source impedance",
                "Loading uses the load kVA without the spare",
            ],
            Fields =
            [
                new() { Key = "p", Label = "Load (kW)", Default = 100, Accepts = Quantity.ActivePowerKw },
                new() { Key = "pf", Label = "Power factor", Default = 0.8, SmallChange = 0.01 },
                new() { Key = "spare", Label = "Spare (%)", Default = 25 },
                new() { Key = "v", Label = "Secondary voltage (V)", Default = 400 },
                new() { Key = "z", Label = "Impedance %Z", Default = 5, SmallChange = 0.5 },
            ],
            Compute = c =>
            {
                var i = new TransformerInput { LoadKw = c.Num("p"), PowerFactor = c.Num("pf"), SparePercent = c.Num("spare"), LineVoltageV = c.Num("v"), ImpedancePercent = c.Num("z") };
                var r = TransformerCalculator.Calculate(i);
                var o = new CalcOutcome();
                if (r.Found) o.AddLinked("Recommended rating", r.RecommendedKva, Quantity.ApparentPowerKva, true);
                else o.Add("Recommended rating", "None up to 2500 kVA", true);
                o.Add("Load", $"{r.LoadKva:0.##} kVA")
                 .Add("Required with spare", $"{r.RequiredKva:0.##} kVA")
                 .Step("Load apparent power", Invariant($"S = {i.LoadKw} / {i.PowerFactor} = {r.LoadKva:0.##} kVA"))
                 .Step("Required rating", Invariant($"S_req = {r.LoadKva:0.##} * (1 + {i.SparePercent} / 100) = {r.RequiredKva:0.##} kVA"));
                if (r.Found)
                    o.AddLinked("Full-load current", r.FullLoadCurrentA, Quantity.CurrentA, format: "0.#")
                     .AddLinked("Secondary fault current", r.SecondaryFaultKa, Quantity.FaultCurrentKa)
                     .Add("Fault level", $"{r.SecondaryFaultMva:0.##} MVA")
                     .Add("Loading", $"{r.LoadingPercent:0.#} %")
                     .Step("Full-load current", Invariant($"I_FL = {r.RecommendedKva} * 1000 / (sqrt(3) * {i.LineVoltageV}) = {r.FullLoadCurrentA:0.#} A"))
                     .Step("Secondary fault current", Invariant($"I_sc = {r.FullLoadCurrentA:0.#} * 100 / {i.ImpedancePercent} / 1000 = {r.SecondaryFaultKa:0.##} kA"))
                     .Step("Loading", Invariant($"Loading = 100 * {r.LoadKva:0.##} / {r.RecommendedKva} = {r.LoadingPercent:0.#} %"));
                else
                    o.Status(InfoBarSeverity.Warning, "No standard size found",
                        $"{r.RequiredKva:0} kVA exceeds the largest standard rating (2500 kVA). Split the load over several transformers.");
                return o;
            },
        },

        ["generator"] = new()
        {
            Title = "Generator",
            Subtitle = "Generator Sizing",
            Reference = "Generator set sizing: steady load plus the largest motor's starting step and voltage dip",
            Standards = ["Transient dip ΔU = S_start·X''d / (S_gen + S_start·X''d)"],
            Assumptions =
            [
                "Standard alternator ratings 10–1000 kVA",
                "Motor running kVA = kW / 0.72 (efficiency × power factor); locked-rotor kVA = starting multiple × running kVA",
                "No motor, or a zero reactance, skips the motor-start check",
            ],
            Fields =
            [
                new() { Key = "p", Label = "Load (kW)", Default = 40, Accepts = Quantity.ActivePowerKw },
                new() { Key = "pf", Label = "Power factor", Default = 0.8, SmallChange = 0.01 },
                new() { Key = "spare", Label = "Spare (%)", Default = 10 },
                new() { Key = "v", Label = "Voltage (V)", Default = 400 },
                new() { Key = "xd", Label = "Subtransient reactance X''d (pu)", Default = 0.15, SmallChange = 0.01 },
                new() { Key = "motor", Label = "Largest motor (kW)", Default = 7.5, Accepts = Quantity.MotorKw },
                new() { Key = "mult", Label = "Starting kVA multiple", Default = 6 },
                new() { Key = "dip", Label = "Maximum dip (%)", Default = 15 },
            ],
            Compute = c =>
            {
                var i = new GeneratorInput
                {
                    LoadKw = c.Num("p"), PowerFactor = c.Num("pf"), SparePercent = c.Num("spare"), LineVoltageV = c.Num("v"),
                    SubtransientReactance = c.Num("xd"), LargestMotorKw = c.Num("motor"), StartingMultiple = c.Num("mult"), MaxDipPercent = c.Num("dip"),
                };
                var r = GeneratorCalculator.Calculate(i);
                var o = new CalcOutcome();
                if (r.Found) o.AddLinked("Recommended rating", r.RecommendedKva, Quantity.ApparentPowerKva, true);
                else o.Add("Recommended rating", "None up to 1000 kVA", true);
                o.Add("Required with spare", $"{r.RequiredKva:0.##} kVA")
                 .Step("Required rating", Invariant($"S_req = {i.LoadKw} / {i.PowerFactor} * (1 + {i.SparePercent} / 100) = {r.RequiredKva:0.##} kVA"));
                if (r.Found)
                    o.AddLinked("Full-load current", r.FullLoadCurrentA, Quantity.CurrentA, format: "0.#")
                     .Step("Full-load current", Invariant($"I_FL = {r.RecommendedKva} * 1000 / (sqrt(3) * {i.LineVoltageV}) = {r.FullLoadCurrentA:0.#} A"));
                if (r.MotorStartChecked)
                    o.Add("Motor starting", $"{r.MotorStartKva:0.#} kVA")
                     .Add("Voltage dip", $"{r.VoltageDipPercent:0.#} % ({(r.DipOk ? "within" : "over")} {i.MaxDipPercent:0.#} %)")
                     .Step("Motor starting kVA", Invariant($"S_start = {i.StartingMultiple} * {i.LargestMotorKw} / 0.72 = {r.MotorStartKva:0.#} kVA"))
                     .Step("Voltage dip", Invariant($"ΔU = 100 * {r.MotorStartKva:0.#} * {i.SubtransientReactance} / ({r.RecommendedKva} + {r.MotorStartKva:0.#} * {i.SubtransientReactance}) = {r.VoltageDipPercent:0.#} %"));
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard size found",
                        $"{r.RequiredKva:0} kVA exceeds the largest standard rating (1000 kVA). Use sets in parallel.");
                else if (!r.DipOk)
                    o.Status(InfoBarSeverity.Warning, "Voltage dip too deep",
                        $"Starting the largest motor dips the voltage {r.VoltageDipPercent:0.#} %, over {i.MaxDipPercent:0.#} %. Use a larger set or a soft starter.");
                return o;
            },
        },

        ["busbar"] = new()
        {
            Title = "Busbar",
            Subtitle = "Busbar Sizing",
            Reference = "SI 22-2546 Rev.01",
            Standards =
            [
                "Current-carrying capacity: A = I / (J·derating)",
                "Short-circuit withstand A = If·√t / k, k = 159 copper, 105 aluminium (SI 22-2546 Rev.01, Table 2)",
                "Force between bars F = 2×10⁻⁷·ip² / d (SI 22-2546 Rev.01)",
            ],
            Assumptions =
            [
                "The larger area governs; the bar is the first standard flat bar (20 × 3 to 200 × 10 mm) that covers it",
                "The force has no arrangement or shape factor: an estimate, not a full IEC 60865-1 appraisal",
                "A fault current of 0 skips the withstand check; a peak of 0 skips the force",
            ],
            Fields =
            [
                new() { Key = "i", Label = "Current (A)", Default = 400, Accepts = Quantity.CurrentA },
                new() { Key = "material", Label = "Material", Kind = FieldKind.Choice, Choices = ["Copper", "Aluminium"] },
                new() { Key = "j", Label = "Current density (A/mm²)", Default = 1.6, SmallChange = 0.1 },
                new() { Key = "derating", Label = "Derating factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "ik", Label = "Fault current (kA)", Default = 25, Accepts = Quantity.FaultCurrentKa },
                new() { Key = "t", Label = "Fault clearing time (s)", Default = 0.2, SmallChange = 0.05 },
                new() { Key = "ip", Label = "Peak fault current (kA)", Default = 52.5, Accepts = Quantity.PeakFaultKa },
                new() { Key = "d", Label = "Bar spacing (mm)", Default = 100 },
            ],
            Compute = c =>
            {
                var i = new BusbarInput
                {
                    CurrentA = c.Num("i"), Material = (ConductorMaterial)c.Choice("material"), CurrentDensity = c.Num("j"), Derating = c.Num("derating"),
                    FaultCurrentKa = c.Num("ik"), FaultClearingTimeS = c.Num("t"), PeakFaultKa = c.Num("ip"), BarSpacingMm = c.Num("d"),
                };
                var r = BusbarCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .Add("Selected bar", r.Found ? $"{r.SelectedBar} ({r.SelectedAreaMm2:0} mm²)" : "None up to 200 x 10 mm", true)
                    .Add("Area for the current", $"{r.AreaFromCurrentMm2:0.#} mm²")
                    .Add("Area for the fault", $"{r.ShortCircuitMinAreaMm2:0.#} mm²")
                    .Add("Governed by", r.Governing == BusbarGoverning.ShortCircuit ? "Short circuit" : "Continuous current")
                    .Step("Area for the current", Invariant($"A_I = {i.CurrentA} / ({i.CurrentDensity} * {i.Derating}) = {r.AreaFromCurrentMm2:0.#} mm2"));
                if (r.ShortCircuitMinAreaMm2 > 0)
                    o.Step("Area for the fault", Invariant($"A_sc = {i.FaultCurrentKa * 1000:0.##} * sqrt({i.FaultClearingTimeS}) / {i.FaultCurrentKa * 1000 * Math.Sqrt(i.FaultClearingTimeS) / r.ShortCircuitMinAreaMm2:0} = {r.ShortCircuitMinAreaMm2:0.#} mm2"));
                if (r.ForcePerMetreN > 0)
                    o.Add("Force between bars", $"{r.ForcePerMetreN:0} N/m")
                     .Step("Force between bars", Invariant($"F = 2 * 10^-7 * {i.PeakFaultKa * 1000:0.##}^2 / {i.BarSpacingMm / 1000:0.####} = {r.ForcePerMetreN:0} N/m"));
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard bar found",
                        $"The governing area {r.GoverningAreaMm2:0} mm² exceeds the largest bar (200 x 10 mm). Use parallel bars.");
                return o;
            },
        },

        ["breaker"] = new()
        {
            Title = "Circuit Breaker",
            Subtitle = "Circuit Breaker Selection",
            Reference = "Protection coordination: In ≥ Ib, In ≤ Iz, I2 ≤ 1.45·Iz, Icu ≥ Ik''",
            Standards = ["Conventional operating current I2 = 1.45·In (SI 22-2546 Rev.01)"],
            Assumptions =
            [
                "Standard ratings 6–1600 A; the smallest at or above Ib × loading factor",
                "Derating In for ambient temperature or grouping is left to the user",
                "A cable ampacity of 0 skips the cable checks; a fault current or Icu of 0 skips the breaking check",
            ],
            Fields =
            [
                new() { Key = "ib", Label = "Design current Ib (A)", Default = 100, Accepts = Quantity.CurrentA },
                new() { Key = "factor", Label = "Loading factor", Default = 1, SmallChange = 0.05 },
                new() { Key = "iz", Label = "Cable ampacity Iz (A, 0 = skip)", Default = 125, Accepts = Quantity.CableAmpacityA },
                new() { Key = "ik", Label = "Prospective fault current (kA, 0 = skip)", Default = 10, Accepts = Quantity.FaultCurrentKa },
                new() { Key = "icu", Label = "Breaking capacity Icu (kA, 0 = skip)", Default = 25 },
            ],
            Compute = c =>
            {
                var i = new BreakerInput { DesignCurrentA = c.Num("ib"), Factor = c.Num("factor"), CableAmpacityA = c.Num("iz"), ProspectiveFaultKa = c.Num("ik"), DeviceIcuKa = c.Num("icu") };
                var r = CircuitBreakerCalculator.Calculate(i);
                var checks = new (string Name, bool? Ok, string Line)[]
                {
                    ("In ≥ Ib", r.InAboveIb, Invariant($"I_n = {r.RecommendedRatingA} A >= {i.DesignCurrentA} A")),
                    ("In ≤ Iz", r.InBelowIz, Invariant($"I_n = {r.RecommendedRatingA} A <= {i.CableAmpacityA} A")),
                    ("I2 ≤ 1.45·Iz", r.I2WithinCable, Invariant($"I_2 = {r.I2A:0.##} A <= {CircuitBreakerCalculator.I2Factor} * {i.CableAmpacityA} = {CircuitBreakerCalculator.I2Factor * i.CableAmpacityA:0.##} A")),
                    ("Icu ≥ Ik''", r.BreakingAdequate, Invariant($"I_cu = {i.DeviceIcuKa} kA >= {i.ProspectiveFaultKa} kA")),
                };
                var o = new CalcOutcome()
                    .Add("Rated current In", r.Found ? $"{r.RecommendedRatingA:0} A" : "None up to 1600 A", true)
                    .Add("Required rating", $"{r.RequiredRatingA:0.#} A")
                    .Add("Conventional operating current I2", $"{r.I2A:0.#} A")
                    .Step("Required rating", Invariant($"I_req = {i.DesignCurrentA} * {i.Factor} = {r.RequiredRatingA:0.#} A"))
                    .Step("Conventional operating current", Invariant($"I_2 = {CircuitBreakerCalculator.I2Factor} * {r.RecommendedRatingA} = {r.I2A:0.##} A"));
                foreach (var (name, ok, line) in checks)
                {
                    o.Add(name, ok switch { null => "Not checked", true => "OK", false => "Fails" });
                    if (ok is bool pass) o.Step(name, line + (pass ? " (OK)" : " (FAIL)"));
                }
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard rating found",
                        $"The required {r.RequiredRatingA:0} A exceeds the largest standard rating (1600 A).");
                else if (!r.AllChecksPass)
                    o.Status(InfoBarSeverity.Warning, "Protection check failed",
                        "Fails: " + string.Join(", ", checks.Where(x => x.Ok == false).Select(x => x.Name)) + ".");
                return o;
            },
        },

        ["earthing"] = new()
        {
            Title = "Earthing",
            Subtitle = "Earthing & Grounding",
            Reference = "Rod electrode R1 = ρ/(2πL)·(ln(4L/d) − 1); n rods R = R1/n·(1 + λα), α = ρ/(2π·R1·s)",
            Assumptions =
            [
                "Uniform soil resistivity",
                "λ from a table for 2–10 rods, rising by 0.1 per rod beyond 10",
                "A target of 0 skips the target check",
            ],
            Fields =
            [
                new() { Key = "rho", Label = "Soil resistivity (Ω·m)", Default = 100 },
                new() { Key = "l", Label = "Rod length (m)", Default = 3, SmallChange = 0.5 },
                new() { Key = "d", Label = "Rod diameter (mm)", Default = 16 },
                new() { Key = "n", Label = "Number of rods", Default = 1 },
                new() { Key = "s", Label = "Rod spacing (m)", Default = 6 },
                new() { Key = "target", Label = "Target resistance (Ω)", Default = 5 },
            ],
            Compute = c =>
            {
                var i = new EarthingInput { SoilResistivity = c.Num("rho"), RodLengthM = c.Num("l"), RodDiameterM = c.Num("d") / 1000, RodCount = (int)c.Num("n"), SpacingM = c.Num("s"), TargetOhm = c.Num("target") };
                var r = EarthingCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .Add("Earth resistance", $"{r.ResistanceOhm:0.##} Ω", true)
                    .Add("Single rod", $"{r.SingleRodOhm:0.##} Ω")
                    .Add("Target", i.TargetOhm > 0 ? $"{i.TargetOhm:0.##} Ω ({(r.WithinTarget ? "met" : "not met")})" : "Not checked")
                    .Step("Single rod", Invariant($"R_1 = {i.SoilResistivity} / (2 * π * {i.RodLengthM}) * (ln(4 * {i.RodLengthM} / {i.RodDiameterM:0.#####}) - 1) = {r.SingleRodOhm:0.##} ohm"));
                if (i.RodCount > 1)
                    o.Add("λ / α", $"{r.Lambda:0.##} / {r.Alpha:0.###}")
                     .Step("Coupling factor", Invariant($"α = {i.SoilResistivity} / (2 * π * {r.SingleRodOhm:0.##} * {i.SpacingM}) = {r.Alpha:0.###}"))
                     .Step("Rods in parallel", Invariant($"R = {r.SingleRodOhm:0.##} / {i.RodCount} * (1 + {r.Lambda} * {r.Alpha:0.###}) = {r.ResistanceOhm:0.##} ohm"));
                if (!r.WithinTarget)
                    o.Status(InfoBarSeverity.Warning, "Resistance above target",
                        $"{r.ResistanceOhm:0.##} Ω exceeds the target {i.TargetOhm:0.##} Ω. Add rods, use longer rods or space them wider.");
                return o;
            },
        },

        ["lighting"] = new()
        {
            Title = "Lighting",
            Subtitle = "Lighting (Lux Level)",
            Reference = "Lumen method N = E·A / (Φ·UF·MF); room index k = L·W / (h·(L + W))",
            Assumptions =
            [
                "A utilisation factor of 0 is interpolated from a room-index table (k 0.6–5)",
                "Layout columns follow the room's aspect ratio; rows are rounded up to fit every luminaire",
                "Spacing must not exceed the spacing-to-height ratio × mounting height",
            ],
            Fields =
            [
                new() { Key = "lux", Label = "Required illuminance (lx)", Default = 500, SmallChange = 50 },
                new() { Key = "l", Label = "Room length (m)", Default = 6 },
                new() { Key = "w", Label = "Room width (m)", Default = 4 },
                new() { Key = "h", Label = "Mounting height above work plane (m)", Default = 2.5, SmallChange = 0.1 },
                new() { Key = "lm", Label = "Luminaire flux (lm)", Default = 1500, SmallChange = 100 },
                new() { Key = "uf", Label = "Utilisation factor (0 = from table)", Default = 0.6, SmallChange = 0.05 },
                new() { Key = "mf", Label = "Maintenance factor", Default = 0.8, SmallChange = 0.05 },
                new() { Key = "ratio", Label = "Maximum spacing-to-height ratio", Default = 1.5, SmallChange = 0.1 },
            ],
            Compute = c =>
            {
                var i = new LightingInput
                {
                    RequiredLux = c.Num("lux"), RoomLengthM = c.Num("l"), RoomWidthM = c.Num("w"), MountingHeightM = c.Num("h"),
                    LuminaireLumens = c.Num("lm"), UtilizationFactor = c.Num("uf"), MaintenanceFactor = c.Num("mf"), MaxSpacingRatio = c.Num("ratio"),
                };
                var r = LightingCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .Add("Luminaires required", $"{r.LuminaireCount}", true)
                    .Add("Layout", $"{r.Columns} × {r.Rows} = {r.LayoutCount}")
                    .Add("Achieved illuminance", $"{r.AchievedLux:0} lx")
                    .Add("Room index", $"{r.RoomIndex:0.##}")
                    .Add("Utilisation factor", $"{r.UtilizationFactorUsed:0.###}{(r.UtilizationAuto ? " (from table)" : "")}")
                    .Add("Spacing (length / width)", $"{r.SpacingLengthM:0.##} / {r.SpacingWidthM:0.##} m")
                    .Add("Maximum spacing", $"{r.MaxSpacingM:0.##} m")
                    .Step("Room index", Invariant($"k = {i.RoomLengthM} * {i.RoomWidthM} / ({i.MountingHeightM} * ({i.RoomLengthM} + {i.RoomWidthM})) = {r.RoomIndex:0.##}"))
                    .Step("Luminaires", Invariant($"N = {i.RequiredLux} * {r.AreaM2:0.##} / ({i.LuminaireLumens} * {r.UtilizationFactorUsed:0.###} * {i.MaintenanceFactor}) = {r.RawCount:0.##} -> {r.LuminaireCount}"))
                    .Step("Achieved illuminance", Invariant($"E = {r.LayoutCount} * {i.LuminaireLumens} * {r.UtilizationFactorUsed:0.###} * {i.MaintenanceFactor} / {r.AreaM2:0.##} = {r.AchievedLux:0} lx"))
                    .Step("Spacing", Invariant($"s = max({r.SpacingLengthM:0.##}, {r.SpacingWidthM:0.##}) <= {i.MaxSpacingRatio} * {i.MountingHeightM} = {r.MaxSpacingM:0.##} m{(r.SpacingOk ? " (OK)" : " (FAIL)")}"));
                if (!r.SpacingOk)
                    o.Status(InfoBarSeverity.Warning, "Spacing too wide",
                        $"The layout spaces luminaires {Math.Max(r.SpacingLengthM, r.SpacingWidthM):0.##} m apart, over {r.MaxSpacingM:0.##} m. Add rows or columns.");
                return o;
            },
        },

        ["conduit"] = new()
        {
            Title = "Conduit Sizing",
            Subtitle = "Conduit Sizing",
            Reference = "NEC Chapter 9 conduit fill: 53 % one cable, 31 % two, 40 % three or more",
            Standards = ["NEC Chapter 9"],
            Assumptions =
            [
                "Standard metric conduits 16–110 mm (inner diameter)",
                "A fill ratio above 0 overrides the NEC figure",
                "Jam risk is flagged for three cables when the conduit is 2.8–3.2 times the cable diameter",
            ],
            Fields =
            [
                new() { Key = "n", Label = "Number of cables", Default = 3 },
                new() { Key = "d", Label = "Cable outside diameter (mm)", Default = 12, SmallChange = 0.5 },
                new() { Key = "fill", Label = "Fill ratio (0 = NEC)", Default = 0, SmallChange = 0.05 },
            ],
            Compute = c =>
            {
                var i = new ConduitInput { CableCount = (int)c.Num("n"), CableDiameterMm = c.Num("d"), FillRatio = c.Num("fill") };
                var r = ConduitCalculator.Calculate(i);
                var o = new CalcOutcome()
                    .Add("Conduit", r.Found ? $"{r.RecommendedConduitMm:0} mm" : "None up to 110 mm", true)
                    .Add("Required inner diameter", $"{r.RequiredInnerDiameterMm:0.#} mm")
                    .Add("Cable area", $"{r.TotalCableAreaMm2:0.#} mm²")
                    .Add("Fill ratio", $"{r.FillRatioUsed * 100:0} %{(r.FillAuto ? " (NEC)" : "")}")
                    .Step("Cable area", Invariant($"A_c = {i.CableCount} * π * {i.CableDiameterMm}^2 / 4 = {r.TotalCableAreaMm2:0.#} mm2"))
                    .Step("Required diameter", Invariant($"D = sqrt(4 * {r.TotalCableAreaMm2:0.#} / ({r.FillRatioUsed} * π)) = {r.RequiredInnerDiameterMm:0.#} mm"));
                if (r.Found)
                    o.Add("Actual fill", $"{r.ActualFillPercent:0.#} %")
                     .Step("Actual fill", Invariant($"Fill = 100 * {r.TotalCableAreaMm2:0.#} / (π * {r.RecommendedConduitMm}^2 / 4) = {r.ActualFillPercent:0.#} %"));
                if (!r.Found)
                    o.Status(InfoBarSeverity.Warning, "No standard size found",
                        $"The required {r.RequiredInnerDiameterMm:0} mm exceeds the largest standard conduit (110 mm). Split the cables over several conduits.");
                else if (r.JamRisk)
                    o.Status(InfoBarSeverity.Warning, "Jam risk",
                        "Three cables in a conduit 2.8–3.2 times their diameter can jam when pulled. Consider the next size.");
                return o;
            },
        },
    };
}
