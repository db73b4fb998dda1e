using System.Diagnostics;
using JalsaVo.Calc;
using JalsaVo.History;
using JalsaVo.Models.Calc;
using JalsaVo.Projects;
using JalsaVo.Reporting;

namespace JalsaVo.Tests;

/// The PDF reports, written through the program's own report code and read back with pdftotext.
public class ReportTests
{
    /// A run of a tool on its defaults, with the rows CalculatorPage keeps of it.
    private static (CalcSpec Spec, List<CalcReportRow> Inputs, CalcOutcome Outcome) Run(string id)
    {
        var spec = CalcRegistry.Get(id)!;
        var outcome = CalcRegistryTests.Run(id);
        var inputs = spec.Fields.Select(f => new CalcReportRow(f.Label,
            f.Kind == FieldKind.Choice ? f.Choices![f.DefaultChoice] : f.Default.ToString("0.####"))).ToList();
        return (spec, inputs, outcome);
    }

    /// The text of each page of a PDF.
    private static string[] Pages(string pdf)
    {
        var txt = pdf + ".txt";
        using (var p = Process.Start("pdftotext", $"-layout \"{pdf}\" \"{txt}\"")) p.WaitForExit();
        return File.ReadAllText(txt).Split('\f').Where(p => p.Trim().Length > 0).ToArray();
    }

    private static string NewPdf() => Path.Combine(TestEnv.DataRoot, Guid.NewGuid().ToString("N") + ".pdf");

    [Fact]
    public void CalcReport_prints_the_inputs_results_steps_and_assumptions_with_page_numbers()
    {
        var (spec, inputs, outcome) = Run("cable-sizing");
        var path = NewPdf();
        CalcReport.Generate(path, new CalcReportData
        {
            Title = spec.Title, Subtitle = spec.Subtitle, Reference = spec.Reference, Inputs = inputs,
            Results = outcome.Rows.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
            Steps = outcome.Steps.Select(s => new CalcReportStep(s.Label, s.Expression)).ToList(),
            Assumptions = spec.Assumptions.ToList(), Standards = spec.Standards.ToList(),
        });

        var pages = Pages(path);
        var all = string.Join("\n", pages);
        Assert.Contains(spec.Title, all);
        Assert.Contains(inputs[^1].Label, all);
        Assert.Contains(outcome.Rows.First(r => r.Emphasize).Value, all);
        Assert.Contains(outcome.Steps[0].Label, all);
        Assert.Contains(spec.Assumptions[0][..20], all);
        for (var i = 0; i < pages.Length; i++)
            Assert.Contains($"Page {i + 1} / {pages.Length}", pages[i]);
    }

    [Fact]
    public void ProjectReport_has_a_cover_contents_and_one_section_per_calculation()
    {
        var project = new Project { Name = "Villa Dokki", Client = "ACME", Location = "Giza" };
        foreach (var id in new[] { "voltage-drop", "pump" })
        {
            var (spec, inputs, outcome) = Run(id);
            project.Calcs.Add(new ProjectCalc
            {
                CalcId = id, Title = spec.Title, Subtitle = spec.Subtitle,
                Inputs = inputs.Select(r => new HistRow { Label = r.Label, Value = r.Value }).ToList(),
                Results = outcome.Rows.Select(r => new HistRow { Label = r.Label, Value = r.Value, Emphasize = r.Emphasize }).ToList(),
                Steps = outcome.Steps.Select(s => new HistRow { Label = s.Label, Value = s.Expression }).ToList(),
                Assumptions = spec.Assumptions.ToList(),
            });
        }
        var path = NewPdf();
        ProjectReport.Generate(path, project);

        var pages = Pages(path);
        Assert.Contains("Engineering Calculation Report", pages[0]);
        Assert.Contains("Villa Dokki", pages[0]);
        Assert.DoesNotContain("Page 1", pages[0]);
        Assert.Contains("Contents", pages[1]);
        Assert.Contains(project.Calcs[1].Highlight, pages[1]);
        Assert.Contains($"Page 2 / {pages.Length}", pages[1]);
        var voltage = Array.FindIndex(pages, p => p.Contains("Voltage Drop") && !p.Contains("Contents"));
        var pump = Array.FindIndex(pages, p => p.Contains("Pump Sizing") && !p.Contains("Contents"));
        Assert.True(voltage == 2 && pump > voltage, $"sections at pages {voltage + 1} and {pump + 1}");
        Assert.Contains($"Page {pump + 1} / {pages.Length}", pages[pump]);
        Assert.Contains(project.Calcs[1].Steps[0].Label, pages[pump]);
    }
}
