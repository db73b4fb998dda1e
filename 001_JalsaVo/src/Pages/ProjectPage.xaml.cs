/*
 * Shows one saved project and the calculations stored in it. OnNavigatedTo looks the project up by
 * the string id passed as the navigation parameter, and Reload then fills the header and builds
 * one card per saved calculation. Tapping a card turns the saved inputs back into numeric and
 * choice dictionaries and opens the calculator page. The remove button asks for confirmation,
 * removes the entry from the store and reloads. Export and share both generate the PDF report on a
 * background task, then open or share the file. Every handler returns early while _project is
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalsaVo.Calc;
using JalsaVo.History;
using JalsaVo.Models.Calc;
using JalsaVo.Projects;
using JalsaVo.Reporting;
using JalsaVo.Services;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;

namespace JalsaVo.Pages;

public sealed partial class ProjectPage : Page
{
    /// <summary>
    /// Null when the parameter was not a string or the store returned nothing for the id.
    /// </summary>
    private Project? _project;

    public ProjectPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A non-string parameter, including null, gives no project without querying the store.
        _project = e.Parameter is string id ? ProjectStore.Get(id) : null;
        if (_project is null)
        {
            TitleText.Text = "Project not found";
            ExportButton.IsEnabled = false;
            ShareButton.IsEnabled = false;
            return;
        }
        Reload();
    }

    private void Reload()
    {
        if (_project is null) return;
        TitleText.Text = _project.Name;
        // Blank parts are dropped so no separator is left dangling: client "", location "Oslo" and
        // 3 calculations give "Oslo  ·  3 calculation(s)". The count part is never blank, so the
        // subtitle always has at least one item.
        SubtitleText.Text = string.Join("  ·  ", new[]
        {
            _project.Client, _project.Location, $"{_project.Calcs.Count} calculation(s)",
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // Export and share stay enabled only while at least one calculation exists.
        bool hasCalcs = _project.Calcs.Count > 0;
        EmptyText.Visibility = hasCalcs ? Visibility.Collapsed : Visibility.Visible;
        ExportButton.IsEnabled = hasCalcs;
        ShareButton.IsEnabled = hasCalcs;

        // Clearing first stops repeated Reload calls, such as the one after a removal, from
        // stacking duplicate cards.
        CalcsPanel.Children.Clear();
        foreach (var c in _project.Calcs)
            CalcsPanel.Children.Add(Card(c));
    }

    private Border Card(ProjectCalc c)
    {
        // The first column stretches for the title and subtitle, while the result and the remove
        // button take only the width they need.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
            },
        };

        var text = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = c.Title, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold });
        text.Children.Add(new TextBlock
        {
            Text = $"{c.Subtitle}  ·  saved {c.SavedAt:yyyy-MM-dd HH:mm}",
            FontSize = 11.5,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
        });

        var result = new TextBlock
        {
            Text = c.Highlight,
            FontWeight = Microsoft.UI.Text.FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            Foreground = (Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"],
        };
        Grid.SetColumn(result, 1);

        var remove = new Button
        {
            Content = new FontIcon { Glyph = "\uE74D", FontSize = 14 },
            VerticalAlignment = VerticalAlignment.Center,
        };
        ToolTipService.SetToolTip(remove, "Remove from project");
        AutomationProperties.SetName(remove, "Remove from project");
        Grid.SetColumn(remove, 2);

        grid.Children.Add(text);
        grid.Children.Add(result);
        grid.Children.Add(remove);

        var card = new Border
        {
            Child = grid,
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
        };
        ToolTipService.SetToolTip(card, "Open " + c.Title + " with its saved inputs");

        // Marking the tap handled keeps it from bubbling further up the visual tree.
        card.Tapped += (_, e) => { e.Handled = true; OpenCalc(c); };
        // The dialog defaults to Cancel, and only the primary result removes the entry. The card
        // exists only because Reload ran with a non-null project, which justifies the
        // null-forgiving operator.
        remove.Click += async (_, _) =>
        {
            var dialog = new ContentDialog
            {
                XamlRoot = XamlRoot,
                Title = "Remove calculation",
                Content = $"Remove \"{c.Title}\" from \"{_project!.Name}\"? It will no longer appear in the project report.",
                PrimaryButtonText = "Remove",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Close,
                FlowDirection = FlowDirection.LeftToRight,
            };
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                ProjectStore.RemoveCalc(_project!.Id, c.Id);
                // Rebuilds the list from the store so the cards, the subtitle count and the button
                // states reflect the removal.
                Reload();
            }
        };
        card.PointerEntered += (_, _) => ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Hand);
        card.PointerExited += (_, _) => ProtectedCursor = InputSystemCursor.Create(InputSystemCursorShape.Arrow);

        return card;
    }

    private void OpenCalc(ProjectCalc c)
    {
        // If the calculator id is no longer registered, a warning is shown instead of navigating.
        var spec = CalcRegistry.Get(c.CalcId);
        if (spec is null)
        {
            Show(InfoBarSeverity.Warning, "Calculator not found", "\"" + c.Title + "\" is no longer available in this version.");
            return;
        }

        // Send the saved inputs back through the calculator's own channels:
        // numeric fields go in as name:value, choice fields as name:index.
        var numbers = new Dictionary<string, double>();
        var choices = new Dictionary<string, int>();
        foreach (var saved in c.Inputs)
        {
            // Saved inputs are matched to the current fields by label, and any input whose label
            // no longer exists is skipped. A choice value is stored as its text and converted back
            // to an index, so with choices ["A","B","C"] a saved "B" becomes 1, and unknown text
            // is dropped. A numeric value that fails to parse is also dropped.
            var field = spec.Fields.FirstOrDefault(f => f.Label == saved.Label);
            if (field is null) continue;
            if (field.Kind == FieldKind.Choice)
            {
                int idx = Array.IndexOf(field.Choices ?? Array.Empty<string>(), saved.Value);
                if (idx >= 0) choices[field.Key] = idx;
            }
            else if (double.TryParse(saved.Value, out double d))
            {
                numbers[field.Key] = d;
            }
        }

        // The project id and entry id travel with the inputs so the calculator page can tie its
        // result back to this entry.
        Frame.Navigate(typeof(Pages.Calc.CalculatorPage), new CalcNavArg
        {
            Id = c.CalcId,
            Numbers = numbers,
            Choices = choices,
            SourceNote = "Inputs restored from project \"" + _project?.Name + "\".",
            ProjectId = _project?.Id,
            ProjectCalcEntryId = c.Id,
        });
    }

    private async void Export_Click(object sender, RoutedEventArgs e)
    {
        if (_project is null) return;
        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = $"{_project.Name} - {DateTime.Now:yyyy-MM-dd}",
        };
        picker.FileTypeChoices.Add("PDF document", new List<string> { ".pdf" });
        // In a desktop WinUI app the picker must be bound to the main window handle before it is
        // shown.
        WinRT.Interop.InitializeWithWindow.Initialize(picker, App.MainWindowHandle);

        var file = await picker.PickSaveFileAsync();
        // A null file means the picker was cancelled.
        if (file is null) return;

        try
        {
            // Copying to a local means the background lambda uses the project that was current
            // when the click happened.
            var project = _project;
            await System.Threading.Tasks.Task.Run(() => ProjectReport.Generate(file.Path, project));
            // Once generation finishes, the file is opened with its default app.
            await Windows.System.Launcher.LaunchFileAsync(file);
        }
        catch (Exception ex)
        {
            Show(InfoBarSeverity.Error, "Export failed", ex.Message);
        }
    }

    // Writes the project report to the temp folder and hands it to the share helper.
    private async void Share_Click(object sender, RoutedEventArgs e)
    {
        if (_project is null) return;
        try
        {
            // CreateDirectory does nothing if the folder already exists.
            var dir = Path.Combine(Path.GetTempPath(), "PRIRONOR JalsaVo");
            Directory.CreateDirectory(dir);
            // Each run of invalid file-name characters is split out and rejoined with underscores,
            // so "A/B" becomes "A_B".
            string safe = string.Join("_", _project.Name.Split(Path.GetInvalidFileNameChars()));
            string path = Path.Combine(dir, $"{safe} - {DateTime.Now:yyyy-MM-dd}.pdf");

            var project = _project;
            await System.Threading.Tasks.Task.Run(() => ProjectReport.Generate(path, project));

            await ShareHelper.ShareFileAsync(
                App.MainWindowHandle,
                path,
                _project.Name + " - Engineering report",
                $"{_project.Calcs.Count} calculation(s)");
        }
        catch (Exception ex)
        {
            Show(InfoBarSeverity.Error, "Could not share the report", ex.Message);
        }
    }

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (_project is null) return;
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Delete project",
            Content = $"Delete \"{_project.Name}\" and its {_project.Calcs.Count} calculation(s)? This cannot be undone.",
            PrimaryButtonText = "Delete",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
            FlowDirection = FlowDirection.LeftToRight,
        };
        // Any result other than the primary one, such as Cancel or Escape, leaves the project
        // untouched.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        ProjectStore.Delete(_project.Id);
        // With no page to go back to, the page navigates to the project list instead.
        if (Frame.CanGoBack) Frame.GoBack();
        else Frame.Navigate(typeof(ProjectsPage));
    }

    /// <summary>
    /// A single InfoBar is reused, so each call replaces the previous message.
    /// </summary>
    private void Show(InfoBarSeverity severity, string title, string message)
    {
        StatusBar.Severity = severity;
        StatusBar.Title = title;
        StatusBar.Message = message;
        StatusBar.IsOpen = true;
    }
}
