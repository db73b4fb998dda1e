using System.Collections.Generic;
using System.Linq;
using JalsaVo.Models.Calc;

namespace JalsaVo.Calc;

public sealed record LinkTarget(string CalcId, string ToolTitle, string FieldKey, string FieldLabel, Quantity Quantity);

/// <summary>
/// Carries a source value from one tool to another. <c>Id</c> is the target tool, <c>FieldKey</c>
/// is the receiving input (or its section), <c>Value</c> is a convenience scalar, <c>Numbers</c>
/// carries a full parameter set and <c>SourceNote</c> is shown back on the receiving tool.
/// </summary>
public sealed class CalcNavArg
{
    public required string Id { get; init; }
    public string? FieldKey { get; init; }
    public double Value { get; init; }
    public string? SourceNote { get; init; }
    public IReadOnlyDictionary<string, double>? Numbers { get; init; }
    public IReadOnlyDictionary<string, int>? Choices { get; init; }

    /// <summary>
    /// Project identity for file-level marker sync. Set when the calculation was opened
    /// from a project row, so a write back to the marker can locate the right file. Null for
    /// file-opens and tool-to-tool links.
    /// </summary>
    public string? ProjectId { get; init; }

    public string? ProjectCalcEntryId { get; init; }
}

public static class CalcLinks
{
    /// <summary>Every tool with an input that accepts a quantity of this type,
    /// excluding the source itself.</summary>
    public static IReadOnlyList<LinkTarget> TargetsFor(Quantity q, string? excludeId = null)
    {
        var list = new List<LinkTarget>();
        // An untyped value has no targets.
        if (q == Quantity.None) return list;
        foreach (var (id, spec) in CalcRegistry.All())
        {
            // Skips the source tool so a value is never offered back to the tool that produced it;
            // a null excludeId skips nothing.
            if (id == excludeId) continue;
            // One target per accepting field, so a tool with two matching inputs shows up twice,
            // once for each field key.
            foreach (var f in spec.Fields)
                if (f.Accepts == q)
                    list.Add(new LinkTarget(id, spec.Title, f.Key, f.Label, q));
        }
        return list;
    }
}
