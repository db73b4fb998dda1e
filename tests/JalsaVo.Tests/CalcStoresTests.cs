using JalsaVo.History;
using JalsaVo.Models.Calc;

namespace JalsaVo.Tests;

public class CalcStoresTests
{
    [Fact]
    public void History_keeps_the_newest_200_first_reads_them_back_after_a_reload_and_clears()
    {
        CalcHistory.Clear();
        for (var i = 0; i <= 200; i++)
            CalcHistory.Add(new HistoryEntry { CalcId = "run" + i, Results = [new HistRow { Label = "I", Value = i + " A", Emphasize = true }] });

        TestEnv.Reload(typeof(CalcHistory));
        var all = CalcHistory.All();
        Assert.Equal(200, all.Count);
        Assert.Equal(("run200", "200 A"), (all[0].CalcId, all[0].Highlight));
        Assert.Equal("run1", all[^1].CalcId);

        CalcHistory.Clear();
        TestEnv.Reload(typeof(CalcHistory));
        Assert.Empty(CalcHistory.All());
    }

    [Fact]
    public void A_pin_replaces_its_twin_OfType_filters_by_quantity_and_Remove_takes_the_instance()
    {
        PinnedValues.Clear();
        PinnedValues.Pin(new PinnedValue { Name = "Ik''", RawValue = 20, Quantity = Quantity.FaultCurrentKa, SourceTool = "Short Circuit" });
        PinnedValues.Pin(new PinnedValue { Name = "I", RawValue = 100, Quantity = Quantity.CurrentA, SourceTool = "Load Calculation" });
        var twin = new PinnedValue { Name = "Ik''", RawValue = 25, Quantity = Quantity.FaultCurrentKa, SourceTool = "Short Circuit" };
        PinnedValues.Pin(twin);
        // The same name from another tool is no twin.
        PinnedValues.Pin(new PinnedValue { Name = "Ik''", RawValue = 4, Quantity = Quantity.FaultCurrentKa, SourceTool = "Transformer" });

        Assert.Equal([4.0, 25.0, 100.0], PinnedValues.All().Select(p => p.RawValue));
        Assert.Equal([4.0, 25.0], PinnedValues.OfType(Quantity.FaultCurrentKa).Select(p => p.RawValue));
        Assert.Equal(100, Assert.Single(PinnedValues.OfType(Quantity.CurrentA)).RawValue);
        Assert.Empty(PinnedValues.OfType(Quantity.None));

        PinnedValues.Remove(new PinnedValue { Name = "I", RawValue = 100, Quantity = Quantity.CurrentA, SourceTool = "Load Calculation" });
        PinnedValues.Remove(twin);
        TestEnv.Reload(typeof(PinnedValues));
        Assert.Equal([4.0, 100.0], PinnedValues.All().Select(p => p.RawValue));
    }
}
