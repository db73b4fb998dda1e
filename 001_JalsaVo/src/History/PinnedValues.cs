/*
 * Keeps values pinned from tool results in a static list that is loaded lazily from a JSON file in
 * the user's application data folder. All() reads the file only once, and a missing, unreadable or
 * unparsable file gives an empty list. Pin, Remove and Clear change that cached list and then
 * rewrite the whole file, ignoring write errors. OfType filters the list by quantity for a
 * receiving input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using JalsaVo.Models.Calc;

namespace JalsaVo.History;

/// <summary>A value pinned from a tool's result so it can be fed into another tool.</summary>
public sealed class PinnedValue
{
    public string Name { get; set; } = "";
    public double RawValue { get; set; }
    public string Unit { get; set; } = "";
    public Quantity Quantity { get; set; }
    public string SourceTool { get; set; } = "";
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>
    /// Rounds to at most two decimals and drops trailing zeros, so 3.14159 with unit "m" shows
    /// "3.14 m" and 2.5 with no unit shows "2.5".
    /// </summary>
    public string Display =>
        string.IsNullOrEmpty(Unit)
            ? RawValue.ToString("0.##")
            : RawValue.ToString("0.##") + " " + Unit;
}

/// <summary>
/// Pinned values, persisted to <c>%APPDATA%\PRIRONOR JalsaVo\pinned.json</c> (capped at 60).
/// </summary>
public static class PinnedValues
{
    private const int MaxEntries = 60;

    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PRIRONOR JalsaVo");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "pinned.json");
        }
    }

    private static List<PinnedValue>? _cache;

    public static List<PinnedValue> All()
    {
        if (_cache is not null) return _cache;
        try
        {
            _cache = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<List<PinnedValue>>(File.ReadAllText(FilePath)) ?? []
                : [];
        }
        catch { _cache = []; }
        return _cache;
    }

    public static IReadOnlyList<PinnedValue> OfType(Quantity q)
    {
        // A None quantity matches nothing, so no pinned value is offered.
        if (q == Quantity.None) return Array.Empty<PinnedValue>();
        return All().Where(p => p.Quantity == q).ToList();
    }

    public static void Pin(PinnedValue value)
    {
        var list = All();
        // Pinning again with the same source tool, name and quantity replaces the older entry
        // instead of duplicating it.
        list.RemoveAll(p => p.SourceTool == value.SourceTool && p.Name == value.Name && p.Quantity == value.Quantity);
        list.Insert(0, value);
        // New entries go in at index 0, so trimming past 60 drops the oldest.
        if (list.Count > MaxEntries) list.RemoveRange(MaxEntries, list.Count - MaxEntries);
        Save();
    }

    public static void Remove(PinnedValue value)
    {
        // PinnedValue does not override Equals, so this removes by reference and needs an object
        // taken from All().
        All().Remove(value);
        Save();
    }

    public static void Clear()
    {
        _cache = [];
        Save();
    }

    private static void Save()
    {
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(_cache ?? [], Opts)); }
        catch { /* best-effort */ }
    }
}
