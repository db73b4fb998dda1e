namespace JalsaVo.Calculations.Electrical;

/// <summary>
/// Inputs for a NEC 220.40 “Standard Method” feeder/service demand calculation.
/// </summary>
public sealed record LoadCalcInput
{
    /// <summary>kW of fixed non-motor lighting load.</summary>
    public double LightingKw { get; init; }

    /// <summary>Lighting demand factor.</summary>
    public double LightingDemand { get; init; } = 1.0;

    /// <summary>kW of receptacle (general) load.</summary>
    public double ReceptacleKw { get; init; }

    /// <summary>Receptacle demand factor.</summary>
    public double ReceptacleDemand { get; init; } = 0.7;

    /// <summary>kW of fixed HVAC load.</summary>
    public double HvacKw { get; init; }

    /// <summary>HVAC demand factor.</summary>
    public double HvacDemand { get; init; } = 1.0;

    /// <summary>kW of motor load.</summary>
    public double MotorKw { get; init; }

    /// <summary>Motor demand factor.</summary>
    public double MotorDemand { get; init; } = 0.8;

    /// <summary>kW of the single largest motor (25 % uplift rule).</summary>
    public double LargestMotorKw { get; init; }

    /// <summary>kW of any “other” specialty load (ovens, dryers, water heaters, …).</summary>
    public double OtherKw { get; init; }

    /// <summary>“Other” demand factor.</summary>
    public double OtherDemand { get; init; } = 1.0;

    /// <summary>Power factor of the connected loads.</summary>
    public double PowerFactor { get; init; } = 0.85;

    /// <summary>System line-to-line (three-phase) or line-to-neutral voltage in volts.</summary>
    public double VoltageV { get; init; } = 400.0;

    /// <summary>True = three-phase (√3 factor), false = single-phase.</summary>
    public bool ThreePhase { get; init; } = true;

    /// <summary>Spare margin in percent (e.g. 25).</summary>
    public double SparePercent { get; init; } = 25.0;
}

/// <summary>
/// Result of the NEC 220.40 load calculation.
/// </summary>
public sealed record LoadCalcResult
{
    /// <summary>Total connected load in kW.</summary>
    public double TotalConnectedKw { get; init; }

    /// <summary>Demand-adjusted lighting.</summary>
    public double LightingDemandKw { get; init; }

    /// <summary>Demand-adjusted receptacle.</summary>
    public double ReceptacleDemandKw { get; init; }

    /// <summary>Demand-adjusted HVAC.</summary>
    public double HvacDemandKw { get; init; }

    /// <summary>Demand-adjusted motor (excluding 25 % uplift).</summary>
    public double MotorDemandKw { get; init; }

    /// <summary>Demand-adjusted other.</summary>
    public double OtherDemandKw { get; init; }

    /// <summary>25 % of the largest motor.</summary>
    public double LargestMotorUpliftKw { get; init; }

    /// <summary>sum of all demand-adjusted loads (kW).</summary>
    public double MaxDemandKw { get; init; }

    /// <summary>Overall diversity factor = max-demand / connected.</summary>
    public double OverallDiversity { get; init; }

    /// <summary>Apparent power kva.</summary>
    public double ApparentKva { get; init; }

    /// <summary>Full-load current (A).</summary>
    public double CurrentA { get; init; }

    /// <summary>Design current with spare (A).</summary>
    public double DesignCurrentA { get; init; }

    /// <summary>Recommended overcurrent protection (A) from standard set.</summary>
    public double RecommendedMainA { get; init; }

    /// <summary>True if a suitable breaker was found.</summary>
    public bool Found { get; init; }
}

/// <summary>
/// Pure calculation engine for NEC 220.40 demand loading.
/// </summary>
public static class LoadCalculator
{
    /// <summary>
    /// Computes the demand-adjusted load and protection per NEC 220.40.
    /// </summary>
    /// <param name="input">Connected loads and parameters.</param>
    /// <returns>Detailed result.</returns>
    public static LoadCalcResult Calculate(LoadCalcInput input)
    {
        if (input.LightingKw < 0 || input.ReceptacleKw < 0 || input.HvacKw < 0 ||
            input.MotorKw < 0 || input.OtherKw < 0)
            throw new ArgumentException("Connected loads cannot be negative.", nameof(input));

        // LargestMotorKw is not checked against MotorKw, so a value larger than the motor total is
        // accepted.
        if (input.LargestMotorKw < 0)
            throw new ArgumentException("Largest motor cannot be negative.", nameof(input));

        // Each factor is checked separately so the error names the load group at fault.
        CheckDemand(input.LightingDemand, "Lighting");
        CheckDemand(input.ReceptacleDemand, "Receptacle");
        CheckDemand(input.HvacDemand, "HVAC");
        CheckDemand(input.MotorDemand, "Motor");
        CheckDemand(input.OtherDemand, "Other");

        // Zero is rejected because kVA divides by the power factor; 1 is allowed, so kVA may equal
        // kW.
        if (input.PowerFactor is <= 0 or > 1)
            throw new ArgumentException("Power factor must be between 0 and 1.", nameof(input));

        if (input.VoltageV <= 0)
            throw new ArgumentException("Voltage must be greater than zero.", nameof(input));

        // There is no upper limit on spare; 25 % turns 100 A into a 125 A design current.
        if (input.SparePercent < 0)
            throw new ArgumentException("Spare cannot be negative.", nameof(input));

        // LargestMotorKw is left out of the connected total, since it is already part of MotorKw;
        // adding it would double-count it.
        double total = input.LightingKw + input.ReceptacleKw + input.HvacKw + input.MotorKw + input.OtherKw;
        // This guard keeps OverallDiversity (maxDemandKw / total) from dividing by zero.
        if (total <= 0)
            throw new ArgumentException("Total connected load must be greater than zero.", nameof(input));

        double lightingDemandKw = input.LightingKw * input.LightingDemand;
        double receptacleDemandKw = input.ReceptacleKw * input.ReceptacleDemand;
        double hvacDemandKw = input.HvacKw * input.HvacDemand;
        double motorDemandKw = input.MotorKw * input.MotorDemand;
        double otherDemandKw = input.OtherKw * input.OtherDemand;

        // NEC 220.40: the single largest motor is increased by 25 % of itself.
        double uplift = 0.25 * input.LargestMotorKw;

        // Maximum demand adds the uplift on top of the motor demand, so the largest motor also
        // counts within MotorKw. Example: 10 kW lighting, 20 kW motors at 0.8 and a 5 kW largest
        // motor give 10 + 16 + 1.25 = 27.25 kW.
        double maxDemandKw = lightingDemandKw + receptacleDemandKw + hvacDemandKw +
                             motorDemandKw + otherDemandKw + uplift;

        // Apparent power
        double kva = maxDemandKw / input.PowerFactor;

        // Current
        double effectiveVoltageV = input.ThreePhase ? Math.Sqrt(3) * input.VoltageV : input.VoltageV;
        // Volts divide kVA × 1000 straight to amps; three-phase uses √3 × line-to-line voltage.
        // Example: 100 kVA at 400 V three-phase is 100000 / 692.8 ≈ 144.3 A.
        double current = kva * 1000.0 / effectiveVoltageV;

        // apply spare margin
        double design = current * (1 + (input.SparePercent / 100));

        // If the design current exceeds 2500 A, no size matches; the result then carries 0 A with
        // Found false, so callers must check Found before using RecommendedMainA.
        double recommended = 0;
        bool found = false;

        // StandardBreakers is in ascending order, so the first size at or above the design current
        // is the smallest that fits. Reordering the array would break this.
        foreach (double size in StandardBreakers)
        {
            // A size exactly equal to the design current is accepted. Example: 100 A design
            // current picks 100 A, not 125 A.
            if (size >= design)
            {
                recommended = size;
                found = true;
                break;
            }
        }

        return new LoadCalcResult
        {
            TotalConnectedKw = total,
            LightingDemandKw = lightingDemandKw,
            ReceptacleDemandKw = receptacleDemandKw,
            HvacDemandKw = hvacDemandKw,
            MotorDemandKw = motorDemandKw,
            OtherDemandKw = otherDemandKw,
            LargestMotorUpliftKw = uplift,
            MaxDemandKw = maxDemandKw,
            OverallDiversity = maxDemandKw / total,
            ApparentKva = kva,
            CurrentA = current,
            DesignCurrentA = design,
            RecommendedMainA = recommended,
            Found = found
        };
    }

    /// <summary>
    /// The range check for demand factors is shared by all load groups.
    /// </summary>
    private static void CheckDemand(double df, string name)
    {
        // Zero is rejected and 1 is allowed, so every demand factor lies in (0, 1]. The message
        // does not give a parameter name, unlike the other checks.
        if (df is <= 0 or > 1)
            throw new ArgumentException($"{name} demand factor must be between 0 and 1.");
    }

    // preferred standard breakers (A)
    private static readonly double[] StandardBreakers = { 16.0, 20, 25, 32, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500 };
}
