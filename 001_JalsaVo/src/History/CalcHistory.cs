using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalsaVo.History;

/// <summary>One row inside a history entry: a labelled key→value, optionally emphasised
/// (the result rows). These mirror the canvas <c>Kv</c> rows used by every tool.</summary>
public sealed class HistRow
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
    public bool Emphasize { get; set; }
}

/// <summary>
/// One archived tool run — the rows <c>CalculatorPage</c> showed for it. Persisting this,
/// rather than a bare key/value pair, is what makes "load result" lossless: reopening a record
/// shows the full results, steps and assumptions exactly as the calculator page did.
/// </summary>
public sealed class HistoryEntry
{
    public string CalcId { get; set; } = "";
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string? Reference { get; set; } = "";
    public DateTime Timestamp { get; set; } = DateTime.Now;

    /// <summary>The inputs as shown on the page — label / formatted-value rows.</summary>
    public List<HistRow> Inputs { get; set; } = [];
    /// <summary>The results as shown — all rows, with the governing value(s) emphasised.</summary>
    public List<HistRow> Results { get; set; } = [];

    /// <summary>Optional longer structured result (the calculation steps).
    /// Stored as pre-built rows so any tool can feed it without a typed payload.</summary>
    public List<HistRow> Steps { get; set; } = [];

    public List<string> Assumptions { get; set; } = [];
    public List<string> Standards { get; set; } = [];

    public string? StatusTitle { get; set; }
    public string? StatusMessage { get; set; }

    /// <summary>Short display line for the list — the first emphasised result, else the
    /// first result row. Derived (not stored) so old entries gain it for free.</summary>
    public string Highlight =>
        Results.FirstOrDefault(r => r.Emphasize)?.Value
        ?? Results.FirstOrDefault()?.Value
        ?? "";
}

/// <summary>
/// History of calculations, persisted to
/// <c>%APPDATA%\PRIRONOR JalsaVo\history.json</c> (capped at 200). A history row re-opens its
/// full result record, never just a number — a stored key/value can't be reloaded after a
/// restart, so the result object itself is what gets persisted.
/// </summary>
public static class CalcHistory
{
    private const int MaxEntries = 200;

    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PRIRONOR JalsaVo");
            // Creates the folder on every access so the first write after install does not fail on
            // a missing directory.
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "history.json");
        }
    }

    private static List<HistoryEntry>? _cache;

    /// <summary>
    /// Reads the file once and then serves the same list instance; callers that change it change
    /// the cache that Save writes.
    /// </summary>
    public static List<HistoryEntry> All()
    {
        if (_cache is not null) return _cache;
        try
        {
            // A missing, unreadable or malformed file yields an empty history rather than an
            // error, and the next Save overwrites it.
            _cache = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<List<HistoryEntry>>(File.ReadAllText(FilePath)) ?? []
                : [];
        }
        catch { _cache = []; }
        return _cache;
    }

    public static void Add(HistoryEntry entry)
    {
        var list = All();
        // Newest first, so trimming from the tail drops the oldest runs; with 201 entries,
        // RemoveRange(200, 1) removes the last one.
        list.Insert(0, entry);
        if (list.Count > MaxEntries) list.RemoveRange(MaxEntries, list.Count - MaxEntries);
        Save();
    }

    public static void Clear()
    {
        // Replacing the cache instead of clearing it leaves any list a caller already holds
        // unchanged.
        _cache = [];
        Save();
    }

    private static void Save()
    {
        // A failed write is swallowed, so memory and disk can differ until the next successful
        // Save.
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(_cache ?? [], Opts)); }
        catch { /* best-effort */ }
    }
}
