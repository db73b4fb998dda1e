using System;

namespace JalsaVo.Calculations.Electrical;

/// <summary>Resultado de um dimensionamento de banco de capacitores por patamares.</summary>
public sealed record PfcResult
{
    public double RequiredKvar { get; init; }            // necessidade teórica
    public double ReactiveBeforeKvar { get; init; }      // Q₁
    public double ReactiveAfterKvar { get; init; }       // Q₂
    public double ApparentBeforeKva { get; init; }       // S₁
    public double ApparentAfterKva { get; init; }        // S₂
    public double ApparentReleasedKva { get; init; }     // S₁ − S₂
    public double CurrentBeforeA { get; init; }          // trifásicas; 0 se tensão não informada
    public double CurrentAfterA { get; init; }
    public double CurrentReductionPercent { get; init; } // (I₁−I₂)/I₁, em % (0–100)
    public int Steps { get; init; }
    public double InstalledKvar { get; init; }           // banco instalado (= requerido quando sem patamares)
    public double ResultingPf { get; init; }             // o PF que o banco instalado gera
    public bool OverCorrected { get; init; }             // o instalado ultrapassa o ponto unitário
}

/// <summary>
/// Correção do fator de potência: dimensionamento do banco de capacitores,
/// com arredondamento para patamares comerciais. Triângulo de potências puro.
/// </summary>
public static class PowerFactorCorrectionCalculator
{
    /// <summary>
    /// Requires 0 &lt; CurrentPf &lt; TargetPf ≤ 1 and a positive kW, so the theoretical need is
    /// always positive and at least one step is always installed. Example: 100 kW from 0.80 to 0.95
    /// gives Q₁ = 75, Q₂ ≈ 32.87 and a need of ≈ 42.13 kvar.
    /// </summary>
    public static PfcResult Calculate(PfcInput input)
    {
        if (input.ActivePowerKw <= 0)
            throw new ArgumentException("Active power must be greater than zero.", nameof(input));
        if (input.CurrentPf is <= 0 or > 1)
            throw new ArgumentException("Current power factor must be between 0 and 1.", nameof(input));
        if (input.TargetPf is <= 0 or > 1)
            throw new ArgumentException("Target power factor must be between 0 and 1.", nameof(input));
        // A target equal to the current PF is rejected too, because a zero need would produce zero
        // steps.
        if (input.TargetPf <= input.CurrentPf)
            throw new ArgumentException("Target power factor must be higher than the current one.", nameof(input));

        double p = input.ActivePowerKw;
        // tan(acos(pf)) is Q/P. For pf 0.80 it is 0.75, and for pf 0.95 it is ≈ 0.3287.
        double tanCurrent = Math.Tan(Math.Acos(input.CurrentPf));
        double tanTarget = Math.Tan(Math.Acos(input.TargetPf));

        double q1 = p * tanCurrent;                                  // reativa antes
        double q2 = p * tanTarget;                                   // reativa depois
        double required = q1 - q2;                                   // necessidade teórica

        // Apparent power comes from P/pf. For 100 kW at 0.80 this is 125 kVA.
        double s1 = p / input.CurrentPf;
        double s2 = p / input.TargetPf;

        double i1 = 0, i2 = 0, reduction = 0;
        // Without a voltage the currents and their reduction stay 0. Because s1 > 0, i1 is never
        // zero inside this block.
        if (input.LineVoltageV > 0)
        {
            double divisor = Math.Sqrt(3.0) * input.LineVoltageV;
            i1 = s1 * 1000.0 / divisor;
            i2 = s2 * 1000.0 / divisor;
            // The voltage cancels out, so the reduction equals 1 − CurrentPf/TargetPf. From 0.80
            // to 0.95 it is ≈ 15.8 %.
            reduction = (i1 - i2) / i1 * 100.0;
        }

        int steps = 0;
        double installed = required;
        double resultingPf = input.TargetPf;
        bool overCorrected = false;

        if (input.StepKvar > 0)
        {
            // Rounding up means the bank never falls below the need. A need of 42.13 kvar with 10
            // kvar steps gives 5 steps and 50 kvar.
            steps = (int)Math.Ceiling(required / input.StepKvar);
            installed = steps * input.StepKvar;
            // This value becomes negative when the bank exceeds Q₁. Squaring it below then gives a
            // PF below 1 again, which is a leading PF.
            double q2Real = q1 - installed;
            double sReal = Math.Sqrt(p * p + q2Real * q2Real);
            // Following the example, Q = 25 kvar and S ≈ 103.08 kVA give a resulting PF of ≈
            // 0.970.
            resultingPf = p / sReal;
            // Over-correction is judged against Q₁, the unity point, and not against the target.
            overCorrected = installed > q1;
        }

        return new PfcResult
        {
            RequiredKvar = required,
            ReactiveBeforeKvar = q1,
            ReactiveAfterKvar = q2,
            ApparentBeforeKva = s1,
            ApparentAfterKva = s2,
            ApparentReleasedKva = s1 - s2,
            CurrentBeforeA = i1,
            CurrentAfterA = i2,
            CurrentReductionPercent = reduction,
            Steps = steps,
            InstalledKvar = installed,
            ResultingPf = resultingPf,
            OverCorrected = overCorrected,
        };
    }
}
