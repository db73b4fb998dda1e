using JalsaVo.Calculations.Mechanical;

namespace JalsaVoCalculations.Tests;

// One worked case per mechanical calculator, figures worked by hand from the formulas.
public class MechanicalTests
{
    [Fact]
    public void Ach_20_people_outweigh_4_air_changes()
    {
        // 4·90/3.6 = 100 L/s; 20·7.5 + 30·0.45 = 163.5 L/s governs → 588.6 m³/h, 346.4 cfm, 6.54 ACH.
        var r = AchCalculator.Calculate(new AchInput
        { RoomVolumeM3 = 90, RequiredAch = 4, People = 20, FloorAreaM2 = 30 });

        Assert.Equal(100, r.AchAirflowLs, 6);
        Assert.Equal(163.5, r.Ashrae62Ls, 6);
        Assert.Equal(AchGoverning.Ashrae621, r.Governing);
        Assert.Equal(163.5, r.AirflowLs, 6);
        Assert.Equal(588.6, r.AirflowM3H, 6);
        Assert.Equal(346.44, r.AirflowCfm, 0.01);
        Assert.Equal(6.54, r.EffectiveAch, 6);
    }

    [Fact]
    public void CoolingLoad_office_sums_sensible_and_latent_then_adds_10pct()
    {
        // Sensible: 1.5·100·12 + 3·10·12 + 10·400·0.5 + 4·75 + 12·50 + 500 + 1.23·100·12
        //         = 1800 + 360 + 2000 + 300 + 600 + 500 + 1476 = 7036 W.
        // Latent: 4·55 + 3·100·6 = 2020 W. Total (7036 + 2020)·1.10 = 9961.6 W.
        var r = CoolingLoadCalculator.Calculate(new CoolingLoadInput
        {
            EnvelopeAreaM2 = 100, GlassAreaM2 = 10, ShadingFactor = 0.5, People = 4,
            FloorAreaM2 = 50, EquipmentW = 500, FreshAirLs = 100
        });

        Assert.Equal(2000, r.SolarWatt, 6);
        Assert.Equal(1476, r.FreshAirSensibleWatt, 6);
        Assert.Equal(7036, r.SensibleWatt, 6);
        Assert.Equal(2020, r.LatentWatt, 6);
        Assert.Equal(9056, r.TotalBeforeSafetyWatt, 6);
        Assert.Equal(9961.6, r.TotalWatt, 6);
        Assert.Equal(2.8325, r.Tons, 0.0001);
        Assert.Equal(33990.4, r.BtuPerHour, 0.1);
        Assert.Equal(0.7769, r.SensibleHeatRatio, 0.0001);
    }

    [Fact]
    public void Duct_720m3h_at_5ms_over_20m()
    {
        // A = 720/(3600·5) = 0.04 m², D = 225.7 mm, Re = 1.2·5·0.2257/1.81e-5 = 74 810;
        // Swamee–Jain f = 0.25/log10(0.00015/(3.7·0.2257) + 5.74/Re^0.9)² = 0.02186;
        // pv = 15 Pa, friction 0.02186/0.2257·15 = 1.453 Pa/m → 29.06 Pa + 1.5·15 = 51.56 Pa.
        var r = DuctCalculator.Calculate(new DuctInput { AirflowM3H = 720 });

        Assert.Equal(0.04, r.AreaM2, 6);
        Assert.Equal(225.68, r.RoundDiameterMm, 0.01);
        Assert.Equal(74810, r.ReynoldsNumber, 1.0);
        Assert.Equal(0.02186, r.FrictionFactor, 0.00001);
        Assert.Equal(15, r.VelocityPressurePa, 6);
        Assert.Equal(1.453, r.FrictionRatePaPerM, 0.001);
        Assert.Equal(22.5, r.FittingLossPa, 6);
        Assert.Equal(51.56, r.TotalPressureDropPa, 0.01);
    }

    [Fact]
    public void Fan_3600m3h_at_250Pa_takes_a_055kW_motor()
    {
        // Comment example: 250 W air; /0.65 = 384.6 W; ·1.15 = 442.3 W → 0.55 kW; SFP 427.4/1000.
        var r = FanCalculator.Calculate(new FanInput { AirflowM3H = 3600, StaticPressurePa = 250 });

        Assert.Equal(250, r.AirPowerWatt, 6);
        Assert.Equal(384.6, r.PowerWatt, 0.1);
        Assert.Equal(0.4274, r.MotorInputKw, 0.0001);
        Assert.Equal(0.4423, r.RequiredMotorKw, 0.0001);
        Assert.True(r.MotorFound);
        Assert.Equal(0.55, r.RecommendedMotorKw);
        Assert.Equal(0.427, r.SpecificFanPowerWPerLs, 0.001);
    }

    [Fact]
    public void HeatLoss_fabric_580W_infiltration_330W_ventilation_330W_plus_10pct()
    {
        // (0.3·50 + 1.4·10)·20 = 580 W; infiltration 0.33·0.5·100·20 = 330 W; ventilation 0.33·50·20 = 330 W;
        // 1240·1.1 = 1364 W.
        var r = HeatLossCalculator.Calculate(new HeatLossInput
        {
            EnvelopeAreaM2 = 50, EnvelopeU = 0.3, GlassAreaM2 = 10, GlassU = 1.4, DeltaT = 20,
            RoomVolumeM3 = 100, VentilationM3H = 50
        });

        Assert.Equal(580, r.FabricWatt, 6);
        Assert.Equal(330, r.InfiltrationWatt, 6);
        Assert.Equal(330, r.VentilationWatt, 6);
        Assert.Equal(1240, r.TotalBeforeSafetyWatt, 6);
        Assert.Equal(1364, r.Watt, 6);
        Assert.Equal(1.364, r.Kw, 6);
        Assert.Equal(4654.16, r.BtuPerHour, 0.01);
    }

    [Fact]
    public void Pipe_1Ls_water_at_1ms_over_50m()
    {
        // Comment example: D = √(0.004/π) = 35.68 mm; Re = 1000·1·0.03568/0.0013 = 27 448;
        // f = 0.02714; pv = 500 Pa; 0.02714/0.03568·500·50 = 19 012 Pa + 5·500 = 21 512 Pa = 2.193 m.
        var r = PipeCalculator.Calculate(new PipeInput { FlowLs = 1, VelocityMs = 1 });

        Assert.Equal(35.68, r.DiameterMm, 0.01);
        Assert.Equal(27448, r.ReynoldsNumber, 1.0);
        Assert.Equal(0.02714, r.FrictionFactor, 0.00001);
        Assert.Equal(500, r.VelocityPressurePa, 6);
        Assert.Equal(2500, r.FittingLossPa, 6);
        Assert.Equal(21512, r.TotalPressureDropPa, 1.0);
        Assert.Equal(2.193, r.HeadLossM, 0.001);
    }

    [Fact]
    public void Pump_36m3h_at_10m_takes_a_22kW_motor_with_npsh_to_spare()
    {
        // 1000·9.81·0.01·10 = 981 W; /0.7 = 1401.4 W; /0.9 = 1557.1 W; ·1.15 = 1611.6 W → 2.2 kW.
        // NPSHa = 10.33 − 0.25 + 2 − 1 = 11.08 m; margin over 3 m = 8.08 m.
        var r = PumpCalculator.Calculate(new PumpInput
        { FlowM3H = 36, HeadM = 10, StaticSuctionM = 2, SuctionLossM = 1, NpshRequiredM = 3 });

        Assert.Equal(981, r.HydraulicPowerW, 6);
        Assert.Equal(1.4014, r.ShaftPowerKw, 0.0001);
        Assert.Equal(1.5571, r.MotorInputKw, 0.0001);
        Assert.Equal(1.6116, r.RequiredMotorKw, 0.0001);
        Assert.True(r.MotorFound);
        Assert.Equal(2.2, r.RecommendedMotorKw);
        Assert.Equal(11.08, r.NpshAvailableM, 6);
        Assert.Equal(8.08, r.NpshMarginM!.Value, 6);
        Assert.True(r.NpshOk);
    }
}
