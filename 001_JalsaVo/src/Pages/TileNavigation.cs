using JalsaVo.Models;
using JalsaVo.Pages.Calc;
using Microsoft.UI.Xaml.Controls;

namespace JalsaVo.Pages;

/// <summary>Runs the action attached to a <see cref="NavTile"/>:
/// open a page, open a calculator, or show the "under development" dialog.</summary>
internal static class TileNavigation
{
    public static async void Open(Frame frame, object clicked)
    {
        // A missing frame or a clicked item that is not a NavTile is ignored.
        if (frame == null || clicked is not NavTile tile) return;

        // TargetPage wins over CalcId; the dialog appears only when neither is set.
        if (tile.TargetPage != null)
        {
            frame.Navigate(tile.TargetPage, tile.NavParam);
            return;
        }
        if (!string.IsNullOrEmpty(tile.CalcId))
        {
            frame.Navigate(typeof(CalculatorPage), tile.CalcId);
            return;
        }

        // Fallback for anything not hooked up yet.
        var dialog = new ContentDialog
        {
            Title = tile.Title,
            Content = "This feature is under development and will be added soon.",
            CloseButtonText = "OK",
            XamlRoot = frame.XamlRoot
        };
        await dialog.ShowAsync();
    }
}
