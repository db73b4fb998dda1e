using System.Collections.Generic;
using System.Linq;
using JalsaVo.Models.Calc;

namespace JalsaVo.Calc;

/// <summary>
/// Turns a tile's <c>CalcId</c> into the <see cref="CalcSpec"/> the calculator page builds its form
/// from. The specs live in CalcRegistry.Electrical.cs and CalcRegistry.Mechanical.cs; each one is
/// data plus one Compute that calls the library's calculator.
/// </summary>
public static partial class CalcRegistry
{
    // Built from methods, not from fields of the other partial files, whose initialisation order
    // would depend on the order the files are compiled in.
    private static readonly Dictionary<string, CalcSpec> Specs =
        Electrical().Concat(Mechanical()).ToDictionary();

    /// <summary>Every spec by id, electrical tools first, in tile order.</summary>
    public static IReadOnlyDictionary<string, CalcSpec> All() => Specs;

    /// <summary>The spec for an id, or null when no tool has that id.</summary>
    public static CalcSpec? Get(string id) => Specs.GetValueOrDefault(id);
}
