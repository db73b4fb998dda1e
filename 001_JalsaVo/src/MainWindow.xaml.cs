using System;
using System.Linq;
using JalsaVo.Licensing;
using JalsaVo.Pages;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace JalsaVo;

// The work window: a NavigationView over one Frame. Pages navigate that Frame themselves
// (tiles, calculators, projects); Back goes back in it.
public sealed partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Title = AppInfo.ProductName;
        ContentFrame.Navigate(typeof(HomePage));
    }

    private static Type? PageFor(object? tag) => tag switch
    {
        "Home" => typeof(HomePage),
        "Electrical" => typeof(ElectricalPage),
        "Mechanical" => typeof(MechanicalPage),
        "ExcelSheets" => typeof(ExcelSheetsPage),
        "History" => typeof(HistoryPage),
        "Projects" => typeof(ProjectsPage),
        "About" => typeof(AboutPage),
        _ => null,
    };

    private void Nav_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
        var page = args.IsSettingsInvoked ? typeof(SettingsPage) : PageFor(args.InvokedItemContainer?.Tag);
        if (page != null && ContentFrame.CurrentSourcePageType != page)
            ContentFrame.Navigate(page);
    }

    private void Nav_BackRequested(NavigationView sender, NavigationViewBackRequestedEventArgs args)
    {
        if (ContentFrame.CanGoBack) ContentFrame.GoBack();
    }

    // Back is enabled while the frame has history; the selection follows the page when a menu item
    // shows it (a calculator keeps the section it was opened from).
    private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
    {
        Nav.IsBackEnabled = ContentFrame.CanGoBack;
        if (e.SourcePageType == typeof(SettingsPage))
            Nav.SelectedItem = Nav.SettingsItem;
        else if (Nav.MenuItems.Concat(Nav.FooterMenuItems).OfType<NavigationViewItem>()
                     .FirstOrDefault(i => PageFor(i.Tag) == e.SourcePageType) is { } item)
            Nav.SelectedItem = item;
    }
}
