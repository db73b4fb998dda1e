/*
 * Shows the saved calculation history as a stack of expandable entries built in code, and lets the
 * user export one entry to PDF or clear the whole list. Each navigation to the page and each
 * confirmed clear calls Reload, which empties ListPanel and rebuilds it from CalcHistory.All, so
 * the page keeps no entry state of its own between loads. BuildEntry assembles each entry from the
 * SectionLabel and Kv helpers. Its Export button hands that entry to ExportAsync, which copies it
 * into report data, asks for a save path, writes the PDF off the UI thread and then opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalsaVo.History;
using JalsaVo.Reporting;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage.Pickers;
using Windows.System;
using WinRT.Interop;

namespace JalsaVo.Pages;

public sealed partial class HistoryPage : Page
{
    public HistoryPage()
    {
        this.InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Reloading on every navigation picks up calculations saved since the page was last shown.
        Reload();
    }

    void Reload()
    {
        // Clearing first keeps a repeated reload from stacking duplicate entries under the old
        // ones.
        ListPanel.Children.Clear();
        var entries = CalcHistory.All();
        // Clear is enabled only when there is at least one entry to remove.
        ClearButton.IsEnabled = entries.Count > 0;

        if (entries.Count == 0)
        {
            // With no entries, a single placeholder message is the only child and the method
            // returns before any expander is built.
            ListPanel.Children.Add(new TextBlock
            {
                Text = "No calculations yet. Run a calculation and it will appear here.",
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                Margin = new Thickness(0, 8, 0, 0),
            });
            return;
        }

        foreach (var entry in entries)
            ListPanel.Children.Add(BuildEntry(entry));
    }

    Expander BuildEntry(HistoryEntry entry)
    {
        // The star column holds the title and timestamp and takes the leftover width, while the
        // auto column keeps the highlight value at its natural width on the right.
        var header = new Grid { Padding = new Thickness(0, 2, 12, 2) };
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var left = new StackPanel { Spacing = 1, VerticalAlignment = VerticalAlignment.Center };
        left.Children.Add(new TextBlock
        {
            Text = entry.Title,
            FontWeight = FontWeights.SemiBold,
            FontSize = 15,
        });
        left.Children.Add(new TextBlock
        {
            Text = entry.Timestamp.ToString("yyyy-MM-dd HH:mm"),
            FontSize = 12,
            Opacity = 0.6,
        });
        Grid.SetColumn(left, 0);

        var hero = new TextBlock
        {
            Text = entry.Highlight,
            FontWeight = FontWeights.Bold,
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"],
        };
        Grid.SetColumn(hero, 1);

        header.Children.Add(left);
        header.Children.Add(hero);

        var detail = new StackPanel { Spacing = 10, Padding = new Thickness(0, 8, 0, 4) };

        // An empty list gets neither a section label nor rows, so an entry can show only one
        // section or none at all.
        if (entry.Inputs.Count > 0)
        {
            detail.Children.Add(SectionLabel("Inputs"));
            foreach (var row in entry.Inputs)
                detail.Children.Add(Kv(row));
        }

        if (entry.Results.Count > 0)
        {
            detail.Children.Add(SectionLabel("Results"));
            foreach (var row in entry.Results)
                detail.Children.Add(Kv(row));
        }

        // Trim strips spaces and colons from both ends. A null or empty StatusTitle gives ":
        // message", and trimming removes the leading colon so only the message shows.
        if (!string.IsNullOrWhiteSpace(entry.StatusMessage))
            detail.Children.Add(new TextBlock
            {
                Text = (entry.StatusTitle + ": " + entry.StatusMessage).Trim(' ', ':'),
                FontSize = 12,
                Opacity = 0.7,
                TextWrapping = TextWrapping.Wrap,
            });

        var export = new Button
        {
            Content = "Export PDF",
            Margin = new Thickness(0, 6, 0, 0),
        };
        // Each button's lambda captures its own entry, so a click exports the entry that the
        // button was built for.
        export.Click += async (_, _) => await ExportAsync(entry);
        detail.Children.Add(export);

        return new Expander
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Header = header,
            Content = detail,
        };
    }

    static TextBlock SectionLabel(string text) =>
        new()
        {
            Text = text,
            FontWeight = FontWeights.SemiBold,
            FontSize = 13,
            Opacity = 0.8,
            Margin = new Thickness(0, 4, 0, 0),
        };

    /// <summary>
    /// The label fills the star column and the value sits right-aligned in the auto column. The
    /// value is bold when Emphasize is set and semibold otherwise.
    /// </summary>
    static Grid Kv(HistRow row)
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var label = new TextBlock { Text = row.Label, Opacity = 0.7 };
        var value = new TextBlock
        {
            Text = row.Value,
            FontWeight = row.Emphasize ? FontWeights.Bold : FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        Grid.SetColumn(value, 1);

        grid.Children.Add(label);
        grid.Children.Add(value);
        return grid;
    }

    async System.Threading.Tasks.Task ExportAsync(HistoryEntry entry)
    {
        // Inputs, results and steps are mapped into the report's own row and step types, while
        // Assumptions and Standards are assigned directly without mapping.
        var data = new CalcReportData
        {
            Title = entry.Title,
            Subtitle = entry.Subtitle,
            Reference = entry.Reference,
            GeneratedAt = entry.Timestamp,
            Inputs = entry.Inputs.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
            Results = entry.Results.Select(r => new CalcReportRow(r.Label, r.Value, r.Emphasize)).ToList(),
            Steps = entry.Steps.Select(s => new CalcReportStep(s.Label, s.Value)).ToList(),
            Assumptions = entry.Assumptions,
            Standards = entry.Standards,
            StatusTitle = entry.StatusTitle,
            StatusMessage = entry.StatusMessage,
        };

        var picker = new FileSavePicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            SuggestedFileName = $"{entry.Title} - {entry.Timestamp:yyyy-MM-dd}",
        };
        picker.FileTypeChoices.Add("PDF document", new List<string> { ".pdf" });
        // In a desktop WinUI app, a FileSavePicker must be bound to a window handle before it is
        // shown, and App.MainWindowHandle provides that handle.
        InitializeWithWindow.Initialize(picker, App.MainWindowHandle);

        var file = await picker.PickSaveFileAsync();
        // A null file means the user cancelled the picker, so nothing is written.
        if (file == null) return;

        try
        {
            // The PDF is written on a thread-pool thread so the UI stays responsive. The report
            // data was already built on the UI thread before this point.
            await System.Threading.Tasks.Task.Run(() => CalcReport.Generate(file.Path, data));
            await Launcher.LaunchFileAsync(file);
        }
        catch (Exception ex)
        {
            // Any failure in writing or launching the file is shown in a dialog with the exception
            // message instead of escaping the click handler.
            await new ContentDialog { XamlRoot = XamlRoot, Title = "Could not export PDF", Content = ex.Message, CloseButtonText = "OK" }.ShowAsync();
        }
    }

    async void Clear_Click(object sender, RoutedEventArgs e)
    {
        // Setting DefaultButton to Close makes Cancel the default choice, so this permanent
        // removal needs an explicit click on Clear.
        var dialog = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "Clear history?",
            Content = "This permanently removes all saved calculations on this device.",
            PrimaryButtonText = "Clear",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close,
        };
        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            CalcHistory.Clear();
            // Reloading after the clear shows the empty-state message and disables the Clear
            // button.
            Reload();
        }
    }
}
