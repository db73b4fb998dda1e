using Microsoft.UI.Xaml.Controls;

namespace JalsaVo.Models.Calc;

/// <summary>
/// A declarative input row. The shared form renderer builds one NumberBox per
/// numeric field and one ComboBox per choice set, so a new calculation only
/// supplies these rows — it never duplicates XAML.
/// </summary>
public sealed class CalcField
{
    public required string Key { get; init; }
    public required string Label { get; init; }
    public double Default { get; init; }

    public FieldKind Kind { get; init; }

    /// <summary>Items for <see cref="FieldKind.Choice"/> fields (index-based).</summary>
    public string[]? Choices { get; init; }
    /// <summary>
    /// Index into Choices for the initially selected item.
    /// </summary>
    public int DefaultChoice { get; init; }

    /// <summary>
    /// Dimension a numeric field is measured in. When set, its value is shown in
    /// the user's current unit for that dimension and converted back to the SI
    /// base on Calculate, so calculations see a normalised value while the form
    /// accepts whatever the user prefers (mm vs m, kN vs MN …).
    /// </summary>
    public Quantity Accepts { get; init; }

    /// <summary>Increment for the spinner. Defaults to 1.</summary>
    public double SmallChange { get; init; } = 1;
}

/// <summary>
/// Typed view over the form's raw values, so calculations say
/// <c>Num("f'c")</c> rather than repeating parse noise. Numeric fields are
/// already normalised to their SI base by the renderer; choices are indices.
/// </summary>
public sealed class CalcInputs
{
    private readonly IReadOnlyDictionary<string, double> _numbers;
    private readonly IReadOnlyDictionary<string, int> _choices;

    public CalcInputs(IReadOnlyDictionary<string, double> numbers, IReadOnlyDictionary<string, int> choices)
    {
        _numbers = numbers;
        _choices = choices;
    }

    /// <summary>
    /// A missing key yields NaN rather than throwing, so it propagates through arithmetic instead
    /// of silently becoming zero.
    /// </summary>
    public double Num(string key) => _numbers.TryGetValue(key, out var v) ? v : double.NaN;
    /// <summary>
    /// A missing choice falls back to the first item.
    /// </summary>
    public int Choice(string key) => _choices.TryGetValue(key, out var v) ? v : 0;
}

/// <summary>One labelled result line. Empty label renders as a full-width note.</summary>
public sealed class CalcResultRow
{
    public required string Label { get; init; }
    public required string Value { get; init; }
    public bool Emphasize { get; init; }
    public string Unit { get; init; } = "";

    /// <summary>
    /// Dimension this value is measured in, plus the SI-base number. When set,
    /// the panel shows the value converted to the user's preferred unit for that
    /// dimension (and re-converts when the preference changes) instead of the
    /// pre-formatted <see cref="Value"/>.
    /// </summary>
    public Quantity Quantity { get; init; }
    /// <summary>
    /// Meaningful only when Quantity is set; it holds the SI-base number.
    /// </summary>
    public double RawValue { get; init; }
}

/// <summary>
/// One shown derivation step — the number substitution that produced a result,
/// so a reviewer can verify the arithmetic the way they would by hand.
/// </summary>
public sealed class CalcStep
{
    public required string Label { get; init; }
    public required string Expression { get; init; }
}

/// <summary>
/// Result of a calculation. Optionally flips the form's status bar (error /
/// warning) without throwing — e.g. an angle outside the table's range.
/// </summary>
public sealed class CalcOutcome
{
    /// <summary>
    /// Rows and steps keep insertion order, which is the order they are displayed.
    /// </summary>
    public List<CalcResultRow> Rows { get; } = new();
    public List<CalcStep> Steps { get; } = new();

    /// <summary>
    /// Null leaves the form's status bar unchanged.
    /// </summary>
    public InfoBarSeverity? StatusSeverity { get; set; }
    public string? StatusTitle { get; set; }
    public string? StatusMessage { get; set; }

    public CalcOutcome Add(string label, string value, bool emphasize = false)
    {
        Rows.Add(new CalcResultRow { Label = label, Value = value, Emphasize = emphasize });
        return this;
    }

    /// <summary>
    /// Result line whose <paramref name="rawValue"/> is in the SI base and
    /// measured in <paramref name="quantity"/>. The panel renders it in the
    /// user's preferred unit and updates when that preference changes.
    /// </summary>
    public CalcOutcome AddLinked(string label, double rawValue, Quantity quantity,
        bool emphasize = false, string format = "0.##", string? unit = null)
    {
        // An explicit unit overrides the quantity's default label; an empty one prints the bare
        // number.
        var u = unit ?? QuantityInfo.Unit(quantity);
        var text = string.IsNullOrEmpty(u)
            ? rawValue.ToString(format)
            : rawValue.ToString(format) + " " + u;
        Rows.Add(new CalcResultRow
        {
            Label = label,
            Value = text,
            Emphasize = emphasize,
            Quantity = quantity,
            RawValue = rawValue,
            Unit = u,
        });
        return this;
    }

    /// <summary>One derivation step — see <see cref="CalcStep"/>.</summary>
    public CalcOutcome Step(string label, string expression)
    {
        Steps.Add(new CalcStep { Label = label, Expression = expression });
        return this;
    }

    /// <summary>
    /// Calling this again overwrites the previous status; only the last one is shown.
    /// </summary>
    public CalcOutcome Status(InfoBarSeverity severity, string title, string message)
    {
        StatusSeverity = severity;
        StatusTitle = title;
        StatusMessage = message;
        return this;
    }
}

/// <summary>Everything the shared form renderer needs for one calculation.</summary>
public sealed class CalcSpec
{
    public required string Title { get; init; }
    public required string Subtitle { get; init; }
    public required IReadOnlyList<CalcField> Fields { get; init; }
    public required Func<CalcInputs, CalcOutcome> Compute { get; init; }

    /// <summary>Engineering material or table this computation implements — e.g.
    /// "ACI 211.1-91", "ACI 211.1-91 Tables 6.3.3 / 6.3.4". Shown beside the
    /// title so a reviewer can tell at a glance what the numbers rest on and
    /// which edition was used, rather than inferring standards from the page name.</summary>
    public string Reference { get; init; } = "";

    /// <summary>Each standard / table / chart this computation is based on.
    /// Empty for no specific standard.</summary>
    public IReadOnlyList<string> Standards { get; init; } = Array.Empty<string>();

    /// <summary>Simplifications baked into the computation, listed under the
    /// Reference. Keep these visible so a user can judge whether the
    /// simplification suits their project.</summary>
    public IReadOnlyList<string> Assumptions { get; init; } = Array.Empty<string>();
}
