using System;
using System.Collections.Generic;

namespace JalsaVo.Reporting;

/// <summary>One labelled value of a report; results that govern are emphasised.</summary>
public sealed record CalcReportRow(string Label, string Value, bool Emphasize = false);

/// <summary>One step of the working: a label and its "lhs = rhs unit" expression.</summary>
public sealed record CalcReportStep(string Label, string Expression);

/// <summary>What <see cref="CalcReport"/> prints of one calculation.</summary>
public sealed class CalcReportData
{
    public string Title { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string? Reference { get; init; }
    public List<CalcReportRow> Inputs { get; init; } = [];
    public List<CalcReportRow> Results { get; init; } = [];
    public List<CalcReportStep> Steps { get; init; } = [];
    public List<string> Assumptions { get; init; } = [];
    public List<string> Standards { get; init; } = [];
    public string? StatusTitle { get; init; }
    public string? StatusMessage { get; init; }
    public DateTime GeneratedAt { get; init; } = DateTime.Now;
}
