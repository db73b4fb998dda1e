using JalsaVo.Calculations.Electrical;
using JalsaVo.Calculations.Mechanical;

namespace JalsaVoCalculations.Tests;

// The rules the results rest on: tables, the governing criterion, standard sizes, branches and
// validation.
public class RuleTests
{
    [Fact]
    public void Tables_interpolate_between_rows_and_clamp_outside_them()
    {
        // Ambient factors: PVC 32 °C = 1.00 − 0.06·2/5; XLPE 32 °C = 1.00 − 0.04·2/5; ends clamp.
        Assert.Equal(0.976, CableSizingCalculator.AmbientFactor(Insulation.Pvc, 32), 6);
        Assert.Equal(0.984, CableSizingCalculator.AmbientFactor(Insulation.Xlpe, 32), 6);
        Assert.Equal(1.22, CableSizingCalculator.AmbientFactor(Insulation.Pvc, 5));
        Assert.Equal(0.50, CableSizingCalculator.AmbientFactor(Insulation.Pvc, 70));

        // Grouping: one circuit (or fewer) is 1.0, three 0.70; above 13 the last factor holds.
        Assert.Equal(1.0, CableSizingCalculator.GroupingFactor(0));
        Assert.Equal(0.70, CableSizingCalculator.GroupingFactor(3));
        Assert.Equal(0.41, CableSizingCalculator.GroupingFactor(20));

        // Reactance Ω/km → Ω/m: 20 mm² between 16 (0.091) and 25 (0.089) = 0.09011; ends clamp.
        Assert.Equal((0.091 - 0.002 * 4 / 9) / 1000, VoltageDropCalculator.TypicalReactancePerMeterOhm(20), 12);
        Assert.Equal(0.115e-3, VoltageDropCalculator.TypicalReactancePerMeterOhm(1), 12);
        Assert.Equal(0.075e-3, VoltageDropCalculator.TypicalReactancePerMeterOhm(400), 12);

        // Earthing λ beyond ten rods grows by 0.1 a rod: 12 rods → 4.00, R = R1/12·(1 + 4·α).
        var e = EarthingCalculator.Calculate(new EarthingInput { RodCount = 12 });
        Assert.Equal(4.00, e.Lambda, 6);
        Assert.Equal(3.369, e.ResistanceOhm, 0.001);
    }

    [Theory]
    [InlineData(5.5, 2.5, 0.55)] // k = 1.1: 0.53 + 0.4·0.05 (comment example)
    [InlineData(2.0, 3.0, 0.42)] // k = 0.33: clamped to the first row
    [InlineData(30, 2.5, 0.82)]  // k = 6: clamped to the last row
    public void Lighting_utilisation_factor_follows_the_room_index(double side, double height, double uf)
    {
        var r = LightingCalculator.Calculate(new LightingInput
        { RoomLengthM = side, RoomWidthM = side, MountingHeightM = height, UtilizationFactor = 0 });

        Assert.Equal(uf, r.UtilizationFactorUsed, 6);
    }

    [Theory]
    // current, length, fault kA, ambient °C, circuits → section, governing
    [InlineData(100, 10, 0, 40, 2, 50, CableGoverning.Ampacity)]       // 100/(0.87·0.8) = 143.7 A → 151 A
    [InlineData(100, 10, 6, 30, 1, 25, CableGoverning.Ampacity)]       // 16.5 mm² fault fits 25 too: tie
    [InlineData(100, 200, 0, 30, 1, 70, CableGoverning.VoltageDrop)]   // 50 mm² drops 3.40 %, 70 mm² 2.53 %
    [InlineData(100, 200, 20, 30, 1, 70, CableGoverning.VoltageDrop)]  // fault 55.0 mm² → 70 too: drop wins
    [InlineData(100, 10, 20, 30, 1, 70, CableGoverning.ShortCircuit)]  // 55.0 mm² → 70
    public void CableSizing_takes_the_largest_section_any_check_needs(
        double amps, double metres, double faultKa, double ambient, int circuits,
        double section, CableGoverning governing)
    {
        var r = CableSizingCalculator.Calculate(new CableSizingInput
        {
            LoadCurrentA = amps, LengthM = metres, FaultCurrentKa = faultKa,
            AmbientTempC = ambient, GroupedCircuits = circuits
        });

        Assert.True(r.Found);
        Assert.Equal(section, r.CrossSectionMm2);
        Assert.Equal(governing, r.Governing);
    }

    [Fact]
    public void CableSizing_reads_the_table_of_its_system_and_material()
    {
        // Single phase: two loaded conductors (2.5 mm² carries 27 A), drop 2·25·10·(R·0.85 + X·0.527)/230.
        var single = CableSizingCalculator.Calculate(new CableSizingInput
        { System = PhaseSystem.SinglePhase, SystemVoltageV = 230, LoadCurrentA = 25, LengthM = 10 });
        Assert.Equal(2.5, single.CrossSectionMm2);
        Assert.Equal(1.534, single.VoltageDropPercent, 0.001);
        // Three phase: 2.5 mm² carries only 24 A.
        Assert.Equal(4, CableSizingCalculator.Calculate(new CableSizingInput { LoadCurrentA = 25, LengthM = 10 }).CrossSectionMm2);
        // Aluminium starts at 16 mm².
        var al = CableSizingCalculator.Calculate(new CableSizingInput
        { Material = ConductorMaterial.Aluminum, LoadCurrentA = 10, LengthM = 10 });
        Assert.Equal(16, al.CrossSectionMm2);
    }

    [Fact]
    public void Other_governing_choices()
    {
        // Busbar: 100/1.6 = 62.5 mm² < 25000·√0.2/159 = 70.3 mm² → short circuit, 25 x 3 mm (75).
        var bus = BusbarCalculator.Calculate(new BusbarInput
        { CurrentA = 100, Material = ConductorMaterial.Copper, FaultCurrentKa = 25 });
        Assert.Equal(BusbarGoverning.ShortCircuit, bus.Governing);
        Assert.Equal("25 x 3 mm", bus.SelectedBar);

        // Ventilation: 1·36/3.6 = 10 L/s against 4 people · 2.5 L/s = 10 L/s: air changes win a tie.
        var ach = AchCalculator.Calculate(new AchInput
        { RoomVolumeM3 = 36, RequiredAch = 1, People = 4, PersonRateLs = 2.5 });
        Assert.Equal(AchGoverning.AirChanges, ach.Governing);
    }

    [Fact]
    public void Standard_sizes_take_the_first_that_covers_and_report_not_found_beyond_the_last()
    {
        // Equality is enough: 27 A with two loaded conductors is 2.5 mm² (27.0 A).
        Assert.Equal(2.5, CableSelectionCalculator.Calculate(new CableSelectionInput
        { DesignCurrentA = 27, LoadedConductors = 2 }).CrossSectionMm2);
        var sel = CableSelectionCalculator.Calculate(new CableSelectionInput { DesignCurrentA = 500 });
        Assert.False(sel.Found);
        Assert.Equal((500.0, 0.0, 0.0), (sel.RequiredAmpacityA, sel.CrossSectionMm2, sel.CableAmpacityA));

        var size = CableSizingCalculator.Calculate(new CableSizingInput { LoadCurrentA = 500, LengthM = 10 });
        Assert.Equal((false, 0.0), (size.Found, size.CrossSectionMm2));

        // Busbar: 208/1.6 = 130 mm² → 30 x 5 (150); 3300/1.6 = 2062.5 mm² is past 200 x 10.
        Assert.Equal("30 x 5 mm", BusbarCalculator.Calculate(new BusbarInput
        { CurrentA = 208, Material = ConductorMaterial.Copper }).SelectedBar);
        var bus = BusbarCalculator.Calculate(new BusbarInput { CurrentA = 3300, Material = ConductorMaterial.Copper });
        Assert.False(bus.Found);
        Assert.Equal(("", 0.0), (bus.SelectedBar, bus.SelectedAreaMm2));

        // Breaker: 1600 A is the last rating; 1700 A finds none and fails.
        Assert.Equal(1600, CircuitBreakerCalculator.Calculate(new BreakerInput { DesignCurrentA = 1600 }).RecommendedRatingA);
        var cb = CircuitBreakerCalculator.Calculate(new BreakerInput { DesignCurrentA = 1700, CableAmpacityA = 2000 });
        Assert.False(cb.Found);
        Assert.Equal((0.0, 0.0), (cb.RecommendedRatingA, cb.I2A));
        Assert.False(cb.InAboveIb);
        Assert.False(cb.AllChecksPass);

        // Conduit: ten 40 mm cables need Ø 200 mm, past 110 mm.
        var cd = ConduitCalculator.Calculate(new ConduitInput { CableCount = 10, CableDiameterMm = 40 });
        Assert.Equal((false, 0.0), (cd.Found, cd.RecommendedConduitMm));

        // Transformer 2100/0.8·1.25 = 3281 kVA > 2500; generator 1000/0.8·1.1 = 1375 kVA > 1000.
        var tr = TransformerCalculator.Calculate(new TransformerInput { LoadKw = 2100 });
        Assert.False(tr.Found);
        Assert.Equal((0.0, 0.0, 0.0), (tr.RecommendedKva, tr.FullLoadCurrentA, tr.LoadingPercent));
        var gen = GeneratorCalculator.Calculate(new GeneratorInput { LoadKw = 1000, LargestMotorKw = 50 });
        Assert.False(gen.Found);
        Assert.False(gen.MotorStartChecked);

        // Load: 2000 kW → 4245 A design current > 2500 A.
        var load = LoadCalculator.Calculate(new LoadCalcInput { OtherKw = 2000 });
        Assert.Equal((false, 0.0), (load.Found, load.RecommendedMainA));

        // Motors: fan 530.8 kW and pump 1611.6 kW are past 315 kW.
        Assert.False(FanCalculator.Calculate(new FanInput { AirflowM3H = 360000, StaticPressurePa = 3000 }).MotorFound);
        Assert.False(PumpCalculator.Calculate(new PumpInput { FlowM3H = 3600, HeadM = 100 }).MotorFound);
    }

    [Fact]
    public void Capacitor_steps_round_up_and_flag_over_correction()
    {
        // One 100 kvar step on a 42.13 kvar need exceeds Q1 = 75: Q = −25 → leading pf 0.970.
        var over = PowerFactorCorrectionCalculator.Calculate(new PfcInput
        { ActivePowerKw = 100, CurrentPf = 0.8, StepKvar = 100 });
        Assert.Equal((1, 100.0), (over.Steps, over.InstalledKvar));
        Assert.True(over.OverCorrected);
        Assert.Equal(0.9701, over.ResultingPf, 0.0001);

        // No step size: the bank is the bare need at the target pf; no voltage: no currents.
        var plain = PowerFactorCorrectionCalculator.Calculate(new PfcInput
        { ActivePowerKw = 100, CurrentPf = 0.8, StepKvar = 0, LineVoltageV = 0 });
        Assert.Equal(0, plain.Steps);
        Assert.Equal(42.13, plain.InstalledKvar, 0.01);
        Assert.Equal(0.95, plain.ResultingPf);
        Assert.Equal((0.0, 0.0), (plain.CurrentBeforeA, plain.CurrentReductionPercent));
    }

    [Fact]
    public void Checks_that_fail_or_are_skipped()
    {
        // Breaker 50 A on a 40 A cable: In > Iz and I2 72.5 > 58 A.
        var cb = CircuitBreakerCalculator.Calculate(new BreakerInput { DesignCurrentA = 42, CableAmpacityA = 40 });
        Assert.Equal((false, false, false), (cb.InBelowIz, cb.I2WithinCable, cb.AllChecksPass));
        // Nothing given to check against: the checks stay null and pass.
        var bare = CircuitBreakerCalculator.Calculate(new BreakerInput { DesignCurrentA = 42, ProspectiveFaultKa = 6 });
        Assert.Equal((null, null, null, true), (bare.InBelowIz, bare.I2WithinCable, bare.BreakingAdequate, bare.AllChecksPass));

        // Generator: the 12.95 % dip of the worked example fails a 10 % limit.
        Assert.False(GeneratorCalculator.Calculate(new GeneratorInput
        { LoadKw = 40, LargestMotorKw = 7.5, MaxDipPercent = 10 }).DipOk);

        // Pump: NPSHa 11.08 m against 10.7 m required leaves 0.38 m, less than the 0.5 m safety.
        var pump = PumpCalculator.Calculate(new PumpInput
        { FlowM3H = 36, HeadM = 10, StaticSuctionM = 2, SuctionLossM = 1, NpshRequiredM = 10.7 });
        Assert.Equal(0.38, pump.NpshMarginM!.Value, 6);
        Assert.False(pump.NpshOk);
        var noNpsh = PumpCalculator.Calculate(new PumpInput { FlowM3H = 36, HeadM = 10 });
        Assert.Null(noNpsh.NpshOk);
        Assert.Null(noNpsh.NpshMarginM);

        // Earthing: one rod is R1 itself; a target of 0 is not judged.
        var rod = EarthingCalculator.Calculate(new EarthingInput { SpacingM = 0, TargetOhm = 0 });
        Assert.Equal((0.0, rod.SingleRodOhm, true), (rod.Lambda, rod.ResistanceOhm, rod.WithinTarget));
    }

    [Fact]
    public void ShortCircuit_upstream_source_adds_impedance_and_an_unrated_device_is_not_judged()
    {
        // Zq = 1.05·400²/250e6 = 0.000672 Ω at X/R 10 added to Zt: Z = 0.010271 Ω → 23.61 kA, κ 1.664.
        var r = ShortCircuitCalculator.Calculate(new ShortCircuitInput
        { TransformerKva = 1000, ImpedancePercent = 6, UpstreamFaultMva = 250 });

        Assert.Equal(0.010271, r.TotalImpedanceOhm, 6);
        Assert.Equal(23.61, r.InitialSymmetricalKa, 0.01);
        Assert.Equal(1.664, r.PeakFactorKappa, 0.001);
        Assert.Null(r.DeviceAdequate);
    }

    [Fact]
    public void Fill_ratio_and_friction_factor_switch_by_rule()
    {
        // NEC fill: 1 → 53 %, 2 → 31 %, more → 40 %; a manual ratio overrides it.
        Assert.Equal((0.53, 0.31, 0.40), (ConduitCalculator.NecFillRatio(1), ConduitCalculator.NecFillRatio(2), ConduitCalculator.NecFillRatio(5)));
        var c = ConduitCalculator.Calculate(new ConduitInput { CableCount = 1, CableDiameterMm = 20, FillRatio = 0.5 });
        Assert.False(c.FillAuto);
        Assert.Equal(28.28, c.RequiredInnerDiameterMm, 0.01);
        Assert.Equal(32, c.RecommendedConduitMm);
        Assert.Equal(39.06, c.ActualFillPercent, 0.01);

        // Laminar flow uses 64/Re: oil at 0.1 Pa·s in a 35.68 mm pipe, Re 356.8 → 0.1794;
        // air at 0.01 m/s in the same bore, Re 23.66 → 2.705.
        var pipe = PipeCalculator.Calculate(new PipeInput { FlowLs = 1, VelocityMs = 1, ViscosityPaS = 0.1 });
        Assert.Equal(0.1794, pipe.FrictionFactor, 0.0001);
        var duct = DuctCalculator.Calculate(new DuctInput { AirflowM3H = 0.036, VelocityMs = 0.01 });
        Assert.Equal(2.705, duct.FrictionFactor, 0.001);
    }

    public static TheoryData<string, Action> Invalid => new()
    {
        { "Loaded conductors must be 2 (single-phase) or 3 (three-phase).", () => CableSelectionCalculator.Calculate(new() { DesignCurrentA = 10, LoadedConductors = 4 }) },
        { "Temperature derating must be between 0 and 1.", () => CableSelectionCalculator.Calculate(new() { DesignCurrentA = 10, TempDerating = 1.1 }) },
        { "Grouped circuits must be at least 1.", () => CableSizingCalculator.Calculate(new() { LoadCurrentA = 10, GroupedCircuits = 0 }) },
        { "Power factor must be between 0 and 1.", () => CableSizingCalculator.Calculate(new() { LoadCurrentA = 10, PowerFactor = 0 }) },
        { "Conductor cross-section must be greater than zero.", () => VoltageDropCalculator.Calculate(new() { SystemVoltageV = 400 }) },
        { "Transformer impedance %Z must be greater than zero.", () => ShortCircuitCalculator.Calculate(new() { TransformerKva = 1000 }) },
        { "Target power factor must be higher than the current one.", () => PowerFactorCorrectionCalculator.Calculate(new() { ActivePowerKw = 100, CurrentPf = 0.95 }) },
        { "Derating must be between 0 and 1.", () => BusbarCalculator.Calculate(new() { CurrentA = 100, Material = ConductorMaterial.Copper, Derating = 1.2 }) },
        { "Bar spacing must be greater than zero.", () => BusbarCalculator.Calculate(new() { CurrentA = 100, Material = ConductorMaterial.Copper, BarSpacingMm = 0 }) },
        { "Loading factor must not be less than 1.", () => CircuitBreakerCalculator.Calculate(new() { DesignCurrentA = 10, Factor = 0.9 }) },
        { "Fill ratio must be 1 or less.", () => ConduitCalculator.Calculate(new() { CableCount = 1, CableDiameterMm = 10, FillRatio = 1.5 }) },
        { "Spacing must be greater than zero.", () => EarthingCalculator.Calculate(new() { RodCount = 2, SpacingM = 0 }) },
        { "Spare cannot be negative.", () => GeneratorCalculator.Calculate(new() { LoadKw = 10, SparePercent = -1 }) },
        { "Utilization factor must be 1 or less.", () => LightingCalculator.Calculate(new() { UtilizationFactor = 1.2 }) },
        { "Maintenance factor must be between 0 and 1.", () => LightingCalculator.Calculate(new() { MaintenanceFactor = 0 }) },
        { "HVAC demand factor must be between 0 and 1.", () => LoadCalculator.Calculate(new() { HvacKw = 10, HvacDemand = 0 }) },
        { "Total connected load must be greater than zero.", () => LoadCalculator.Calculate(new()) },
        { "Impedance must be greater than zero.", () => TransformerCalculator.Calculate(new() { LoadKw = 10, ImpedancePercent = 0 }) },
        { "Air changes must be greater than zero.", () => AchCalculator.Calculate(new() { RoomVolumeM3 = 10 }) },
        { "Shading factor must be between 0 and 1.", () => CoolingLoadCalculator.Calculate(new() { ShadingFactor = 1.5 }) },
        { "Air density must be greater than zero.", () => DuctCalculator.Calculate(new() { AirflowM3H = 100, AirDensity = 0 }) },
        { "Efficiency must be between 0 and 1.", () => FanCalculator.Calculate(new() { AirflowM3H = 100, StaticPressurePa = 100, Efficiency = 1.1 }) },
        { "Temperature difference must be greater than zero.", () => HeatLossCalculator.Calculate(new() { DeltaT = 0 }) },
        { "Viscosity must be greater than zero.", () => PipeCalculator.Calculate(new() { FlowLs = 1, ViscosityPaS = 0 }) },
        { "NPSH required cannot be negative.", () => PumpCalculator.Calculate(new() { FlowM3H = 10, HeadM = 10, NpshRequiredM = -1 }) },
    };

    [Theory]
    [MemberData(nameof(Invalid))]
    public void Invalid_input_is_rejected_with_its_message(string message, Action calculate)
    {
        var ex = Assert.Throws<ArgumentException>(calculate);
        Assert.StartsWith(message, ex.Message);
    }
}
