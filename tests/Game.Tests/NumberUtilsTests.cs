/*
 * Pins the invariant culture and checks both formatters against fixed strings: Format drops
 * fractions below a million and shortens larger values with a suffix, and SpecialFormat keeps
 * three decimals.
 */
using Xunit;

/// <summary>
/// Money and gum formatting across the suffixes.
/// </summary>
public class NumberUtilsTests
{
    [Theory]
    [InlineData(999_999.9, "999,999")]
    [InlineData(2_345_678, "2.35M")]
    [InlineData(5e37, "50000Dc")]
    public void FormatShortensWithSuffix(double value, string expected)
    {
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Assert.Equal(expected, NumberUtils.Format(value));
    }

    [Fact]
    public void SpecialFormatKeepsThreeDecimals()
    {
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        Assert.Equal("2.500M", NumberUtils.SpecialFormat(2_500_000));
    }
}
