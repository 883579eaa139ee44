/*
 * Fixes how Tools.ValueToDouble accepts or refuses numbers and text, and how Tools.ValueToString
 * formats a number.
 */
using System;
using System.Globalization;
using Xunit;

namespace PelvizaBaseControls.Tests;

public class ToolsTests
{
    /// <summary>
    /// Both comma and point act as the decimal separator. Outer spaces are trimmed, exponents are
    /// read, and an inner space counts as a group separator, so "1 000,5" gives 1000.5. Numeric
    /// values pass through unchanged and are compared to 9 decimals.
    /// </summary>
    [Theory]
    [InlineData("1,5", 1.5)]
    [InlineData("1.5", 1.5)]
    [InlineData(" -2,25e3 ", -2250)]
    [InlineData("1 000,5", 1000.5)]
    [InlineData(7, 7)]
    [InlineData(0.25, 0.25)]
    public void ValueToDouble_TakesNumbersAndTextWithCommaOrPoint(object value, double expected)
    {
        Assert.True(Tools.ValueToDouble(value, out double result));
        Assert.Equal(expected, result, 9);
    }

    /// <summary>
    /// Refused values: text that is not a number, empty or blank text, a number followed by a unit,
    /// NaN, null and a bool.
    /// </summary>
    [Theory]
    [InlineData("abc")]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("1,5 В")]
    [InlineData("NaN")]
    [InlineData(null)]
    [InlineData(true)]
    public void ValueToDouble_RefusesTextAndEmpty(object? value) =>
        Assert.False(Tools.ValueToDouble(value!, out _));

    [Fact]
    public void ValueToDouble_RefusesDBNull() => Assert.False(Tools.ValueToDouble(DBNull.Value, out _));

    [Fact]
    public void ValueToString_GivesTwoDecimalsInTheUserCulture()
    {
        CultureInfo saved = CultureInfo.CurrentCulture;
        // ru-RU uses a comma, so -45.678 is rounded to two decimals as "-45,68". The formatted 3
        // then parses back to 3.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        try
        {
            Assert.Equal("-45,68", Tools.ValueToString(-45.678));
            Assert.True(Tools.ValueToDouble(Tools.ValueToString(3), out double back));
            Assert.Equal(3, back);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }
}
