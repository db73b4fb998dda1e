/*
 * Shows the mechanical calculator menu. The constructor loads the XAML and binds a fixed list of
 * seven tiles to TilesView. Clicking a tile passes that tile and this page's Frame to
 * TileNavigation.Open.
 */
using System.Collections.Generic;
using JalsaVo.Models;
using Microsoft.UI.Xaml.Controls;

namespace JalsaVo.Pages;

public sealed partial class MechanicalPage : Page
{
    public MechanicalPage()
    {
        // InitializeComponent must run first because it creates the TilesView field; without it,
        // the next line would fail on a null reference.
        InitializeComponent();
        TilesView.ItemsSource = BuildTiles();
    }

    /// <summary>
    /// A new list is built for each page instance. Each tile's colour is given as a hex string to
    /// NavTile.Accent, and some tiles share a glyph code.
    /// </summary>
    private static List<NavTile> BuildTiles() => new()
    {
        new NavTile { Title = "Cooling Load",    Subtitle = "Cooling Load",              GlyphCode = 0xE8EF, AccentBrush = NavTile.Accent("#0891B2"), CalcId = "cooling-load"  },
        new NavTile { Title = "Air Changes",     Subtitle = "Air Changes Per Hour",      GlyphCode = 0xE90F, AccentBrush = NavTile.Accent("#0EA5E9"), CalcId = "ach"           },
        new NavTile { Title = "Duct Sizing",     Subtitle = "Duct Sizing",               GlyphCode = 0xE90F, AccentBrush = NavTile.Accent("#2563EB"), CalcId = "duct"          },
        new NavTile { Title = "Chilled Water Pipe", Subtitle = "Chilled Water Pipe Sizing", GlyphCode = 0xE71B, AccentBrush = NavTile.Accent("#0D9488"), CalcId = "chilled-pipe" },
        new NavTile { Title = "Fan Selection",   Subtitle = "Fan Selection",             GlyphCode = 0xE90F, AccentBrush = NavTile.Accent("#7C3AED"), CalcId = "fan"           },
        new NavTile { Title = "Heat Loss",       Subtitle = "Heat Loss / Heating",       GlyphCode = 0xE8EF, AccentBrush = NavTile.Accent("#EA580C"), CalcId = "heat-loss"     },
        new NavTile { Title = "Pump Sizing",     Subtitle = "Pump Sizing",               GlyphCode = 0xE90F, AccentBrush = NavTile.Accent("#DC2626"), CalcId = "pump"          },
    };

    /// <summary>
    /// ClickedItem is the NavTile instance from the bound list, passed on as an object.
    /// </summary>
    private void TilesView_ItemClick(object sender, ItemClickEventArgs e) =>
        TileNavigation.Open(Frame, e.ClickedItem);
}
