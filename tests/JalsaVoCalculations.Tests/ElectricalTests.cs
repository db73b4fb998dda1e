using JalsaVo.Calculations.Electrical;

namespace JalsaVoCalculations.Tests;

// One worked case per electrical calculator; expected figures are worked by hand from the
// formulas (or taken from the calculator's own comments), not read back from the code.
public class ElectricalTests
{
    [Fact]
    public void CableSelection_40A_derated_by_094_and_08_needs_10mm2()
    {
        // 40 / (0.94 · 0.8) = 53.19 A; two loaded conductors: 6 mm² carries 46 A, 10 mm² 63 A.
        var r = CableSelectionCalculator.Calculate(new CableSelectionInput
        { DesignCurrentA = 40, LoadedConductors = 2, TempDerating = 0.94, GroupingDerating = 0.8 });

        Assert.True(r.Found);
        Assert.Equal(53.19, r.RequiredAmpacityA, 0.01);
        Assert.Equal(10, r.CrossSectionMm2);
        Assert.Equal(63, r.CableAmpacityA);
    }

    [Fact]
    public void CableSizing_10kA_for_01s_copper_pvc_needs_35mm2()
    {
        // S = 10000·√0.1 / 115 = 27.50 mm² → 35 mm², though 20 A over 10 m needs only 2.5 mm².
        var input = new CableSizingInput
        {
            Material = ConductorMaterial.Copper, Insulation = Insulation.Pvc,
            LoadCurrentA = 20, LengthM = 10, FaultCurrentKa = 10, FaultClearingTimeS = 0.1
        };

        Assert.Equal(27.50, CableSizingCalculator.ShortCircuitMinArea(input), 0.01);
        var r = CableSizingCalculator.Calculate(input);
        Assert.True(r.Found);
        Assert.Equal(35, r.CrossSectionMm2);
        Assert.Equal(CableGoverning.ShortCircuit, r.Governing);
        Assert.Equal(125, r.DeratedAmpacityA, 6);
        // Drop at the chosen 35 mm² (70 °C): √3·20·10·(0.020629/35·0.85 + 0.00008·0.527) / 400.
        Assert.Equal(0.0470, r.VoltageDropPercent, 0.0001);
    }

    [Fact]
    public void VoltageDrop_100A_over_100m_of_25mm2_copper_is_322_percent()
    {
        // ρ70 = 0.017241·(1 + 0.00393·50) = 0.020629; R = ρ/25; ΔU = √3·I·L·(R·0.85 + X·0.527).
        var r = VoltageDropCalculator.Calculate(new VoltageDropInput
        { SystemVoltageV = 400, LoadCurrentA = 100, LengthM = 100, CrossSectionMm2 = 25 });

        Assert.Equal(0.020629, r.ResistivityAtTemp, 6);
        Assert.Equal(12.878, r.VoltageDropV, 0.001);
        Assert.Equal(3.2196, r.VoltageDropPercent, 0.0001);
        Assert.Equal(387.122, r.VoltageAtLoadV, 0.001);
        Assert.False(r.IsWithinLimit);
    }

    [Fact]
    public void ShortCircuit_1000kVA_6pct_with_200kVA_motors()
    {
        // Comment example: Zt = 0.0096 Ω, Rt ≈ 0.00136, Xt ≈ 0.00950, Ik'' ≈ 25.3 kA, motors ≈ 1.15 kA,
        // κ ≈ 1.66; ip = 1.658·√2·25.26 + 1.65·√2·1.155 ≈ 61.9 kA.
        var r = ShortCircuitCalculator.Calculate(new ShortCircuitInput
        { TransformerKva = 1000, ImpedancePercent = 6, MotorLoadKva = 200, DeviceBreakingKa = 25 });

        Assert.Equal(0.0096, r.TransformerImpedanceOhm, 6);
        Assert.Equal(0.00136, r.ResistanceOhm, 0.00001);
        Assert.Equal(1.155, r.MotorContributionKa, 0.001);
        Assert.Equal(26.41, r.InitialSymmetricalKa, 0.01);
        Assert.Equal(1.658, r.PeakFactorKappa, 0.001);
        Assert.Equal(61.94, r.PeakKa, 0.01);
        Assert.Equal(18.30, r.ShortCircuitMva, 0.01);
        Assert.Equal(1443.4, r.FullLoadCurrentA, 0.1);
        Assert.False(r.DeviceAdequate); // 25 kA < 26.41 kA
    }

    [Fact]
    public void PowerFactor_100kW_from_080_to_095_needs_4213kvar()
    {
        // Q1 = 75, Q2 = 32.87, need 42.13 kvar; 10 kvar steps → 5 steps, 50 kvar, Q = 25 → pf 0.970.
        var r = PowerFactorCorrectionCalculator.Calculate(new PfcInput
        { ActivePowerKw = 100, CurrentPf = 0.80, TargetPf = 0.95, StepKvar = 10 });

        Assert.Equal(75, r.ReactiveBeforeKvar, 6);
        Assert.Equal(32.87, r.ReactiveAfterKvar, 0.01);
        Assert.Equal(42.13, r.RequiredKvar, 0.01);
        Assert.Equal(180.42, r.CurrentBeforeA, 0.01);
        Assert.Equal(15.79, r.CurrentReductionPercent, 0.01);
        Assert.Equal(5, r.Steps);
        Assert.Equal(50, r.InstalledKvar, 6);
        Assert.Equal(0.9701, r.ResultingPf, 0.0001);
        Assert.False(r.OverCorrected);
    }

    [Fact]
    public void Busbar_400A_copper_takes_50x5_and_50kA_peak_gives_5000Npm()
    {
        // 400 / 1.6 = 250 mm² (a 50 x 5 bar exactly); 25 kA·√0.2 / 159 = 70.3 mm²;
        // F = 2e-7 · 50000² / 0.1 = 5000 N/m.
        var r = BusbarCalculator.Calculate(new BusbarInput
        {
            CurrentA = 400, Material = ConductorMaterial.Copper,
            FaultCurrentKa = 25, FaultClearingTimeS = 0.2, PeakFaultKa = 50, BarSpacingMm = 100
        });

        Assert.Equal(250, r.AreaFromCurrentMm2, 6);
        Assert.Equal(70.32, r.ShortCircuitMinAreaMm2, 0.01);
        Assert.Equal(BusbarGoverning.Continuous, r.Governing);
        Assert.True(r.Found);
        Assert.Equal("50 x 5 mm", r.SelectedBar);
        Assert.Equal(5000, r.ForcePerMetreN, 6);
    }

    [Fact]
    public void CircuitBreaker_42A_takes_50A_and_passes_against_63A_cable_and_10kA_device()
    {
        var r = CircuitBreakerCalculator.Calculate(new BreakerInput
        { DesignCurrentA = 42, CableAmpacityA = 63, ProspectiveFaultKa = 6, DeviceIcuKa = 10 });

        Assert.True(r.Found);
        Assert.Equal(50, r.RecommendedRatingA);
        Assert.Equal(72.5, r.I2A, 6);
        Assert.True(r.InAboveIb);
        Assert.True(r.InBelowIz);
        Assert.True(r.I2WithinCable);
        Assert.True(r.BreakingAdequate);
        Assert.True(r.AllChecksPass);
    }

    [Fact]
    public void CircuitBreaker_420A_takes_the_standard_500A_not_630A()
    {
        var r = CircuitBreakerCalculator.Calculate(new BreakerInput { DesignCurrentA = 420, CableAmpacityA = 520 });

        Assert.Equal(500, r.RecommendedRatingA);
        Assert.True(r.InBelowIz);
    }

    [Fact]
    public void Conduit_three_10mm_cables_need_32mm()
    {
        // Comment example: 235.6 mm² / 0.40 = 589 mm² → Ø 27.4 mm → 32 mm; 32/10 = 3.2 is a jam ratio.
        var r = ConduitCalculator.Calculate(new ConduitInput { CableCount = 3, CableDiameterMm = 10 });

        Assert.Equal(235.62, r.TotalCableAreaMm2, 0.01);
        Assert.True(r.FillAuto);
        Assert.Equal(0.40, r.FillRatioUsed);
        Assert.Equal(27.39, r.RequiredInnerDiameterMm, 0.01);
        Assert.Equal(32, r.RecommendedConduitMm);
        Assert.Equal(29.30, r.ActualFillPercent, 0.01);
        Assert.True(r.JamRisk);
    }

    [Fact]
    public void Earthing_two_3m_rods_6m_apart_in_100_ohm_m_soil()
    {
        // R1 = 100/(2π·3)·(ln 750 − 1) = 29.82 Ω; λ(2) = 1, α = 100/(2π·29.82·6) = 0.0890;
        // R = 29.82/2 · 1.0890 = 16.23 Ω.
        var r = EarthingCalculator.Calculate(new EarthingInput { RodCount = 2, TargetOhm = 10 });

        Assert.Equal(29.82, r.SingleRodOhm, 0.01);
        Assert.Equal(1.00, r.Lambda);
        Assert.Equal(0.0890, r.Alpha, 0.0001);
        Assert.Equal(16.23, r.ResistanceOhm, 0.01);
        Assert.False(r.WithinTarget);
    }

    [Fact]
    public void Generator_40kW_with_75kW_motor_takes_63kVA_with_1295pct_dip()
    {
        // Comment example: 40/0.8·1.1 = 55 kVA → 63 kVA; 7.5/0.72·6 = 62.5 kVA; 9.375/72.375 = 12.95 %.
        var r = GeneratorCalculator.Calculate(new GeneratorInput { LoadKw = 40, LargestMotorKw = 7.5 });

        Assert.Equal(55, r.RequiredKva, 6);
        Assert.True(r.Found);
        Assert.Equal(63, r.RecommendedKva);
        Assert.Equal(90.93, r.FullLoadCurrentA, 0.01);
        Assert.True(r.MotorStartChecked);
        Assert.Equal(62.5, r.MotorStartKva, 6);
        Assert.Equal(12.95, r.VoltageDipPercent, 0.01);
        Assert.True(r.DipOk);
    }

    [Fact]
    public void Lighting_10x5m_room_at_500lux_needs_18_luminaires()
    {
        // k = 50/(2.5·15) = 1.333; Uf between 1.25 (0.58) and 1.5 (0.62) = 0.5933;
        // N = 500·50/(3000·0.5933·0.8) = 17.56 → 18; columns round(√(18·2)) = 6, rows 3.
        var r = LightingCalculator.Calculate(new LightingInput
        {
            RequiredLux = 500, RoomLengthM = 10, RoomWidthM = 5, MountingHeightM = 2.5,
            LuminaireLumens = 3000, UtilizationFactor = 0, MaintenanceFactor = 0.8
        });

        Assert.Equal(1.3333, r.RoomIndex, 0.0001);
        Assert.True(r.UtilizationAuto);
        Assert.Equal(0.5933, r.UtilizationFactorUsed, 0.0001);
        Assert.Equal(17.56, r.RawCount, 0.01);
        Assert.Equal(18, r.LuminaireCount);
        Assert.Equal((6, 3, 18), (r.Columns, r.Rows, r.LayoutCount));
        Assert.Equal(3.75, r.MaxSpacingM, 6);
        Assert.True(r.SpacingOk);
        Assert.Equal(512.64, r.AchievedLux, 0.01);
    }

    [Fact]
    public void Load_10kW_lighting_and_20kW_motors_gives_2725kW_and_a_63A_main()
    {
        // Comment example: 10 + 20·0.8 + 0.25·5 = 27.25 kW; /0.85 = 32.06 kVA; /(√3·400) = 46.27 A;
        // +25 % = 57.84 A → 63 A.
        var r = LoadCalculator.Calculate(new LoadCalcInput
        { LightingKw = 10, MotorKw = 20, LargestMotorKw = 5 });

        Assert.Equal(1.25, r.LargestMotorUpliftKw, 6);
        Assert.Equal(27.25, r.MaxDemandKw, 6);
        Assert.Equal(0.9083, r.OverallDiversity, 0.0001);
        Assert.Equal(46.27, r.CurrentA, 0.01);
        Assert.Equal(57.84, r.DesignCurrentA, 0.01);
        Assert.True(r.Found);
        Assert.Equal(63, r.RecommendedMainA);
    }

    [Fact]
    public void Transformer_100kW_takes_160kVA()
    {
        // Comment example: 125 kVA · 1.25 = 156.25 → 160 kVA; 230.9 A; 4.62 kA at 5 %; 3.2 MVA; 78.1 %.
        var r = TransformerCalculator.Calculate(new TransformerInput { LoadKw = 100 });

        Assert.Equal(125, r.LoadKva, 6);
        Assert.Equal(156.25, r.RequiredKva, 6);
        Assert.Equal(160, r.RecommendedKva);
        Assert.Equal(230.94, r.FullLoadCurrentA, 0.01);
        Assert.Equal(4.619, r.SecondaryFaultKa, 0.001);
        Assert.Equal(3.2, r.SecondaryFaultMva, 6);
        Assert.Equal(78.125, r.LoadingPercent, 6);
    }
}
