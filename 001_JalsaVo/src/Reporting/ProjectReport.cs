/*
 * Builds a multi-page A4 PDF for a saved project with QuestPDF's fluent API and writes it to a
 * file. Generate lays out a cover page from the project fields and the current profile. It then
 * adds a contents page listing the calculations, when there are any, and a page for each
 * calculation whose header and body come from CalcReport, fed by ToReportData. Field and Footer
 * are layout helpers shared by those pages. The contents and calculation pages share one footer
 * stamped with a single timestamp, taken once before layout.
 */
using JalsaVo.History;
using JalsaVo.Profile;
using JalsaVo.Projects;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace JalsaVo.Reporting;

/// <summary>Branded PDF "Package" report — cover page, table of contents, then each calculation in full detail (own page each).</summary>
public static class ProjectReport
{
    /// <summary>
    /// Copies a saved calculation into the shape CalcReport consumes, turning the rows, steps,
    /// assumptions and standards into new lists. GeneratedAt takes the calculation's SavedAt rather
    /// than the report time, so each section keeps its own save time.
    /// </summary>
    private static CalcReportData ToReportData(ProjectCalc c) => new()
    {
        Title = c.Title,
        Subtitle = c.Subtitle,
        Reference = c.Reference,
        Inputs = c.Inputs.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
        Results = c.Results.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
        Steps = c.Steps.Select(s => new CalcReportStep(s.Label, s.Value)).ToList(),
        Assumptions = c.Assumptions.ToList(),
        Standards = c.Standards.ToList(),
        StatusTitle = c.StatusTitle,
        StatusMessage = c.StatusMessage,
        GeneratedAt = c.SavedAt,
    };

    /// <summary>
    /// The whole document is composed in memory, and GeneratePdf writes it to path once at the end.
    /// </summary>
    public static void Generate(string path, Project project)
    {
        // QuestPDF expects a license type to be set before a document is generated.
        QuestPDF.Settings.License = LicenseType.Community;
        var profile = ProfileStore.Current;
        // Captured once, so the cover date and every footer show the same moment, even if layout
        // crosses a minute boundary.
        var generatedAt = DateTime.Now;

        Document.Create(doc =>
        {
            // ── Cover page ──────────────────────────────────────────────
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(40);
                page.DefaultTextStyle(t => t.FontSize(11).FontColor("#1f2937"));

                page.Content().Column(col =>
                {
                    col.Item().PaddingTop(120).Text("Engineering Calculation Report").FontSize(12).FontColor("#6b7280");
                    col.Item().PaddingTop(4).Text(project.Name).FontSize(30).Bold().FontColor("#1E3A8A");

                    // divider
                    col.Item().PaddingTop(24).LineHorizontal(1).LineColor("#e5e7eb");

                    col.Item().PaddingTop(20).Column(c =>
                    {
                        // Field drops blank values, so a project without a client or location
                        // simply has no row for it.
                        Field(c, "Client", project.Client);
                        Field(c, "Location", project.Location);
                        // The count is never blank, so this row always appears, showing "0" for an
                        // empty project.
                        Field(c, "Calculations", project.Calcs.Count.ToString());
                        Field(c, "Date", generatedAt.ToString("yyyy-MM-dd"));
                    });

                    if (!string.IsNullOrWhiteSpace(project.Notes))
                    {
                        col.Item().PaddingTop(18).Text("Notes").FontSize(10).SemiBold().FontColor("#6b7280");
                        col.Item().PaddingTop(2).Text(project.Notes).FontSize(10);
                    }

                    col.Item().PaddingTop(40).LineHorizontal(1).LineColor("#e5e7eb");

                    col.Item().PaddingTop(12).Column(c =>
                    {
                        c.Item().Text("Prepared by").FontSize(10).FontColor("#6b7280");
                        c.Item().PaddingTop(2).Text(profile.ReportTitle).FontSize(14).Bold().FontColor("#1E3A8A");

                        // Only non-blank parts are joined: a job title with a blank office name
                        // gives just the title, with no dangling dash, and if both are blank the
                        // line is skipped.
                        var tagline = string.Join(" — ", new[] { profile.JobTitle, profile.OfficeName }.Where(s => !string.IsNullOrWhiteSpace(s)));
                        if (!string.IsNullOrWhiteSpace(tagline)) c.Item().Text(tagline).FontSize(10).FontColor("#6b7280");

                        var contact = string.Join("  ·  ", new[] { profile.Phone, profile.Email }.Where(s => !string.IsNullOrWhiteSpace(s)));
                        if (!string.IsNullOrWhiteSpace(contact)) c.Item().Text(contact).FontSize(9).FontColor("#9ca3af");

                        if (!string.IsNullOrWhiteSpace(profile.SyndicateNo)) c.Item().PaddingTop(2).Text("Syndicate no. " + profile.SyndicateNo).FontSize(9).FontColor("#9ca3af");
                    });
                });

                page.Footer().AlignCenter().Text(t =>
                {
                    t.Span("Developed By ").FontSize(8).FontColor("#9ca3af");
                    t.Hyperlink("Example Studio", "https://studio.example").FontSize(8).Bold().FontColor("#9ca3af");
                });
            });

            // ── Table of contents (only when there is at least one calculation) ──
            if (project.Calcs.Count > 0)
            {
                // Skipped for an empty project, which yields a cover plus no other pages.
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(40);
                    page.DefaultTextStyle(t => t.FontSize(11).FontColor("#1f2937"));

                    page.Content().Column(col =>
                    {
                        col.Item().Text("Contents").FontSize(18).Bold().FontColor("#1E3A8A");
                        // An empty padded item that only adds vertical space before the list.
                        col.Item().PaddingTop(10);

                        for (int i = 0; i < project.Calcs.Count; i++)
                        {
                            var c = project.Calcs[i];
                            col.Item().PaddingBottom(6).Row(row =>
                            {
                                // Numbering is 1-based, so the first calculation is listed as
                                // "1.".
                                row.ConstantItem(26).Text($"{i + 1}.").FontSize(10).FontColor("#6b7280");
                                row.RelativeItem().Column(cc =>
                                {
                                    cc.Item().Text(c.Title).FontSize(11).SemiBold();
                                    cc.Item().Text(c.Subtitle).FontSize(9).FontColor("#6b7280");
                                });
                                // The highlight value sits right-aligned in a fixed 120-point
                                // column beside the title and subtitle.
                                row.ConstantItem(120).AlignRight().Text(c.Highlight).FontSize(10).Bold().FontColor("#1E3A8A");
                            });
                        }
                    });
                    page.Footer().Element(f => Footer(f, generatedAt));
                });
            }

            // ── One section per calculation, in full detail ─────────────
            foreach (var c in project.Calcs)
            {
                // Each calculation's data is mapped before its page is declared, and the page's
                // content lambda reads it.
                var data = ToReportData(c);
                doc.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(40);
                    page.DefaultTextStyle(t => t.FontSize(11).FontColor("#1f2937"));

                    // The header and body reuse CalcReport's builders, given this calculation's
                    // mapped data.
                    page.Header().Element(CalcReport.BuildHeader);
                    page.Content().PaddingVertical(18).Element(c => CalcReport.BuildContent(c, data));
                    page.Footer().Element(f => Footer(f, generatedAt));
                });
            }
        }).GeneratePdf(path);
    }

    /// <summary>
    /// Adds a label/value row with the label in a fixed 110-point column. It returns without adding
    /// anything when the value is null, empty or whitespace.
    /// </summary>
    private static void Field(ColumnDescriptor col, string label, string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        col.Item().PaddingBottom(6).Row(row =>
        {
            row.ConstantItem(110).Text(label).FontSize(10).FontColor("#6b7280");
            row.RelativeItem().Text(value).FontSize(11).SemiBold();
        });
    }

    /// <summary>
    /// The footer has a rule, the generation time on the left and "Page X / Y" on the right. Page
    /// numbers count the whole document, cover included. With two calculations that each fit on one
    /// page, there are four pages, and the first calculation page reads "Page 3 / 4".
    /// </summary>
    private static void Footer(IContainer container, DateTime generatedAt) =>
        container.Column(col =>
        {
            col.Item().LineHorizontal(1).LineColor("#e5e7eb");
            col.Item().PaddingTop(6).Row(row =>
            {
                // The time is printed to the minute in 24-hour form.
                row.RelativeItem().Text($"Generated {generatedAt:yyyy-MM-dd HH:mm}").FontSize(8).FontColor("#9ca3af");
                row.RelativeItem().AlignRight().Text(t =>
                {
                    t.Span("Page ").FontSize(8).FontColor("#9ca3af");
                    t.CurrentPageNumber().FontSize(8).FontColor("#9ca3af");
                    t.Span(" / ").FontSize(8).FontColor("#9ca3af");
                    t.TotalPages().FontSize(8).FontColor("#9ca3af");
                });
            });
            col.Item().PaddingTop(4).AlignCenter().Text(t =>
            {
                t.Span("Developed By ").FontSize(8).FontColor("#9ca3af");
                t.Hyperlink("Example Studio", "https://studio.example").FontSize(8).Bold().FontColor("#9ca3af");
            });
        });
}
