/*
 * Builds one card per sheet of the category whose id arrives as the navigation parameter. Each
 * card starts or stops a sync session through SheetSyncManager, keyed by the sheet's share URL.
 * The button label and status line are read from the manager when the card is built, so sessions
 * still running are shown when the page is opened again. During start, status text comes from
 * progress reports; afterwards it comes from the session's Status event, which Follow subscribes
 * and OnNavigatedFrom unsubscribes, leaving sessions themselves running.
 */
using JalsaVo.OneDrive;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.UI;

namespace JalsaVo.Pages;

/// <summary>Lists all the sheets in one OneDrive category. Each card has an "Open & Sync" button.</summary>
public sealed partial class SheetsListPage : Page
{
    public SheetsListPage() => InitializeComponent();

    // Status handlers this page added to running sessions, removed when the page is left.
    private readonly List<(SheetSession Session, Action<string> Handler)> _followed = new();

    protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // Sessions can outlive the page, and each handler holds this page's TextBlock, so
        // unsubscribing stops updates to a page no longer shown.
        foreach (var (session, handler) in _followed) session.Status -= handler;
        _followed.Clear();
    }

    // Shows a session's status lines on this card. TryEnqueue moves each Status update onto this
    // page's UI thread, whichever thread raises it.
    private void Follow(SheetSession session, TextBlock status)
    {
        Action<string> handler = s => DispatcherQueue.TryEnqueue(() => status.Text = s);
        session.Status += handler;
        // Keeping the exact delegate instance is what lets OnNavigatedFrom remove it; a new lambda
        // with the same body would not unsubscribe.
        _followed.Add((session, handler));
    }

    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // A missing or non-string parameter becomes an empty id; if the lookup yields null, the
        // title falls back to "Sheets" and the list is empty.
        var catId = e.Parameter as string ?? "";

        var cat = SheetCatalog.Load().Category(catId);
        TitleText.Text = cat?.Name ?? "Sheets";

        // The warning only informs: cards are still built, and ToggleAsync repeats this check on
        // every click.
        if (!OneDriveConfig.IsConfigured)
        {
            ConfigBar.Severity = InfoBarSeverity.Warning;
            ConfigBar.Title = "OneDrive not configured";
            ConfigBar.Message = "Add the Azure Client ID to enable opening and auto-uploading. Sheets are listed but cannot be opened yet.";
            ConfigBar.IsOpen = true;
        }

        var list = cat?.Sheets ?? new List<SheetEntry>();
        if (list.Count == 0)
        {
            SheetsPanel.Children.Add(new TextBlock
            {
                Text = "No sheets in this category yet. Add them to sheets.json.",
                Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
                Margin = new Thickness(0, 8, 0, 0)
            });
            return;
        }

        foreach (var s in list)
            SheetsPanel.Children.Add(BuildCard(s));
    }

    private Border BuildCard(SheetEntry sheet)
    {
        var row = new Grid { ColumnSpacing = 16, VerticalAlignment = VerticalAlignment.Center };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var icon = new Border
        {
            Width = 40, Height = 40, CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(Color.FromArgb(255, 22, 163, 74)),
            Child = new FontIcon { Glyph = char.ConvertFromUtf32(0xE8A5), FontSize = 18, Foreground = new SolidColorBrush(Microsoft.UI.Colors.White) }
        };
        Grid.SetColumn(icon, 0);

        var status = new TextBlock
        {
            FontSize = 12,
            Foreground = (Brush)Application.Current.Resources["AccentTextFillColorPrimaryBrush"],
            Visibility = Visibility.Collapsed,
            TextWrapping = TextWrapping.Wrap
        };

        var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        info.Children.Add(new TextBlock { Text = sheet.Name, FontWeight = FontWeights.SemiBold, FontSize = 15 });
        if (!string.IsNullOrWhiteSpace(sheet.Subtitle))
            info.Children.Add(new TextBlock { Text = sheet.Subtitle, FontSize = 12, Opacity = 0.65 });
        info.Children.Add(status);
        Grid.SetColumn(info, 1);

        // Checking the manager here makes a card for a session started earlier show "Stop & Save"
        // with its status line visible.
        var btn = new Button
        {
            Content = SheetSyncManager.IsActive(sheet.ShareUrl) ? "Stop & Save" : "Open & Sync",
            MinWidth = 130, VerticalAlignment = VerticalAlignment.Center
        };
        if (SheetSyncManager.IsActive(sheet.ShareUrl)) status.Visibility = Visibility.Visible;
        // Re-attaching to a running session leaves the status text empty until that session raises
        // its next Status event.
        if (SheetSyncManager.Get(sheet.ShareUrl) is { } running) Follow(running, status);
        btn.Click += async (_, _) => await ToggleAsync(sheet, btn, status);
        Grid.SetColumn(btn, 2);

        row.Children.Add(icon);
        row.Children.Add(info);
        row.Children.Add(btn);

        return new Border
        {
            Padding = new Thickness(16),
            CornerRadius = new CornerRadius(12),
            Background = (Brush)Application.Current.Resources["CardBackgroundFillColorDefaultBrush"],
            BorderBrush = (Brush)Application.Current.Resources["CardStrokeColorDefaultBrush"],
            BorderThickness = new Thickness(1),
            Child = row
        };
    }

    private async Task ToggleAsync(SheetEntry sheet, Button btn, TextBlock status)
    {
        if (!OneDriveConfig.IsConfigured)
        {
            await Dialog("OneDrive not configured", "Add the Azure Client ID first to open sheets.");
            return;
        }
        if (string.IsNullOrWhiteSpace(sheet.ShareUrl))
        {
            status.Visibility = Visibility.Visible;
            status.Text = "This sheet has no OneDrive link.";
            return;
        }

        // Disabling the button across the await blocks a second click from toggling the same sheet
        // twice; finally re-enables it even after an error.
        btn.IsEnabled = false;
        status.Visibility = Visibility.Visible;
        try
        {
            // The branch follows the manager's current state rather than the button label.
            if (SheetSyncManager.IsActive(sheet.ShareUrl))
            {
                status.Text = "Saving & stopping…";
                await SheetSyncManager.StopAsync(sheet.ShareUrl);
                status.Text = "Stopped. Changes saved to OneDrive.";
                btn.Content = "Open & Sync";
            }
            else
            {
                // A Progress created on the UI thread posts its callbacks back there, so this
                // lambda can set Text directly.
                var progress = new Progress<string>(s => status.Text = s);
                var session = await SheetSyncManager.StartAsync(
                    sheet.ShareUrl, App.MainWindowHandle, progress);
                // Following starts only after StartAsync returns; if it throws, no handler is
                // added and the label stays "Open & Sync".
                Follow(session, status);
                btn.Content = "Stop & Save";
            }
        }
        catch (Exception ex)
        {
            // The label is not changed here, so after a failure it still matches the last
            // successful toggle.
            status.Text = "Error: " + ex.Message;
        }
        finally
        {
            btn.IsEnabled = true;
        }
    }

    private async Task Dialog(string title, string message)
    {
        // A ContentDialog in WinUI needs a XamlRoot before ShowAsync; this uses the page's own
        // root.
        var dlg = new ContentDialog { XamlRoot = XamlRoot, Title = title, Content = message, CloseButtonText = "OK" };
        await dlg.ShowAsync();
    }
}
