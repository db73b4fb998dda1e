using JalsaVo.Calc;
using JalsaVo.Calculations.Electrical;
using JalsaVo.Calculations.Mechanical;
using JalsaVo.Models.Calc;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JalsaVo.Tests;

public class CalcRegistryTests
{
    /// <summary>Runs a spec as the form hands it over: every field at its default, some set.</summary>
    internal static CalcOutcome Run(string id, params (string Key, double Value)[] set)
    {
        var spec = CalcRegistry.Get(id)!;
        var numbers = spec.Fields.Where(f => f.Kind == FieldKind.Number).ToDictionary(f => f.Key, f => f.Default);
        var choices = spec.Fields.Where(f => f.Kind == FieldKind.Choice).ToDictionary(f => f.Key, f => f.DefaultChoice);
        foreach (var (key, value) in set)
            if (choices.ContainsKey(key)) choices[key] = (int)value; else numbers[key] = value;
        return spec.Compute(new CalcInputs(numbers, choices));
    }

    private static string Emphasised(CalcOutcome o) => Assert.Single(o.Rows, r => r.Emphasize).Value;

    /// <summary>Each tile's own calculator on the spec's default inputs, shown as its emphasised row.</summary>
    private static readonly Dictionary<string, Func<string>> Own = new()
    {
        ["voltage-drop"] = () => $"{VoltageDropCalculator.Calculate(new() { SystemVoltageV = 400, LoadCurrentA = 100, LengthM = 50, CrossSectionMm2 = 35, ReactancePerMeterOhm = VoltageDropCalculator.TypicalReactancePerMeterOhm(35) }).VoltageDropPercent:0.##} %",
        ["short-circuit"] = () => $"{ShortCircuitCalculator.Calculate(new() { TransformerKva = 1000, ImpedancePercent = 6, UpstreamFaultMva = 250, DeviceBreakingKa = 36 }).InitialSymmetricalKa:0.##} kA",
        ["cable-sizing"] = () => $"{CableSizingCalculator.Calculate(new() { LoadCurrentA = 100, LengthM = 50, FaultCurrentKa = 10 }).CrossSectionMm2:0.##} mm2",
        ["load-calc"] = () => $"{LoadCalculator.Calculate(new() { LightingKw = 10, ReceptacleKw = 15, HvacKw = 20, MotorKw = 10, LargestMotorKw = 5 }).MaxDemandKw:0.##} kW",
        ["power-factor"] = () =>
        {
            var r = PowerFactorCorrectionCalculator.Calculate(new() { ActivePowerKw = 100, CurrentPf = 0.8 });
            return $"{r.InstalledKvar:0.##} kvar ({r.Steps} × 25)";
        },
        ["transformer"] = () => $"{TransformerCalculator.Calculate(new() { LoadKw = 100 }).RecommendedKva:0.##} kVA",
        ["generator"] = () => $"{GeneratorCalculator.Calculate(new() { LoadKw = 40, LargestMotorKw = 7.5 }).RecommendedKva:0.##} kVA",
        ["busbar"] = () =>
        {
            var r = BusbarCalculator.Calculate(new() { CurrentA = 400, Material = ConductorMaterial.Copper, FaultCurrentKa = 25, PeakFaultKa = 52.5 });
            return $"{r.SelectedBar} ({r.SelectedAreaMm2:0} mm²)";
        },
        ["breaker"] = () => $"{CircuitBreakerCalculator.Calculate(new() { DesignCurrentA = 100, CableAmpacityA = 125, ProspectiveFaultKa = 10, DeviceIcuKa = 25 }).RecommendedRatingA:0} A",
        ["earthing"] = () => $"{EarthingCalculator.Calculate(new()).ResistanceOhm:0.##} Ω",
        ["lighting"] = () => $"{LightingCalculator.Calculate(new()).LuminaireCount}",
        ["conduit"] = () => $"{ConduitCalculator.Calculate(new() { CableCount = 3, CableDiameterMm = 12 }).RecommendedConduitMm:0} mm",
        ["cooling-load"] = () => $"{CoolingLoadCalculator.Calculate(new() { EnvelopeAreaM2 = 100, GlassAreaM2 = 20, People = 10, FloorAreaM2 = 100, EquipmentW = 1000, FreshAirLs = 100 }).TotalWatt / 1000:0.##} kW",
        ["ach"] = () => $"{AchCalculator.Calculate(new() { RoomVolumeM3 = 90, RequiredAch = 4, People = 5, FloorAreaM2 = 30 }).AirflowM3H:0.#} m3/h",
        ["duct"] = () => $"{DuctCalculator.Calculate(new() { AirflowM3H = 1800 }).RoundDiameterMm:0} mm",
        ["chilled-pipe"] = () => $"{PipeCalculator.Calculate(new() { FlowLs = 2 }).DiameterMm:0.#} mm",
        ["fan"] = () => $"{FanCalculator.Calculate(new() { AirflowM3H = 3600, StaticPressurePa = 250 }).RecommendedMotorKw:0.##} kW",
        ["heat-loss"] = () => $"{HeatLossCalculator.Calculate(new() { EnvelopeAreaM2 = 100, GlassAreaM2 = 20, RoomVolumeM3 = 300, VentilationM3H = 100 }).Kw:0.##} kW",
        ["pump"] = () => $"{PumpCalculator.Calculate(new() { FlowM3H = 36, HeadM = 20, StaticSuctionM = 2, SuctionLossM = 1, NpshRequiredM = 3 }).RecommendedMotorKw:0.##} kW",
    };

    public static TheoryData<string> Ids => new(Own.Keys);

    [Theory, MemberData(nameof(Ids))]
    public void Each_tile_computes_its_calculators_figure_from_the_defaults(string id)
    {
        var outcome = Run(id);
        Assert.Equal(Own[id](), Emphasised(outcome));
        Assert.NotEmpty(outcome.Steps);
    }

    [Fact]
    public void The_nineteen_tile_ids_have_specs_and_an_unknown_id_has_none()
    {
        Assert.Equal(Own.Keys.Order(), CalcRegistry.All().Keys.Order());
        Assert.Null(CalcRegistry.Get("no-such-tool"));
    }

    [Theory]
    [InlineData("voltage-drop", "v", 0, "System voltage must be greater than zero.")]
    [InlineData("load-calc", "motorDf", 1.2, "Motor demand factor must be between 0 and 1.")]
    [InlineData("power-factor", "pf2", 0.7, "Target power factor must be higher than the current one.")]
    [InlineData("pump", "h", 0, "Head must be greater than zero.")]
    public void Invalid_input_surfaces_the_calculators_message(string id, string key, double value, string message)
    {
        var ex = Assert.Throws<ArgumentException>(() => Run(id, (key, value)));
        Assert.StartsWith(message, ex.Message);
    }

    [Fact]
    public void A_choice_index_reaches_the_calculator_as_its_member()
    {
        Assert.Equal($"{VoltageDropCalculator.Calculate(new() { System = PhaseSystem.SinglePhase, Material = ConductorMaterial.Aluminum, SystemVoltageV = 400, LoadCurrentA = 100, LengthM = 50, CrossSectionMm2 = 35, ReactancePerMeterOhm = VoltageDropCalculator.TypicalReactancePerMeterOhm(35) }).VoltageDropPercent:0.##} %",
            Emphasised(Run("voltage-drop", ("system", 0), ("material", 1))));
        Assert.Equal($"{CableSizingCalculator.Calculate(new() { Insulation = Insulation.Xlpe, LoadCurrentA = 100, LengthM = 50, FaultCurrentKa = 10 }).CrossSectionMm2:0.##} mm2",
            Emphasised(Run("cable-sizing", ("insulation", 1))));
        var bar = BusbarCalculator.Calculate(new() { CurrentA = 50, Material = ConductorMaterial.Aluminum, FaultCurrentKa = 25, PeakFaultKa = 52.5 });
        Assert.Equal($"{bar.SelectedBar} ({bar.SelectedAreaMm2:0} mm²)", Emphasised(Run("busbar", ("i", 50), ("material", 1))));
        // The yes/no three-phase input: index 0 is single-phase.
        Assert.Equal(LoadCalculator.Calculate(new() { LightingKw = 10, ReceptacleKw = 15, HvacKw = 20, MotorKw = 10, LargestMotorKw = 5, ThreePhase = false }).CurrentA,
            Run("load-calc", ("system", 0)).Rows.Single(r => r.Label == "Full-load current").RawValue);
    }

    [Fact]
    public void Each_linked_result_finds_the_fields_that_accept_it_and_never_its_own_tool()
    {
        foreach (var (id, _) in CalcRegistry.All())
            foreach (var row in Run(id).Rows.Where(r => r.Quantity != Quantity.None))
            {
                var accepting = CalcRegistry.All().Where(t => t.Key != id)
                    .SelectMany(t => t.Value.Fields.Where(f => f.Accepts == row.Quantity).Select(f => (t.Key, f.Key)));
                Assert.Equal(accepting, CalcLinks.TargetsFor(row.Quantity, id).Select(t => (t.CalcId, t.FieldKey)));
            }

        string[] Tools(Quantity q, string from) => CalcLinks.TargetsFor(q, from).Select(t => t.CalcId).ToArray();
        Assert.Equal(["cable-sizing", "busbar", "breaker"], Tools(Quantity.FaultCurrentKa, "short-circuit"));
        Assert.Equal(["power-factor", "transformer", "generator"], Tools(Quantity.ActivePowerKw, "load-calc"));
        Assert.Equal(["voltage-drop", "cable-sizing", "busbar", "breaker"], Tools(Quantity.CurrentA, "load-calc"));
        Assert.Equal(["short-circuit"], Tools(Quantity.ApparentPowerKva, "transformer"));
        Assert.Equal(["load-calc", "generator"], Tools(Quantity.MotorKw, "pump"));
        Assert.Equal(["breaker"], Tools(Quantity.CableAmpacityA, "cable-sizing"));
        Assert.Equal(["fan", "heat-loss"], Tools(Quantity.AirflowM3h, "duct"));
        Assert.Equal(["fan"], Tools(Quantity.StaticPressurePa, "duct"));
        Assert.Equal(["pump"], Tools(Quantity.PumpHeadM, "chilled-pipe"));
    }

    /// <summary>The value of a step's math, as MathParser reads it; NaN for what it cannot name.</summary>
    private static double Eval(MathNode? n) => n switch
    {
        NumberNode x => double.Parse(x.Text.TrimEnd('%'), CultureInfo.InvariantCulture),
        IdentNode { Text: "π" } => Math.PI,
        UnitNode u => Eval(u.Value),
        ParenNode p => Eval(p.Inner),
        NegNode m => -Eval(m.Operand),
        BinaryNode b => b.Op switch
        {
            '+' => Eval(b.Left) + Eval(b.Right), '-' => Eval(b.Left) - Eval(b.Right), '*' => Eval(b.Left) * Eval(b.Right),
            '/' => Eval(b.Left) / Eval(b.Right), _ => Math.Pow(Eval(b.Left), Eval(b.Right)),
        },
        FuncNode f => f.Name switch
        {
            "sqrt" => Math.Sqrt(Eval(f.Arg)), "exp" => Math.Exp(Eval(f.Arg)), "ln" => Math.Log(Eval(f.Arg)), "log10" => Math.Log10(Eval(f.Arg)),
            "tan" => Math.Tan(Eval(f.Arg)), "acos" => Math.Acos(Eval(f.Arg)), "ceil" => Math.Ceiling(Eval(f.Arg)),
            "max" => f.Args.Max(Eval), _ => double.NaN,
        },
        _ => double.NaN,
    };

    [Fact]
    public void Each_step_works_out_to_the_figure_it_shows()
    {
        foreach (var (id, _) in CalcRegistry.All())
            foreach (var step in Run(id).Steps)
            {
                // "lhs = working = 9.6 mohm": each working before an "=" against the figure after it.
                var parts = step.Expression.Split(" = ");
                for (var i = 1; i + 1 < parts.Length; i++)
                {
                    var working = Eval(MathParser.Parse(Regex.Split(parts[i], " (?:>=|<=|->) ")[^1]));
                    var shown = double.Parse(parts[i + 1].Split(' ')[0], CultureInfo.InvariantCulture);
                    Assert.True(Math.Abs(working - shown) <= 0.015 * Math.Abs(shown), $"{id}: {step.Expression}");
                }
            }
    }
}
