/*
 * Lists the stored projects as cards and lets the user create new ones. Each time the page is
 * navigated to, Reload reads ProjectStore.All() and rebuilds one card per project, and each card's
 * Open button passes that project's Id to ProjectPage. The New project button opens a dialog of
 * text fields, and its primary-button handler keeps the dialog open while the name is blank. Only
 * a confirmed dialog stores the project and reloads the list.
 */
using JalsaVo.Projects;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Linq;

namespace JalsaVo.Pages;

/// <summary>Projects home: list + new project.</summary>
public sealed partial class ProjectsPage : Page
{
    public ProjectsPage() => InitializeComponent();

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Rebuilding here means the list matches the store whenever the page is shown again.
        Reload();
    }

    private void Reload()
    {
        // Clearing first keeps cards from piling up across repeated reloads.
        ProjectsPanel.Children.Clear();
        var projects = ProjectStore.All();
        EmptyText.Visibility = projects.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        foreach (var p in projects)
            ProjectsPanel.Children.Add(Card(p));
    }

    private Border Card(Project p)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var text = new StackPanel { Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(new TextBlock { Text = p.Name, FontSize = 16, FontWeight = FontWeights.SemiBold });

        // Blank parts are dropped before joining, so a client of "X" with no location gives just
        // "X" and no separator, and if both are blank the line is skipped.
        var meta = string.Join("  ·  ", new[] { p.Client, p.Location }.Where(s => !string.IsNullOrWhiteSpace(s)));
        if (!string.IsNullOrWhiteSpace(meta))
            text.Children.Add(new TextBlock
            {
                Text = meta,
                FontSize = 12.5,
                Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
            });
        text.Children.Add(new TextBlock
        {
            Text = $"{p.Calcs.Count} calculation(s)  ·  created {p.CreatedAt:yyyy-MM-dd}",
            FontSize = 11.5,
            Foreground = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["TextFillColorTertiaryBrush"],
        });

        var open = new Button { Content = "Open", VerticalAlignment = VerticalAlignment.Center };
        // The lambda captures this card's p, so each button opens its own project.
        open.Click += (_, _) => Frame.Navigate(typeof(ProjectPage), p.Id);
        // Column 1 is the Auto-width column, so the text takes the remaining star width.
        Grid.SetColumn(open, 1);

        g.Children.Add(text);
        g.Children.Add(open);

        return new Border
        {
            Child = g,
            Padding = new Thickness(20),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
        };
    }

    private async void NewProject_Click(object sender, RoutedEventArgs e)
    {
        var name = Field("Project name", "e.g. Villa - Dokki");
        var client = Field("Client (optional)");
        var location = Field("Location (optional)");
        var notes = Field("Notes (optional)");
        // Multi-line notes need AcceptsReturn and a taller box.
        notes.AcceptsReturn = true;
        notes.Height = 70;

        var error = new InfoBar
        {
            Severity = InfoBarSeverity.Error,
            IsOpen = false,
            IsClosable = false,
            Title = "Name required",
            Message = "Enter a name for the project.",
        };

        var panel = new StackPanel { Spacing = 12, Width = 400 };
        panel.Children.Add(error);
        panel.Children.Add(name);
        panel.Children.Add(client);
        panel.Children.Add(location);
        panel.Children.Add(notes);

        var dlg = new ContentDialog
        {
            XamlRoot = XamlRoot,
            Title = "New project",
            Content = panel,
            PrimaryButtonText = "Create",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            FlowDirection = FlowDirection.LeftToRight,
        };

        // Setting args.Cancel keeps the dialog open, so ShowAsync never returns Primary for a
        // blank or whitespace-only name. The error bar, closed at first, is opened instead.
        dlg.PrimaryButtonClick += (_, args) =>
        {
            if (string.IsNullOrWhiteSpace(name.Text))
            {
                error.IsOpen = true;
                args.Cancel = true;
            }
        };

        // Cancel or any other dismissal creates nothing and leaves the list as it is.
        if (await dlg.ShowAsync() == ContentDialogResult.Primary)
        {
            // The name has already been checked as non-blank, so its trimmed value is never empty.
            ProjectStore.Create(name.Text.Trim(), client.Text.Trim(), location.Text.Trim(), notes.Text.Trim());
            Reload();
        }
    }

    /// <summary>
    /// A stretched, left-to-right text box with an empty placeholder unless one is given.
    /// </summary>
    private static TextBox Field(string header, string placeholder = "") => new()
    {
        Header = header,
        PlaceholderText = placeholder,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        FlowDirection = FlowDirection.LeftToRight,
    };
}
