using System;
using System.Collections.Generic;
using System.Linq;
using JalsaVo.History;

namespace JalsaVo.Projects;

/// <summary>A named job (client, location, notes) that groups saved calculations.</summary>
public sealed class Project
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public string Client { get; set; } = "";
    public string Location { get; set; } = "";
    public string Notes { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public List<ProjectCalc> Calcs { get; set; } = [];
}

/// <summary>
/// One calculation saved in a project: what a <see cref="HistoryEntry"/> keeps of a run, plus its
/// own id (so a re-opened run updates this entry in place) and the time it was last saved.
/// </summary>
public sealed class ProjectCalc
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public DateTime SavedAt { get; set; } = DateTime.Now;
    public string CalcId { get; set; } = "";
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public string? Reference { get; set; } = "";
    public List<HistRow> Inputs { get; set; } = [];
    public List<HistRow> Results { get; set; } = [];
    public List<HistRow> Steps { get; set; } = [];
    public List<string> Assumptions { get; set; } = [];
    public List<string> Standards { get; set; } = [];
    public string? StatusTitle { get; set; }
    public string? StatusMessage { get; set; }

    /// <summary>The first emphasised result, else the first result row, as for history entries.</summary>
    public string Highlight =>
        Results.FirstOrDefault(r => r.Emphasize)?.Value
        ?? Results.FirstOrDefault()?.Value
        ?? "";
}
