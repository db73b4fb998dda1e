using System;

namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Entradas do cálculo simplificado de curso-circuito trifásico na barra secundária de um transformador.
/// Fator de pico k = 1.02 + 0.98·e^(−3·R/X) e contribuição dos motores.
/// </summary>
public sealed record ShortCircuitInput
{
    /// <summary>Potência do transformador (kVA).</summary>
    public double TransformerKva { get; init; }
    /// <summary>Tensão secundária de linha (V) — padrão 400.</summary>
    public double LineVoltageV { get; init; } = 400;
    /// <summary>Impedância própria (%Z) do transformador.</summary>
    public double ImpedancePercent { get; init; }
    /// <summary>Potência de curso-circuito do sistema a montante (MVA) — do fornecimento.</summary>
    public double UpstreamFaultMva { get; init; }
    /// <summary>Relação X/R do transformador — típico 7.</summary>
    public double TransformerXr { get; init; } = 7;
    /// <summary>Carga de motores de indução (kVA) que contribuem na falta; 0 = ignora.</summary>
    public double MotorLoadKva { get; init; }
    /// <summary>Fator de tensão c — 1.05 em condições normais.</summary>
    public double VoltageFactorC { get; init; } = 1.05;
    /// <summary>Poder de interrupção (kA) do dispositivo de proteção — 0 se não informado.</summary>
    public double DeviceBreakingKa { get; init; }
}

/// <summary>
/// Resultado do cálculo de curso-circuito. Correntes em kA (ou A quando dito); impedâncias em ohm.
/// </summary>
public sealed record ShortCircuitResult
{
    /// <summary>Corrente nominal de saída do transformador (A).</summary>
    public double FullLoadCurrentA { get; init; }
    /// <summary>Impedância do transformador (Ω) — referida ao secundário, Zt = %Z·U²/(100·S).</summary>
    public double TransformerImpedanceOhm { get; init; }
    /// <summary>Impedância da rede a montante (Ω) — 0 se não informada.</summary>
    public double SourceImpedanceOhm { get; init; }
    /// <summary>Soma das resistências (Ω).</summary>
    public double ResistanceOhm { get; init; }
    /// <summary>Soma das reatâncias (Ω).</summary>
    public double ReactanceOhm { get; init; }
    /// <summary>Impedância total vista da falta (Ω).</summary>
    public double TotalImpedanceOhm { get; init; }
    /// <summary>Corrente inicial de curto-circuito simétrica Ik'' (kA).</summary>
    public double InitialSymmetricalKa { get; init; }
    /// <summary>Contribuição dos motores (kA) — 0 se não há carga de motores.</summary>
    public double MotorContributionKa { get; init; }
    /// <summary>Fator de pico k — adimensional.</summary>
    public double PeakFactorKappa { get; init; }
    /// <summary>Valor de pico ip (kA) — pior caso da assimetria.</summary>
    public double PeakKa { get; init; }
    /// <summary>Potência de curso-circuito (MVA) — √3·U·Ik''.</summary>
    public double ShortCircuitMva { get; init; }
    /// <summary>Verificação do dispositivo: true se a capacidade de interrupção cobre Ik''; null se não informada.</summary>
    public bool? DeviceAdequate { get; init; }
}

/// <summary>
/// Cálculo simplificado de curso-circuito trifásico na barra secundária de um transformador.
/// O valor de pico (ip) é obtido a partir do fator de pico (k), que cresce com a relação X/R
/// da impedância vista da falta.
/// </summary>
public static class ShortCircuitCalculator
{
    /// <summary>Relação X/R assumida para a impedância da rede a montante.</summary>
    private const double SourceXr = 10.0;
    /// <summary>Reatância subtransiente típica de motores de indução, em pu (base do próprio sistema).</summary>
    private const double MotorSubtransientX = 0.25;
    /// <summary>Fator de pico assumido para a contribuição dos motores.</summary>
    private const double MotorKappa = 1.65;

    public static ShortCircuitResult Calculate(ShortCircuitInput input)
    {
        if (input.TransformerKva <= 0)
            throw new ArgumentException("Transformer rating must be greater than zero.", nameof(input));
        if (input.LineVoltageV <= 0)
            throw new ArgumentException("Voltage must be greater than zero.", nameof(input));
        if (input.ImpedancePercent <= 0)
            throw new ArgumentException("Transformer impedance %Z must be greater than zero.", nameof(input));
        if (input.UpstreamFaultMva < 0)
            throw new ArgumentException("Upstream fault level cannot be negative.", nameof(input));
        if (input.TransformerXr <= 0)
            throw new ArgumentException("Transformer X/R must be greater than zero.", nameof(input));
        if (input.MotorLoadKva < 0)
            throw new ArgumentException("Motor load cannot be negative.", nameof(input));
        if (input.VoltageFactorC <= 0)
            throw new ArgumentException("Voltage factor c must be greater than zero.", nameof(input));

        double u = input.LineVoltageV;
        double sTransformer = input.TransformerKva * 1000.0;
        double c = input.VoltageFactorC;

        // Impedância do transformador referida ao secundário: Zt = %Z · U² / (100 · S)
        double zt = (input.ImpedancePercent / 100.0) * (u * u) / sTransformer;
        double xr = input.TransformerXr;
        // Zt is split by X/R so that R = Z/√(1+X/R²) and X = R·X/R. For 1000 kVA at 400 V with 6 %
        // this gives Zt = 0.0096 Ω, and with X/R 7, Rt ≈ 0.00136 Ω and Xt ≈ 0.00950 Ω.
        double rt = zt / Math.Sqrt(1.0 + xr * xr);
        double xt = zt * xr / Math.Sqrt(1.0 + xr * xr);

        // Impedância da rede a montante: Zf = c · U² / Scurto-circuito
        double zf = 0.0, xf = 0.0, rf = 0.0;
        // An upstream level of 0 adds no source impedance, which treats the supply as infinite and
        // gives the largest fault current.
        if (input.UpstreamFaultMva > 0)
        {
            // The factor c enters this term as well as the current formula below, so the source
            // impedance grows with c.
            zf = (c * u * u) / (input.UpstreamFaultMva * 1e6);
            rf = zf / Math.Sqrt(1.0 + SourceXr * SourceXr);
            xf = zf * SourceXr / Math.Sqrt(1.0 + SourceXr * SourceXr);
        }

        double totalR = rf + rt;
        double totalX = xf + xt;
        double totalZ = Math.Sqrt(totalR * totalR + totalX * totalX);

        // Ik'' = c·U/(√3·Z). The transformer alone in the example gives 1.05·400/(√3·0.0096) ≈
        // 25.3 kA.
        double ikNetworkA = c * u / (Math.Sqrt(3.0) * totalZ);
        // The motor current is their rated current divided by X'' of 0.25 pu. For 200 kVA at 400 V
        // that is ≈ 289 A / 0.25 ≈ 1.15 kA.
        double ikMotorsA = input.MotorLoadKva > 0
            ? (input.MotorLoadKva * 1000.0 / (Math.Sqrt(3.0) * u)) / MotorSubtransientX
            : 0.0;
        double ikTotalA = ikNetworkA + ikMotorsA;

        // Fator de pico: k = 1.02 + 0.98 · e^(−3·R/X). Quando R → 0 a relação X/R tende a ∞
        // e k → 2 (pior caso); guardado explicitamente para evitar divisão por zero.
        double xrTotal = totalR > 0.0 ? totalX / totalR : 1e6;
        // Kappa ranges from 1.02 to 2. The transformer's X/R of 7 with no source gives ≈ 1.02 +
        // 0.98·e^(−0.43) ≈ 1.66.
        double kappa = 1.02 + 0.98 * Math.Exp(-3.0 / xrTotal);

        double ipNetworkA = kappa * Math.Sqrt(2.0) * ikNetworkA;
        // The motors use their own fixed kappa, not the one from the network X/R, and their peak
        // is added to the network peak.
        double ipMotorsA = MotorKappa * Math.Sqrt(2.0) * ikMotorsA;
        double ipTotalA = ipNetworkA + ipMotorsA;

        // The MVA figure includes the motor contribution. Ik'' is in amperes here, and dividing by
        // 1e6 converts VA to MVA.
        double mva = Math.Sqrt(3.0) * u * ikTotalA / 1e6;
        double iFullLoadA = sTransformer / (Math.Sqrt(3.0) * u);

        // The device rating is compared with the symmetrical total Ik'' including motors, not with
        // the peak. A rating of zero or below yields null.
        bool? adequacy = input.DeviceBreakingKa > 0
            ? input.DeviceBreakingKa >= ikTotalA / 1000.0
            : null;

        return new ShortCircuitResult
        {
            FullLoadCurrentA = iFullLoadA,
            TransformerImpedanceOhm = zt,
            SourceImpedanceOhm = zf,
            ResistanceOhm = totalR,
            ReactanceOhm = totalX,
            TotalImpedanceOhm = totalZ,
            InitialSymmetricalKa = ikTotalA / 1000.0,
            MotorContributionKa = ikMotorsA / 1000.0,
            PeakFactorKappa = kappa,
            PeakKa = ipTotalA / 1000.0,
            ShortCircuitMva = mva,
            DeviceAdequate = adequacy,
        };
    }
}
