using JalsaVo.Pages.Calc;

namespace JalsaVo.Tests;

// IsEquation decides whether CalculatorPage's SplitFormula lays the text after a bullet's colon out
// as math or keeps the bullet as prose.
public class MathRendererTests
{
    [Theory]
    [InlineData("q = g * l")]                             // relation
    [InlineData("dU = 4.2 V (OK)")]                       // relation with unit and status tag
    [InlineData("2 * 1.5 kW")]                            // operator before a trailing unit
    [InlineData("sqrt(A)")]                               // function
    [InlineData("(a + b)^2")]
    public void FormulaIsEquation(string text) => Assert.True(MathRenderer.IsEquation(text));

    [Theory]
    [InlineData("1.2 m")]                                 // quantity with no operator
    [InlineData("PVC insulated")]                         // words that parse as value + unit
    [InlineData("30 (OK)")]
    [InlineData("IEC 60364-5-52")]                        // does not parse
    [InlineData("Limit = 5 % of nominal")]                // relation whose side does not parse
    [InlineData("a>=b")]                                  // separators need spaces around them
    public void ProseIsNotEquation(string text) => Assert.False(MathRenderer.IsEquation(text));
}
