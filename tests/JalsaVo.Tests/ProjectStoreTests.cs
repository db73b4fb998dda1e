using JalsaVo.Calc;
using JalsaVo.History;
using JalsaVo.Models.Calc;
using JalsaVo.Projects;

namespace JalsaVo.Tests;

public class ProjectStoreTests
{
    private static readonly CalcSpec Spec = CalcRegistry.Get("voltage-drop")!;

    /// <summary>A run saved the way CalculatorPage saves it: inputs as shown, results, steps.</summary>
    private static ProjectCalc Run(int choiceIndex)
    {
        var numbers = Spec.Fields.Where(f => f.Kind != FieldKind.Choice).ToDictionary(f => f.Key, f => f.Default);
        var choices = Spec.Fields.Where(f => f.Kind == FieldKind.Choice).ToDictionary(f => f.Key, _ => choiceIndex);
        var outcome = Spec.Compute(new CalcInputs(numbers, choices));
        return new ProjectCalc
        {
            CalcId = "voltage-drop", Title = Spec.Title, Subtitle = Spec.Subtitle,
            Inputs = Spec.Fields.Select(f => new HistRow
            {
                Label = f.Label,
                Value = f.Kind == FieldKind.Choice ? f.Choices![choiceIndex] : f.Default.ToString("0.####"),
            }).ToList(),
            Results = outcome.Rows.Select(r => new HistRow { Label = r.Label, Value = r.Value, Emphasize = r.Emphasize }).ToList(),
            Steps = outcome.Steps.Select(s => new HistRow { Label = s.Label, Value = s.Expression }).ToList(),
        };
    }

    /// <summary>ProjectPage's rule: saved inputs meet the fields by label, choices by their text.</summary>
    private static CalcInputs Restore(ProjectCalc calc)
    {
        var numbers = new Dictionary<string, double>();
        var choices = new Dictionary<string, int>();
        foreach (var saved in calc.Inputs)
        {
            var field = Spec.Fields.First(f => f.Label == saved.Label);
            if (field.Kind == FieldKind.Choice) choices[field.Key] = Array.IndexOf(field.Choices!, saved.Value);
            else numbers[field.Key] = double.Parse(saved.Value);
        }
        return new CalcInputs(numbers, choices);
    }

    private static void Reload() => TestEnv.Reload(typeof(ProjectStore));

    [Fact]
    public void A_project_keeps_its_runs_across_a_reload_and_updates_them_in_place()
    {
        var project = ProjectStore.Create("Villa - Dokki", "ACME", "Giza", "Phase 1");
        ProjectStore.AddCalc(project.Id, Run(0));
        ProjectStore.AddCalc(project.Id, Run(1));
        Assert.Equal(2, project.Calcs.Count);   // the caller's own object

        Reload();
        var loaded = ProjectStore.Get(project.Id)!;
        Assert.NotSame(project, loaded);
        Assert.Equal(("Villa - Dokki", "ACME", "Giza", "Phase 1"), (loaded.Name, loaded.Client, loaded.Location, loaded.Notes));
        Assert.Equal(project.Calcs.Select(c => (c.Id, c.Highlight)), loaded.Calcs.Select(c => (c.Id, c.Highlight)));
        Assert.NotEqual(loaded.Calcs[0].Highlight, loaded.Calcs[1].Highlight);

        // Reopened with its saved inputs, the second run computes what was saved.
        var again = Spec.Compute(Restore(loaded.Calcs[1]));
        Assert.Equal(loaded.Calcs[1].Highlight, again.Rows.First(r => r.Emphasize).Value);

        var update = Run(1);
        update.Id = loaded.Calcs[0].Id;
        update.SavedAt = DateTime.MinValue;
        Assert.True(ProjectStore.UpdateCalc(project.Id, update));
        Assert.Same(update, loaded.Calcs[0]);
        Assert.True(update.SavedAt > DateTime.Now.AddMinutes(-1));
        Assert.False(ProjectStore.UpdateCalc(project.Id, new ProjectCalc()));

        ProjectStore.RemoveCalc(project.Id, loaded.Calcs[1].Id);
        Reload();
        Assert.Equal(update.Id, ProjectStore.Get(project.Id)!.Calcs.Single().Id);

        ProjectStore.Delete(project.Id);
        Reload();
        Assert.Null(ProjectStore.Get(project.Id));
    }

    [Fact]
    public void A_broken_projects_file_reads_as_no_projects()
    {
        var file = Path.Combine(TestEnv.DataRoot, "PRIRONOR JalsaVo", "projects.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "{ not json");
        Reload();
        Assert.Empty(ProjectStore.All());
    }
}
