/*
 * Renders calculation results to an A4 PDF with QuestPDF, and Generate is the only public entry
 * point. The header, content and footer builders are composed into one page template, and QuestPDF
 * flows the content across as many pages as it needs. The header reads the current profile from
 * ProfileStore, while the content and footer read only the CalcReportData passed to Generate. Each
 * content section is added only when its data is non-empty, so missing inputs, steps or notes
 * leave no empty headings.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace JalsaVo.Reporting;

/// <summary>
/// Renders a <see cref="CalcReportData"/> to a professional PDF via QuestPDF.
/// </summary>
public static class CalcReport
{
    /// <summary>
    /// Static across all calls, so the license is assigned on the first Generate and skipped
    /// afterwards.
    /// </summary>
    private static bool _licenseSet;

    /// <summary>Renders <paramref name="data"/> to a PDF at <paramref name="path"/>.</summary>
    public static void Generate(string path, CalcReportData data)
    {
        // QuestPDF needs a license type set before any document is generated, so this has to run
        // before Document.Create.
        if (!_licenseSet) { QuestPDF.Settings.License = LicenseType.Community; _licenseSet = true; }

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(40);
                page.DefaultTextStyle(t => t.FontSize(11).FontColor("#1f2937"));

                page.Header().Element(BuildHeader);
                // The vertical padding keeps the body clear of the header rule above and the
                // footer rule below.
                page.Content().PaddingVertical(18).Element(c => BuildContent(c, data));
                page.Footer().Element(c => BuildFooter(c, data));
            });
        }).GeneratePdf(path);
    }

    // ---- Header --------------------------------------------------------------------
    internal static void BuildHeader(IContainer container)
    {
        container.Column(col =>
        {
            // The profile is read inside the compose callback, so the header reflects whatever
            // profile is current when the PDF is rendered.
            var profile = JalsaVo.Profile.ProfileStore.Current;

            col.Item().Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text(profile.ReportTitle).FontSize(18).Bold().FontColor("#1E3A8A");
                    // Blank parts are filtered out before joining, so no dangling separator is
                    // left; for example, JobTitle "Engineer" with an empty OfficeName gives just
                    // "Engineer".
                    var tagline = string.Join(" — ", new[] { profile.JobTitle, profile.OfficeName }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));
                    // Used only when both the job title and the office name are blank.
                    if (string.IsNullOrWhiteSpace(tagline)) tagline = "Engineering calculation report";
                    c.Item().Text(tagline).FontSize(9).FontColor("#6b7280");

                    var contact = string.Join("  ·  ", new[] { profile.Phone, profile.Email }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));
                    // When neither phone nor email is set, the contact line is left out entirely.
                    if (!string.IsNullOrWhiteSpace(contact))
                        c.Item().Text(contact).FontSize(8).FontColor("#9ca3af");
                });
            });

            col.Item().PaddingTop(8).LineHorizontal(1).LineColor("#e5e7eb");
        });
    }

    // ---- Content -------------------------------------------------------------------
    internal static void BuildContent(IContainer container, CalcReportData data)
    {
        container.Column(col =>
        {
            // This sets the gap between every top-level section: title, tables, verdict, steps and
            // the two bullet lists.
            col.Spacing(16);

            // Title block
            col.Item().Column(c =>
            {
                c.Item().Text(data.Title).FontSize(16).Bold();
                if (!string.IsNullOrWhiteSpace(data.Subtitle))
                    c.Item().Text(data.Subtitle).FontSize(10).FontColor("#6b7280");
            });

            // Inputs + results tables
            if (data.Inputs.Count > 0)
                col.Item().Element(c => Section(c, "Inputs", data.Inputs, emphasizeValues: false));
            if (data.Results.Count > 0)
                col.Item().Element(c => Section(c, "Results", data.Results, emphasizeValues: true));

            // Verdict
            if (!string.IsNullOrWhiteSpace(data.StatusTitle) || !string.IsNullOrWhiteSpace(data.StatusMessage))
            {
                // The box is drawn when either the title or the message is present, and each of
                // the two lines inside it is added independently.
                col.Item()
                    .Background("#f0f7ff")
                    .Border(1).BorderColor("#bfdbfe")
                    .Padding(12)
                    .Column(c =>
                    {
                        if (!string.IsNullOrWhiteSpace(data.StatusTitle))
                            c.Item().Text(data.StatusTitle!).Bold().FontColor("#1E3A8A");
                        if (!string.IsNullOrWhiteSpace(data.StatusMessage))
                            c.Item().Text(data.StatusMessage!).FontSize(10);
                    });
            }

            // Step-by-step workings
            if (data.Steps.Count > 0)
            {
                col.Item().Column(c =>
                {
                    c.Item().PaddingBottom(6).Text("Calculation steps").FontSize(12).Bold();
                    foreach (var step in data.Steps)
                    {
                        c.Item().PaddingBottom(5).Column(sc =>
                        {
                            sc.Item().Text(step.Label).FontSize(9).SemiBold().FontColor("#6b7280");
                            // Each step's label sits above its expression, and MathPdf.Step lays
                            // out the expression inside this cell.
                            sc.Item().Element(e => MathPdf.Step(e, step.Expression));
                        });
                    }
                });
            }

            // Assumptions
            if (data.Assumptions.Count > 0)
                col.Item().Element(c => Bullets(c, "Assumptions & limitations", data.Assumptions));

            // Standards
            var standards = data.Standards.Count > 0
                ? data.Standards
                : !string.IsNullOrWhiteSpace(data.Reference) ? [data.Reference!] : [];
            // A non-empty Standards list takes precedence, and Reference is used as a single-item
            // list only when Standards is empty. If both are empty, the section is skipped.
            if (standards.Count > 0)
                col.Item().Element(c => Bullets(c, "Standards & references", standards));
        });
    }

    private static void Bullets(IContainer container, string heading, IReadOnlyList<string> items)
    {
        container.Column(col =>
        {
            col.Item().PaddingBottom(4).Text(heading).FontSize(9).Bold().FontColor("#6b7280");
            foreach (var line in items)
                col.Item().PaddingBottom(2).Text($"•  {line}").FontSize(9).FontColor("#6b7280");
        });
    }

    private static void Section(IContainer container, string heading, List<CalcReportRow> rows, bool emphasizeValues)
    {
        container.Column(col =>
        {
            col.Item().PaddingBottom(6).Text(heading).FontSize(12).Bold();
            col.Item().Table(table =>
            {
                table.ColumnsDefinition(c =>
                {
                    // The label column gets two thirds of the table width and the value column one
                    // third.
                    c.RelativeColumn(2);
                    c.RelativeColumn(1);
                });

                var i = 0;
                foreach (var r in rows)
                {
                    // The post-increment shades rows 0, 2, 4 and so on and leaves the odd rows
                    // white, which gives zebra striping in the order the rows were supplied.
                    var bg = i++ % 2 == 0 ? "#f9fafb" : "#ffffff";
                    table.Cell().Background(bg).PaddingVertical(6).PaddingHorizontal(8).Text(r.Label).FontColor("#374151");
                    var cell = table.Cell().Background(bg).PaddingVertical(6).PaddingHorizontal(8).AlignRight();
                    // Emphasis needs both the section flag and the row flag. Inputs pass false, so
                    // an input row's Emphasize setting is ignored there.
                    if (emphasizeValues && r.Emphasize)
                        cell.Text(r.Value).Bold().FontColor("#1E3A8A");
                    else
                        cell.Text(r.Value).SemiBold();
                }
            });
        });
    }

    // ---- Footer --------------------------------------------------------------------
    internal static void BuildFooter(IContainer container, CalcReportData data)
    {
        container.Column(col =>
        {
            col.Item().LineHorizontal(1).LineColor("#e5e7eb");
            col.Item().PaddingTop(6).Row(row =>
            {
                // The timestamp is printed at minute precision in 24-hour form and is not
                // converted to any time zone.
                row.RelativeItem().Text($"Generated {data.GeneratedAt:yyyy-MM-dd HH:mm}")
                   .FontSize(8).FontColor("#9ca3af");
                row.RelativeItem().AlignRight().Text(t =>
                {
                    t.Span("Page ").FontSize(8).FontColor("#9ca3af");
                    // QuestPDF fills in the page number and page total during layout, so the
                    // footer reads like "Page 2 / 5" on every page.
                    t.CurrentPageNumber().FontSize(8).FontColor("#9ca3af");
                    t.Span(" / ").FontSize(8).FontColor("#9ca3af");
                    t.TotalPages().FontSize(8).FontColor("#9ca3af");
                });
            });
            col.Item().PaddingTop(4).AlignCenter().Text(t =>
            {
                t.Span("Developed By ").FontSize(8).FontColor("#9ca3af");
                // The credit line is a clickable hyperlink in the generated PDF.
                t.Hyperlink("Example Studio", "https://studio.example").FontSize(8).Bold().FontColor("#9ca3af");
            });
        });
    }
}
