/*
 * Fills the home view with a fixed list of three category tiles, each holding a title, subtitle,
 * glyph, accent brush and target page type. Clicking a tile passes it to TileNavigation.Open
 * together with this page's Frame.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using JalsaVo.Models;

namespace JalsaVo.Pages;

public sealed partial class HomePage : Page
{
    public HomePage()
    {
        this.InitializeComponent();
        // The tile list is built once in the constructor and never replaced afterwards.
        SectionsView.ItemsSource = BuildSections();
    }

    private static List<NavTile> BuildSections() =>
    [
        new NavTile
        {
            Title = "Electrical Engineering",
            Subtitle = "Voltage Drop · Cable · Loads",
            GlyphCode = 0xE945,
            AccentBrush = NavTile.Accent("#2563EB"),
            TargetPage = typeof(ElectricalPage),
        },
        new NavTile
        {
            Title = "Mechanical & HVAC",
            Subtitle = "Cooling Load · Duct · Pumps",
            GlyphCode = 0xE90F,
            AccentBrush = NavTile.Accent("#0891B2"),
            TargetPage = typeof(MechanicalPage),
        },
        new NavTile
        {
            Title = "Excel Sheets",
            Subtitle = "Excel Sheets · OneDrive",
            GlyphCode = 0xE8B7,
            AccentBrush = NavTile.Accent("#16A34A"),
            TargetPage = typeof(ExcelSheetsPage),
        }
    ];

    private void SectionsView_ItemClick(object sender, ItemClickEventArgs e)
    {
        // Because the items source is the NavTile list, ClickedItem is the NavTile itself, and it
        // is passed on unchanged.
        TileNavigation.Open(Frame, e.ClickedItem);
    }
}
