using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace JalsaVo.Projects;

/// <summary>
/// Projects, persisted to <c>%APPDATA%\PRIRONOR JalsaVo\projects.json</c>. The file is read once
/// and the same objects are served from then on, so a caller's <see cref="Project"/> sees every
/// change; each change is saved at once.
/// </summary>
public static class ProjectStore
{
    private static readonly JsonSerializerOptions Opts = new() { WriteIndented = false };

    private static string FilePath
    {
        get
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "PRIRONOR JalsaVo");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "projects.json");
        }
    }

    private static List<Project>? _cache;

    public static List<Project> All()
    {
        if (_cache is not null) return _cache;
        try
        {
            // A missing, unreadable or malformed file yields no projects; the next Save overwrites it.
            _cache = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<List<Project>>(File.ReadAllText(FilePath)) ?? []
                : [];
        }
        catch { _cache = []; }
        return _cache;
    }

    public static Project? Get(string id) => All().FirstOrDefault(p => p.Id == id);

    public static Project Create(string name, string client, string location, string notes)
    {
        var project = new Project { Name = name, Client = client, Location = location, Notes = notes };
        All().Insert(0, project);
        Save();
        return project;
    }

    public static void AddCalc(string projectId, ProjectCalc calc)
    {
        var project = Get(projectId);
        if (project is null) return;
        project.Calcs.Add(calc);
        Save();
    }

    /// <summary>Replaces the entry with the same Id where it stands; false when it is gone.</summary>
    public static bool UpdateCalc(string projectId, ProjectCalc calc)
    {
        var calcs = Get(projectId)?.Calcs;
        var index = calcs?.FindIndex(c => c.Id == calc.Id) ?? -1;
        if (index < 0) return false;
        calc.SavedAt = DateTime.Now;
        calcs![index] = calc;
        Save();
        return true;
    }

    public static void RemoveCalc(string projectId, string calcId)
    {
        var project = Get(projectId);
        if (project is null || project.Calcs.RemoveAll(c => c.Id == calcId) == 0) return;
        Save();
    }

    public static void Delete(string projectId)
    {
        if (All().RemoveAll(p => p.Id == projectId) > 0) Save();
    }

    private static void Save()
    {
        try { File.WriteAllText(FilePath, JsonSerializer.Serialize(_cache ?? [], Opts)); }
        catch { /* best-effort, as for the history */ }
    }
}
