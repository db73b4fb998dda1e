/*
 * Sizes a pipe for a flow rate at a chosen velocity and estimates its pressure drop. Calculate
 * derives cross-section area and round diameter, the Reynolds number and a friction factor. It
 * then applies Darcy–Weisbach for straight-run loss and adds K-factor fitting losses, then
 * expresses the total as head of the same fluid.
 */
using System;

namespace JalsaVo.Calculations.Mechanical;

public sealed record PipeResult
{
    public double AreaM2 { get; init; }
    public double DiameterMm { get; init; }
    public double ReynoldsNumber { get; init; }
    public double FrictionFactor { get; init; }
    public double VelocityPressurePa { get; init; }
    public double FrictionRatePaPerM { get; init; }
    public double StraightLossPa { get; init; }
    public double FittingLossPa { get; init; }
    public double TotalPressureDropPa { get; init; }
    public double HeadLossM { get; init; }
}

public static class PipeCalculator
{
    private const double Gravity = 9.81;

    public static PipeResult Calculate(PipeInput input)
    {
        if (input.FlowLs <= 0) throw new ArgumentException("Flow rate must be greater than zero.", nameof(input));
        if (input.VelocityMs <= 0) throw new ArgumentException("Velocity must be greater than zero.", nameof(input));
        if (input.LengthM < 0) throw new ArgumentException("Length cannot be negative.", nameof(input));
        if (input.RoughnessMm < 0) throw new ArgumentException("Roughness cannot be negative.", nameof(input));
        if (input.FittingsK < 0) throw new ArgumentException("Fittings K cannot be negative.", nameof(input));
        if (input.FluidDensity <= 0) throw new ArgumentException("Fluid density must be greater than zero.", nameof(input));
        if (input.ViscosityPaS <= 0) throw new ArgumentException("Viscosity must be greater than zero.", nameof(input));

        double v = input.VelocityMs;
        double rho = input.FluidDensity;
        // l/s divided by 1000 gives m³/s, and dividing by velocity gives area; 1 l/s at 1 m/s
        // gives 0.001 m² and a diameter of about 35.7 mm.
        double area = input.FlowLs / 1000.0 / v;
        double d = Math.Sqrt(4 * area / Math.PI);
        double eps = input.RoughnessMm / 1000.0;

        // For water (1000 kg/m³, 0.001 Pa·s) at 1 m/s in that 35.7 mm pipe, Re is about 35,700, so
        // the turbulent branch is used.
        double re = rho * v * d / input.ViscosityPaS;
        double f = FrictionFactor(re, eps, d);

        double dynPressure = rho * v * v / 2.0;
        // Darcy–Weisbach per metre: f/d times the velocity pressure ρv²/2 gives Pa per metre of
        // pipe.
        double ratePerM = f * (1.0 / d) * dynPressure;

        // A length of zero is allowed, leaving only fitting losses in the total.
        double straightLoss = ratePerM * input.LengthM;
        double fittingLoss = input.FittingsK * dynPressure;
        double totalLoss = straightLoss + fittingLoss;

        // Dividing pressure by ρg converts pascals to metres of the flowing fluid.
        double headLossM = totalLoss / (rho * Gravity);

        return new PipeResult
        {
            AreaM2 = area,
            DiameterMm = d * 1000.0,
            ReynoldsNumber = re,
            FrictionFactor = f,
            VelocityPressurePa = dynPressure,
            FrictionRatePaPerM = ratePerM,
            StraightLossPa = straightLoss,
            FittingLossPa = fittingLoss,
            TotalPressureDropPa = totalLoss,
            HeadLossM = headLossM
        };
    }

    /// <summary>
    /// Below Re 2300 the laminar value 64/Re is used, with Re clamped to at least 1. Otherwise the
    /// Swamee–Jain explicit approximation to Colebrook is used, with roughness and diameter both in
    /// metres.
    /// </summary>
    private static double FrictionFactor(double re, double eps, double d)
    {
        if (re < 2300) return 64.0 / Math.Max(re, 1);
        double val = Math.Log10(eps / (3.7 * d) + 5.74 / Math.Pow(re, 0.9));
        return 0.25 / (val * val);
    }
}
