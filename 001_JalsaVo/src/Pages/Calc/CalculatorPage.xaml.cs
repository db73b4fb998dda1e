/*
 * Builds a calculator page from a spec looked up by id, runs the spec's Compute on the values
 * entered, and shows the result rows, status and worked steps. OnNavigatedTo builds the form and
 * the standards and assumptions card, then may restore a saved input set or place one linked
 * value; either of those recomputes through Calculate_Click. Field controls are kept in two
 * dictionaries keyed by field key, and Calculate_Click and GatherInputs read inputs only from
 * them. A successful run stores _lastOutcome and adds a history entry, while ShowError clears
 * _lastOutcome. Save to project, share and export all need _lastOutcome, and result rows can be
 * pinned or sent to another calculator's field.
 */
using JalsaVo.Calc;
using JalsaVo.History;
using JalsaVo.Models.Calc;
using JalsaVo.Reporting;
using JalsaVo.Services;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using WinRT.Interop;
using Path = System.IO.Path;

namespace JalsaVo.Pages.Calc;

public sealed partial class CalculatorPage : Page
{
    /// <summary>
    /// Id from the navigation parameter, empty when none was given; it is stored in history and
    /// project entries and passed to CalcLinks.TargetsFor so a tool's own fields can be told apart
    /// from other tools' fields.
    /// </summary>
    private string _calcId = "";
    /// <summary>
    /// Null when the id was empty or the registry had no match; most handlers return early in that
    /// case.
    /// </summary>
    private CalcSpec _spec;
    /// <summary>
    /// Set only by a successful Calculate_Click and reset to null by ShowError; save, share and
    /// export return early while it is null, so they never act on a result whose inputs failed.
    /// </summary>
    private CalcOutcome _lastOutcome;
    private string _projectId;       // set when opened from a project
    /// <summary>
    /// When this and _projectId are both set, saving replaces that entry in place instead of
    /// opening the project dialog.
    /// </summary>
    private string _projectCalcEntryId;
    /// <summary>
    /// The latest tray flyout, kept so the remove and clear handlers built inside it can hide it.
    /// </summary>
    private Flyout _trayFlyout;
    /// <summary>
    /// Filled by BuildForm and keyed by field key; a key that is not on the current form is ignored
    /// wherever these are looked up.
    /// </summary>
    private readonly Dictionary<string, NumberBox> _numberBoxes = new();
    private readonly Dictionary<string, ComboBox> _comboBoxes = new();

    public CalculatorPage() => InitializeComponent();

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        var arg = e.Parameter as CalcNavArg;
        // A plain string parameter is taken as the id. A CalcNavArg with a null Id gives "",
        // because the parameter is then not a string either.
        _calcId = arg?.Id ?? e.Parameter as string ?? "";
        _spec = string.IsNullOrEmpty(_calcId) ? null : CalcRegistry.Get(_calcId);

        // A failed lookup keeps whatever the page showed, disables Calculate and hides the
        // justification card.
        if (_spec == null)
        {
            TitleText.Text = "Calculation not found";
            CalcButton.IsEnabled = false;
            JustifyCard.Visibility = Visibility.Collapsed;
            return;
        }

        TitleText.Text = _spec.Title;
        SubtitleText.Text = _spec.Subtitle;
        PrefillBar.IsOpen = false;

        // The form must exist before restore or prefill runs, since both find their boxes in the
        // dictionaries that BuildForm fills.
        BuildForm(_spec);
        BuildJustification(_spec);
        RefreshTrayButton();

        // Set before RestoreInputs or ApplyPrefill, because the Calculate_Click they trigger reads
        // _projectCalcEntryId to label the save button. A plain string parameter leaves both null.
        _projectId = arg?.ProjectId;
        _projectCalcEntryId = arg?.ProjectCalcEntryId;

        // A saved input set wins over a single-field prefill when an argument carries both.
        if (arg != null && (arg.Numbers != null || arg.Choices != null))
        {
            // Restore a saved calculation
            RestoreInputs(arg);
        }
        else if (arg != null && !string.IsNullOrEmpty(arg.FieldKey))
        {
            ApplyPrefill(arg);
        }
    }

    /// <summary>
    /// Writes saved values back into the form. Unknown keys are skipped, and a negative choice
    /// index leaves that combo at its default.
    /// </summary>
    private void RestoreInputs(CalcNavArg arg)
    {
        if (arg.Numbers != null)
            foreach (var (key, value) in arg.Numbers)
                if (_numberBoxes.TryGetValue(key, out var box)) box.Value = value;
        if (arg.Choices != null)
            foreach (var (key, index) in arg.Choices)
                if (_comboBoxes.TryGetValue(key, out var box) && index >= 0) box.SelectedIndex = index;

        // The source note is shown only when present, so an argument with no note shows no bar.
        if (!string.IsNullOrEmpty(arg.SourceNote))
        {
            PrefillBar.Title = "Opened from project";
            PrefillBar.Message = arg.SourceNote;
            PrefillBar.IsOpen = true;
        }
        // Recomputes so the restored result appears at once; this run is also recorded in history
        // like any other.
        Calculate_Click(CalcButton, new RoutedEventArgs());
    }

    /// <summary>
    /// Places one value from another tool. Prefill works only for number fields: a key that names a
    /// choice field or no field returns silently and shows no message.
    /// </summary>
    private void ApplyPrefill(CalcNavArg arg)
    {
        if (arg.FieldKey == null) return;
        if (!_numberBoxes.TryGetValue(arg.FieldKey, out var box)) return;

        // Clean values from another tool: 39.96692075 -> 39.97, but never round to zero
        box.Value = RoundForField(arg.Value);
        // Falls back to the raw key when the spec has no field with that key.
        var fieldLabel = _spec.Fields.FirstOrDefault(f => f.Key == arg.FieldKey)?.Label ?? arg.FieldKey;
        PrefillBar.Title = "Value placed";
        // The message shows the incoming value to at most two decimals, for example 39.96692075 as
        // "39.97", while the box holds the RoundForField result.
        PrefillBar.Message = $"{arg.Value:0.##} placed in \"{fieldLabel}\"" +
                             (string.IsNullOrEmpty(arg.SourceNote) ? "" : $" — {arg.SourceNote}") + ".";
        PrefillBar.IsOpen = true;
        // Highlight runs before the recompute, so the tint is already visible while results
        // refresh.
        Highlight(box);

        // Chained linking: recompute right away.
        Calculate_Click(CalcButton, new RoutedEventArgs());
    }

    /// <summary>
    /// Lays the fields out two per row. Both dictionaries are cleared first so a reused page holds
    /// no controls from an earlier spec.
    /// </summary>
    private void BuildForm(CalcSpec spec)
    {
        InputsGrid.Children.Clear();
        InputsGrid.RowDefinitions.Clear();
        _numberBoxes.Clear();
        _comboBoxes.Clear();

        // Ceiling of count / 2: five fields give (5 + 1) / 2 = 3 rows.
        var rows = (spec.Fields.Count + 1) / 2;
        for (var r = 0; r < rows; r++)
            InputsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        for (var i = 0; i < spec.Fields.Count; i++)
        {
            var field = spec.Fields[i];
            FrameworkElement control;

            // Choice fields become combos that start at the spec's default index; they get no pull
            // button.
            if (field.Kind == FieldKind.Choice)
            {
                var combo = new ComboBox { Header = field.Label, HorizontalAlignment = HorizontalAlignment.Stretch, ItemsSource = field.Choices, SelectedIndex = field.DefaultChoice };
                _comboBoxes[field.Key] = combo;
                control = combo;
            }
            else
            {
                Button pullButton = null;
                // Only number fields that accept a quantity get a header with a pull button; the
                // others get the plain label string as header.
                object header = field.Accepts == Quantity.None
                    ? field.Label
                    : BuildLinkableHeader(field.Label, out pullButton);
                var box = new NumberBox
                {
                    Header = header,
                    Value = field.Default,
                    SmallChange = field.SmallChange,
                    LargeChange = field.SmallChange * 10,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    SpinButtonPlacementMode = NumberBoxSpinButtonPlacementMode.Compact,
                };
                // Wired here because the click handler needs the box, which does not exist until
                // after the header is built. Field, box and button are loop-body locals, so each
                // handler captures its own.
                if (pullButton != null) pullButton.Click += (_, _) => ShowPullMenu(field, box, pullButton);
                _numberBoxes[field.Key] = box;
                control = box;
            }

            // Field i goes to row i / 2 and column i % 2, so field 4 lands in row 2, column 0.
            Grid.SetRow(control, i / 2);
            Grid.SetColumn(control, i % 2);
            InputsGrid.Children.Add(control);
        }
    }

    /// <summary>
    /// Collects every box value and every combo index, then runs the spec. A NaN value, which is
    /// what NumberBox holds when empty or unparsable, stops the run with an error before Compute is
    /// called.
    /// </summary>
    private void Calculate_Click(object sender, RoutedEventArgs e)
    {
        if (_spec == null) return;

        var numbers = new Dictionary<string, double>();
        foreach (var (key, box) in _numberBoxes)
        {
            if (double.IsNaN(box.Value))
            {
                ShowError("Please enter all values correctly.");
                return;
            }
            numbers[key] = box.Value;
        }

        var choices = new Dictionary<string, int>();
        foreach (var (key, combo) in _comboBoxes)
            choices[key] = combo.SelectedIndex < 0 ? 0 : combo.SelectedIndex;

        try
        {
            // Only ArgumentException from Compute is shown as invalid input; any other exception
            // leaves this handler.
            var outcome = _spec.Compute(new CalcInputs(numbers, choices));
            _lastOutcome = outcome;
            RenderResult(outcome);
            RenderSteps(outcome);
            ExportButton.Visibility = Visibility.Visible;
            ShareButton.Visibility = Visibility.Visible;
            SaveToProjectButton.Visibility = Visibility.Visible;
            // The button reads "Update in project" when the page was opened from a saved project
            // entry.
            SaveToProjectText.Text = _projectCalcEntryId == null ? "Save to project" : "Update in project";
            // Every successful run is recorded, including runs triggered by restore and prefill.
            SaveToHistory(outcome);
        }
        catch (ArgumentException ex)
        {
            ShowError(ex.Message);
        }
    }

    /// <summary>Current input fields as report rows.</summary>
    private List<CalcReportRow> GatherInputs()
    {
        // An unknown spec yields an empty list rather than throwing.
        var rows = new List<CalcReportRow>();
        if (_spec == null) return rows;
        // Walks the spec's field list, so rows come out in the form's order and not in dictionary
        // order.
        foreach (var field in _spec.Fields)
        {
            // The index is clamped to 0 as in Calculate_Click. A null choice list or an index past
            // its end gives an empty label instead of throwing.
            if (field.Kind == FieldKind.Choice && _comboBoxes.TryGetValue(field.Key, out var combo))
            {
                var index = combo.SelectedIndex < 0 ? 0 : combo.SelectedIndex;
                var label = field.Choices is not null && index < field.Choices.Length ? field.Choices[index] : "";
                rows.Add(new CalcReportRow(field.Label, label));
            }
            else if (_numberBoxes.TryGetValue(field.Key, out var box))
                rows.Add(new CalcReportRow(field.Label, box.Value.ToString("0.####")));
        }
        return rows;
    }

    /// <summary>
    /// Stores a snapshot of inputs, results and steps as HistRow lists; each step's expression goes
    /// in Value.
    /// </summary>
    private void SaveToHistory(CalcOutcome outcome)
    {
        if (_spec == null) return;
        CalcHistory.Add(new HistoryEntry
        {
            CalcId = _calcId,
            Title = _spec.Title,
            Subtitle = _spec.Subtitle,
            Reference = _spec.Reference,
            Inputs = GatherInputs().Select(r => new HistRow { Label = r.Label, Value = r.Value }).ToList(),
            Results = outcome.Rows.Select(r => new HistRow { Label = r.Label, Value = r.Value, Emphasize = r.Emphasize }).ToList(),
            Steps = outcome.Steps.Select(s => new HistRow { Label = s.Label, Value = s.Expression }).ToList(),
            Assumptions = _spec.Assumptions.ToList(),
            Standards = _spec.Standards.ToList(),
            StatusTitle = outcome.StatusTitle,
            StatusMessage = outcome.StatusMessage,
        });
    }

    /// <summary>
    /// Uses null-forgiving access, so callers must check _spec and _lastOutcome first, as
    /// Share_Click and Export_Click do. It reads the form through GatherInputs, so it must run on
    /// the UI thread.
    /// </summary>
    private CalcReportData BuildReportData() => new()
    {
        Title = _spec!.Title,
        Subtitle = _spec.Subtitle,
        Reference = _spec.Reference,
        Inputs = GatherInputs(),
        Results = _lastOutcome!.Rows.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
        Steps = _lastOutcome.Steps.Select(s => new CalcReportStep(s.Label, s.Expression)).ToList(),
        Assumptions = _spec.Assumptions.ToList(),
        Standards = _spec.Standards.ToList(),
        StatusTitle = _lastOutcome.StatusTitle,
        StatusMessage = _lastOutcome.StatusMessage,
    };

    /// <summary>
    /// Same snapshot as the history entry, in project form. An id is passed only when updating, so
    /// the store can find the entry it replaces; otherwise Id keeps the value the ProjectCalc
    /// initializer gives it.
    /// </summary>
    private Projects.ProjectCalc BuildProjectCalc(string entryId = null)
    {
        var entry = new Projects.ProjectCalc
        {
            CalcId = _calcId,
            Title = _spec!.Title,
            Subtitle = _spec.Subtitle,
            Reference = _spec.Reference,
            Inputs = GatherInputs().Select(r => new HistRow { Label = r.Label, Value = r.Value }).ToList(),
            Results = _lastOutcome!.Rows.Select(r => new HistRow { Label = r.Label, Value = r.Value, Emphasize = r.Emphasize }).ToList(),
            Steps = _lastOutcome.Steps.Select(s => new HistRow { Label = s.Label, Value = s.Expression }).ToList(),
            Assumptions = _spec.Assumptions.ToList(),
            Standards = _spec.Standards.ToList(),
            StatusTitle = _lastOutcome.StatusTitle,
            StatusMessage = _lastOutcome.StatusMessage,
        };
        if (entryId != null) entry.Id = entryId;
        return entry;
    }

    /// <summary>
    /// Async void, so every failure is caught here and shown through ShowActionError, which keeps
    /// the current result on screen.
    /// </summary>
    private async void SaveToProject_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (_spec == null || _lastOutcome == null) return;

            // Re-opened from a project: just refresh that entry in place
            if (_projectId != null && _projectCalcEntryId != null)
            {
                var updated = Projects.ProjectStore.UpdateCalc(_projectId, BuildProjectCalc(_projectCalcEntryId));
                PrefillBar.Title = updated ? "Project updated" : "Not found";
                PrefillBar.Message = updated
                    ? $"\"{_spec.Title}\" updated in the project with the new values."
                    : "This calculation is no longer in the project.";
                PrefillBar.IsOpen = true;
                return;
            }

            var projects = Projects.ProjectStore.All();
            // The real starting mode is set a few lines below, once the project count is known.
            var creating = false;

            var picker = new ComboBox
            {
                Header = "Project",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ItemsSource = projects.Select(p => p.Name).ToList(),
                SelectedIndex = projects.Count > 0 ? 0 : -1,
                Visibility = projects.Count > 0 ? Visibility.Visible : Visibility.Collapsed,
            };
            // With no projects the picker and toggle are hidden and only the new-project fields
            // show.
            var newName = new TextBox { Header = "New project name", PlaceholderText = "e.g. Villa - Dokki", HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = projects.Count == 0 ? Visibility.Visible : Visibility.Collapsed };
            var newClient = new TextBox { Header = "Client (optional)", HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = newName.Visibility };
            var newLocation = new TextBox { Header = "Location (optional)", HorizontalAlignment = HorizontalAlignment.Stretch, Visibility = newName.Visibility };
            var newNotes = new TextBox { Header = "Notes (optional)", HorizontalAlignment = HorizontalAlignment.Stretch, AcceptsReturn = true, Height = 70, Visibility = newName.Visibility };
            var toggle = new HyperlinkButton { Content = projects.Count > 0 ? "Create a new project instead" : "Use an existing project", Visibility = projects.Count > 0 ? Visibility.Visible : Visibility.Collapsed };
            // Creating is forced when no projects exist; the toggle then stays hidden, so this
            // cannot be switched off.
            creating = projects.Count == 0;
            // Flips between picking and creating. The closure writes the same local that is read
            // after the dialog closes.
            toggle.Click += (_, _) =>
            {
                creating = !creating;
                picker.Visibility = creating ? Visibility.Collapsed : Visibility.Visible;
                var v = creating ? Visibility.Visible : Visibility.Collapsed;
                newName.Visibility = v; newClient.Visibility = v; newLocation.Visibility = v; newNotes.Visibility = v;
                toggle.Content = creating ? "Use an existing project" : "Create a new project instead";
            };

            var error = new InfoBar { Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false, Title = "Name required", Message = "Enter a name for the new project." };

            var panel = new StackPanel { Spacing = 12, Width = 400 };
            panel.Children.Add(error);
            panel.Children.Add(picker);
            panel.Children.Add(newName);
            panel.Children.Add(newClient);
            panel.Children.Add(newLocation);
            panel.Children.Add(newNotes);
            panel.Children.Add(toggle);

            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = $"Save \"{_spec.Title}\" to a project",
                PrimaryButtonText = "Save",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary,
                Content = new ScrollViewer { Content = panel, MaxHeight = 480 },
            };
            dialog.FlowDirection = FlowDirection.LeftToRight;
            // A blank name in create mode cancels the close, keeps the dialog open and shows the
            // error bar.
            dialog.PrimaryButtonClick += (s, args) =>
            {
                if (creating && string.IsNullOrWhiteSpace(newName.Text))
                {
                    error.IsOpen = true;
                    args.Cancel = true;
                }
            };

            // Cancel or dismiss returns without touching the store.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

            // The picker starts at index 0 when projects exist, and Math.Max guards an index of
            // -1.
            Projects.Project target = creating
                ? Projects.ProjectStore.Create(newName.Text.Trim(), newClient.Text.Trim(), newLocation.Text.Trim(), newNotes.Text.Trim())
                : projects[Math.Max(0, picker.SelectedIndex)];

            Projects.ProjectStore.AddCalc(target.Id, BuildProjectCalc());

            PrefillBar.Title = "Saved to project";
            PrefillBar.Message = $"\"{_spec.Title}\" added to \"{target.Name}\" ({target.Calcs.Count} calculation(s)).";
            PrefillBar.IsOpen = true;
        }
        catch (Exception ex)
        {
            ShowActionError($"Could not save to project: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes the PDF into a folder under the temp path and hands it to the share helper. The
    /// report data is built on the UI thread because it reads the form controls; only the file
    /// generation runs on the thread pool.
    /// </summary>
    private async void Share_Click(object sender, RoutedEventArgs e)
    {
        if (_spec == null || _lastOutcome == null) return;
        try
        {
            var dir = Path.Combine(Path.GetTempPath(), "MT JalsaVo");
            Directory.CreateDirectory(dir);
            // Splitting on invalid file name characters and joining with underscores turns "A/B"
            // into "A_B" on Windows.
            var safe = string.Join("_", _spec.Title.Split(Path.GetInvalidFileNameChars()));
            var path = Path.Combine(dir, $"{safe} - {DateTime.Now:yyyy-MM-dd}.pdf");

            var data = BuildReportData();
            await Task.Run(() => CalcReport.Generate(path, data));
            await ShareHelper.ShareFileAsync(App.MainWindowHandle, path, _spec.Title + " - MT JalsaVo", _spec.Subtitle);
        }
        catch (Exception ex)
        {
            ShowActionError("Could not share the report: " + ex.Message);
        }
    }

    /// <summary>
    /// The report data is built before the picker opens, so it reflects the form at the moment of
    /// the click.
    /// </summary>
    private async void Export_Click(object sender, RoutedEventArgs e)
    {
        if (_spec == null || _lastOutcome == null) return;
        try
        {
            var data = BuildReportData();
            var picker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                SuggestedFileName = $"{_spec.Title} - {DateTime.Now:yyyy-MM-dd}",
            };
            picker.FileTypeChoices.Add("PDF document", [".pdf"]);
            // Desktop WinUI pickers need the owner window handle before they are shown.
            InitializeWithWindow.Initialize(picker, App.MainWindowHandle);

            var file = await picker.PickSaveFileAsync();
            // A cancelled picker returns null and nothing is written.
            if (file == null) return;

            await Task.Run(() => CalcReport.Generate(file.Path, data));
            // Opens the new PDF with the system's default handler.
            await Windows.System.Launcher.LaunchFileAsync(file);
        }
        catch (Exception ex)
        {
            ShowActionError("Could not export PDF: " + ex.Message);
        }
    }

    /// <summary>
    /// Rebuilds the result rows and refreshes the tray label. When the outcome has no severity the
    /// status bar is closed, which also clears an earlier error.
    /// </summary>
    private void RenderResult(CalcOutcome outcome)
    {
        ResultsPanel.Children.Clear();
        foreach (var row in outcome.Rows)
            ResultsPanel.Children.Add(BuildRow(row));

        RefreshTrayButton();

        if (outcome.StatusSeverity.HasValue)
        {
            StatusBar.Severity = outcome.StatusSeverity.Value;
            StatusBar.Title = outcome.StatusTitle ?? "";
            StatusBar.Message = outcome.StatusMessage ?? "";
            StatusBar.IsOpen = true;
        }
        else StatusBar.IsOpen = false;

        ResultCard.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Three columns: label filling the space, value, and an optional action strip. Emphasized rows
    /// get a larger, bold value in the accent text brush.
    /// </summary>
    private Grid BuildRow(CalcResultRow row)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var label = new TextBlock { Text = row.Label, Opacity = 0.7, VerticalAlignment = VerticalAlignment.Center };
        var value = new TextBlock
        {
            Text = row.Value,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            FontWeight = row.Emphasize ? FontWeights.Bold : FontWeights.SemiBold,
            FontSize = row.Emphasize ? 20 : 15,
        };
        if (row.Emphasize)
            value.Foreground = (Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"];

        Grid.SetColumn(value, 1);
        grid.Children.Add(label);
        grid.Children.Add(value);

        // Reusable values: just pin them, or send them to another tool
        if (row.Quantity != Quantity.None && !double.IsNaN(row.RawValue) && !double.IsInfinity(row.RawValue))
        {
            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };

            // The "use in" button appears only when CalcLinks returns targets for this quantity;
            // the pin button appears on every qualifying row.
            var targets = CalcLinks.TargetsFor(row.Quantity, _calcId);
            if (targets.Count > 0)
            {
                var useIn = SmallIconButton(0xE73A, "Use this value in another tool");
                useIn.Click += (_, _) => ShowUseInMenu(row, targets, useIn);
                actions.Children.Add(useIn);
            }

            var pin = SmallIconButton(0xE734, "Pin to saved values");
            pin.Click += (_, _) => PinValue(row, pin);
            actions.Children.Add(pin);

            Grid.SetColumn(actions, 2);
            grid.Children.Add(actions);
        }
        return grid;
    }

    /// <summary>
    /// Each item opens a new calculator page with FieldKey and the raw unrounded value set. Numbers
    /// and Choices stay null, so OnNavigatedTo takes the prefill path and the receiving page does
    /// the rounding.
    /// </summary>
    private void ShowUseInMenu(CalcResultRow row, IReadOnlyList<LinkTarget> targets, FrameworkElement anchor)
    {
        var menu = new MenuFlyout();
        foreach (var target in targets)
        {
            var item = new MenuFlyoutItem
            {
                Text = target.ToolTitle + "  →  " + target.FieldLabel,
                Icon = new FontIcon { Glyph = Glyph(0xE73A), FontSize = 14 },
            };
            item.Click += (_, _) => Frame?.Navigate(typeof(CalculatorPage),
                new CalcNavArg { Id = target.CalcId, FieldKey = target.FieldKey, Value = row.RawValue, SourceNote = "from " + _spec.Title });
            menu.Items.Add(item);
        }
        menu.ShowAt(anchor);
    }

    /// <summary>
    /// Pins the raw value together with its unit and quantity, so pull menus can filter by type.
    /// </summary>
    private void PinValue(CalcResultRow row, Button pin)
    {
        PinnedValues.Pin(new PinnedValue
        {
            Name = row.Label,
            RawValue = row.RawValue,
            Unit = row.Unit,
            Quantity = row.Quantity,
            SourceTool = _spec?.Title ?? "",
        });
        RefreshTrayButton();

        // Brief visual confirmation on the button itself
        if (pin.Content is FontIcon icon)
        {
            // Swaps the icon for 1100 ms; the timer restores it and stops after its first tick.
            icon.Glyph = Glyph(0xE73E);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1100) };
            timer.Tick += (_, _) => { icon.Glyph = Glyph(0xE734); timer.Stop(); };
            timer.Start();
        }
    }

    /// <summary>
    /// Lists pinned values whose quantity matches what the field accepts. Picking one rounds and
    /// highlights it but does not recompute; Calculate must be pressed.
    /// </summary>
    private void ShowPullMenu(CalcField field, NumberBox box, FrameworkElement anchor)
    {
        var menu = new MenuFlyout();
        var compatible = PinnedValues.OfType(field.Accepts);
        if (compatible.Count == 0)
        {
            menu.Items.Add(new MenuFlyoutItem { Text = "No saved values of this type yet", IsEnabled = false });
        }
        else
        {
            foreach (var pinned in compatible)
            {
                var item = new MenuFlyoutItem { Text = $"{pinned.Display}  —  {pinned.Name} ({pinned.SourceTool})" };
                item.Click += (_, _) =>
                {
                    box.Value = RoundForField(pinned.RawValue);
                    Highlight(box);
                };
                menu.Items.Add(item);
            }
        }
        menu.ShowAt(anchor);
    }

    /// <summary>
    /// Returns a label trimmed with an ellipsis plus a pull button. The button goes out through the
    /// parameter so BuildForm can wire it once the box exists.
    /// </summary>
    private object BuildLinkableHeader(string label, out Button pull)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        pull = SmallIconButton(0xE792, "Use a saved value");
        Grid.SetColumn(pull, 1);

        grid.Children.Add(text);
        grid.Children.Add(pull);
        return grid;
    }

    /// <summary>
    /// Builds the flyout content fresh from the current pinned values on every open, so it never
    /// shows a stale list.
    /// </summary>
    private void TrayButton_Click(object sender, RoutedEventArgs e)
    {
        var panel = new StackPanel { Spacing = 6, MinWidth = 300, MaxWidth = 360 };
        var all = PinnedValues.All();

        if (all.Count == 0)
        {
            panel.Children.Add(new TextBlock
            {
                Text = "No saved values yet.\nPin a result to reuse it in other tools.",
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
            });
        }
        else
        {
            // Iterates a copy, since the remove handlers change the pinned set.
            foreach (var pinned in all.ToList())
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var text = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
                text.Children.Add(new TextBlock { Text = pinned.Display + "  (" + QuantityInfo.Label(pinned.Quantity) + ")", FontWeight = FontWeights.SemiBold });
                text.Children.Add(new TextBlock { Text = pinned.Name + " — " + pinned.SourceTool, FontSize = 11.5, Opacity = 0.65, TextWrapping = TextWrapping.Wrap });
                var remove = SmallIconButton(0xE74D, "Remove");
                // Hides the flyout after a removal rather than editing it in place; reopening
                // rebuilds it.
                remove.Click += (_, _) => { PinnedValues.Remove(pinned); RefreshTrayButton(); _trayFlyout?.Hide(); };
                Grid.SetColumn(remove, 1);
                grid.Children.Add(text);
                grid.Children.Add(remove);
                panel.Children.Add(grid);
            }

            var clear = new HyperlinkButton { Content = "Clear all", Margin = new Thickness(0, 4, 0, 0) };
            clear.Click += (_, _) => { PinnedValues.Clear(); RefreshTrayButton(); _trayFlyout?.Hide(); };
            panel.Children.Add(clear);
        }

        // Kept in the field so the remove and clear handlers can hide it.
        _trayFlyout = new Flyout { Content = new ScrollViewer { Content = panel, MaxHeight = 420, HorizontalScrollMode = ScrollMode.Disabled } };
        _trayFlyout.ShowAt(TrayButton);
    }

    private void RefreshTrayButton()
    {
        // Three pins give "Saved values (3)"; with none the count is dropped.
        var count = PinnedValues.All().Count;
        TrayButtonText.Text = count > 0 ? $"Saved values ({count})" : "Saved values";
    }

    /// <summary>Brief accent flash on a box that just received a linked value.</summary>
    private void Highlight(NumberBox box)
    {
        // The style's brush is put back when the timer fires after 1100 ms; capturing the current
        // brush would keep the tint of a flash still running.
        var accent = (Windows.UI.Color)Application.Current.Resources["SystemAccentColor"];
        // An alpha of 70 out of 255 gives a light tint of the system accent.
        box.Background = new SolidColorBrush(Windows.UI.Color.FromArgb(70, accent.R, accent.G, accent.B));
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1100) };
        timer.Tick += (_, _) => { box.ClearValue(Control.BackgroundProperty); timer.Stop(); };
        timer.Start();
    }

    /// <summary>Rounds a pulled value for display, but never to zero.</summary>
    private static double RoundForField(double value)
    {
        // Zero, NaN and infinities come back unchanged.
        if (value == 0 || double.IsNaN(value) || double.IsInfinity(value)) return value;
        // Returns the first non-zero rounding from two to six decimals: 39.96692075 gives 39.97,
        // and 0.0004 becomes zero at 2 and 3 digits but gives 0.0004 at 4. A value such as
        // 0.0000001 rounds to zero at every step and is returned unrounded.
        for (var digits = 2; digits <= 6; digits++)
        {
            var rounded = Math.Round(value, digits);
            if (rounded != 0) return rounded;
        }
        return value;
    }

    /// <summary>
    /// Turns a code point into the string that FontIcon.Glyph expects.
    /// </summary>
    private static string Glyph(int code) => char.ConvertFromUtf32(code);

    /// <summary>
    /// A borderless, transparent icon button. The tooltip text is also set as its automation name,
    /// so screen readers have a name for a button that shows only an icon.
    /// </summary>
    private static Button SmallIconButton(int glyph, string tooltip)
    {
        var button = new Button
        {
            Content = new FontIcon { Glyph = Glyph(glyph), FontSize = 14 },
            Padding = new Thickness(6),
            MinWidth = 0,
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
            BorderThickness = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTipService.SetToolTip(button, tooltip);
        AutomationProperties.SetName(button, tooltip);
        return button;
    }

    /// <summary>
    /// Clears _lastOutcome and hides the save, share and export buttons so none of them can act on
    /// the previous result. It also empties the results and steps while keeping the result card
    /// visible to show the error.
    /// </summary>
    private void ShowError(string message)
    {
        _lastOutcome = null;
        ExportButton.Visibility = Visibility.Collapsed;
        ShareButton.Visibility = Visibility.Collapsed;
        SaveToProjectButton.Visibility = Visibility.Collapsed;
        StepsSection.Visibility = Visibility.Collapsed;
        ResultsPanel.Children.Clear();
        StatusBar.Severity = InfoBarSeverity.Error;
        StatusBar.Title = "Invalid input";
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
        ResultCard.Visibility = Visibility.Visible;
    }

    /// <summary>A failed save, share or export keeps the valid result and its buttons.</summary>
    private void ShowActionError(string message)
    {
        StatusBar.Severity = InfoBarSeverity.Error;
        StatusBar.Title = "Action failed";
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }

    /// <summary>References and assumptions for the form card.</summary>
    private void BuildJustification(CalcSpec spec)
    {
        // Prefers the spec's standards list. When it is empty, a non-blank Reference is shown as
        // the only item; otherwise there is none.
        var standards = spec.Standards.Count > 0 ? spec.Standards : string.IsNullOrWhiteSpace(spec.Reference) ? Array.Empty<string>() : new[] { spec.Reference };

        StandardsPanel.Children.Clear();
        foreach (var s in standards) StandardsPanel.Children.Add(Bullet(s));
        StandardsSection.Visibility = standards.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        AssumptionsPanel.Children.Clear();
        foreach (var a in spec.Assumptions) AssumptionsPanel.Children.Add(Bullet(a));
        AssumptionsSection.Visibility = spec.Assumptions.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        // Steps from an earlier spec are cleared here. The card shows only when there are
        // standards or assumptions, until RenderSteps reveals it for steps.
        StepsPanel.Children.Clear();
        StepsSection.Visibility = Visibility.Collapsed;
        JustifyCard.Visibility = standards.Count > 0 || spec.Assumptions.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Calculation steps for the result card (numbers substituted into each formula).</summary>
    private void RenderSteps(CalcOutcome outcome)
    {
        StepsPanel.Children.Clear();
        // No steps hides the section but leaves the card as BuildJustification set it.
        if (outcome.Steps.Count == 0)
        {
            StepsSection.Visibility = Visibility.Collapsed;
            return;
        }
        foreach (var step in outcome.Steps)
            StepsPanel.Children.Add(StepRow(step));
        StepsSection.Visibility = Visibility.Visible;
        // Steps alone are enough to show the card, even for a spec with no standards or
        // assumptions.
        JustifyCard.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Standards and assumptions are shown as short one-line statements. When a
    /// statement contains a formula ("label: a = b × c"), the formula part is
    /// rendered as proper math instead of raw text.
    /// </summary>
    private static FrameworkElement Bullet(string text)
    {
        var (label, formula) = SplitFormula(text);
        // Text with no recognisable formula stays one bullet line, trailing period included.
        if (formula == null) return ProseLine("•  " + text);

        // Label on one line, formula rendered beneath it.
        var stack = new StackPanel { Spacing = 2 };
        stack.Children.Add(ProseLine("•  " + label));
        var math = MathRenderer.RenderStep(formula, 12.5);
        // The formula is indented under its label line and drawn at the same 12.5 size as the
        // prose.
        math.Margin = new Thickness(16, 1, 0, 2);
        stack.Children.Add(math);
        return stack;
    }

    /// <summary>Splits "label: expression" when the expression looks like math.</summary>
    private static (string label, string formula) SplitFormula(string text)
    {
        // Splits on the first colon only: "Load: w = q × b." gives label "Load" and formula "w = q
        // × b", with the trailing period dropped, when the renderer accepts it as an equation.
        var colon = text.IndexOf(':');
        // A missing colon, or a colon as the last character, returns the text whole.
        if (colon < 0 || colon == text.Length - 1) return (text, null);
        var label = text[..colon].Trim();
        var rest = text[(colon + 1)..].Trim().TrimEnd('.');
        if (rest.Length == 0) return (text, null);
        // Only treat it as a formula if the renderer recognises it as such
        // (contains a math operator or a known symbol) — not plain prose like "Etda: 1.2 m".
        return MathRenderer.IsEquation(rest) ? (label, rest) : (text, null);
    }

    /// <summary>
    /// Secondary text brush at 12.5, the size Bullet uses for its formulas.
    /// </summary>
    private static TextBlock ProseLine(string text) => new()
    {
        Text = text,
        TextWrapping = TextWrapping.Wrap,
        FontSize = 12.5,
        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
    };

    /// <summary>
    /// A small semibold label above the rendered expression, used for each step in the result card.
    /// </summary>
    private static StackPanel StepRow(CalcStep step)
    {
        var panel = new StackPanel { Spacing = 3 };
        panel.Children.Add(new TextBlock
        {
            Text = step.Label,
            FontSize = 11.5,
            FontWeight = FontWeights.SemiBold,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
        });
        panel.Children.Add(MathRenderer.RenderStep(step.Expression, 13.5));
        return panel;
    }
}
