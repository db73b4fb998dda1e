namespace JalsaVo.Calculations.Electrical;

/// <summary>Conductor material.</summary>
public enum ConductorMaterial { Copper, Aluminum }

/// <summary>Insulation type.</summary>
public enum Insulation { Pvc, Xlpe }

/// <summary>Which condition governs the final cable size.</summary>
public enum CableGoverning { Ampacity, VoltageDrop, ShortCircuit }
