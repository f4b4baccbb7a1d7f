/*
 * Turns doubles into short display strings. Values below a million are shown whole with digit
 * grouping, and larger ones are divided by a power of a thousand and given a suffix.
 */
using System;

public static class NumberUtils
{
    private static readonly string[] _suffixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc"};

    public static string Format(double num)
    {
        if (double.IsNaN(num) || double.IsInfinity(num))
            return num.ToString();

        if (num < 0)
            return "-" + Format(-num);

        // The cast to long truncates, so 999.9 shows as "999".
        if (num < 1_000_000)
            return ((long)num).ToString("N0");


        // This is the thousands exponent. For 2.5e9, log10 is 9.4, divided by 3 gives 3.13, and
        // the floor is 3, so the suffix is "B".
        int order = (int)Math.Floor(Math.Log10(num) / 3);
        if (order >= _suffixes.Length)
            order = _suffixes.Length - 1;

        double shortened = num / Math.Pow(10, order * 3);

        string result;
        // Fewer decimals as the value grows keeps about three significant digits.
        if (shortened >= 100)
            result = shortened.ToString("F0");
        else if (shortened >= 10)
            result = shortened.ToString("F1");
        else
            result = shortened.ToString("F2");

        // Trailing zeros and a bare point are dropped, so "2.50" becomes "2.5B".
        if (result.Contains("."))
            result = result.TrimEnd('0').TrimEnd('.');

        return result + _suffixes[order];
    }

    public static string SpecialFormat(double num)
    {
        if (double.IsNaN(num) || double.IsInfinity(num))
            return num.ToString();

        if (num < 0)
            return "-" + SpecialFormat(-num);

        if (num < 1_000_000)
            return ((long)num).ToString("N0");


        int order = (int)Math.Floor(Math.Log10(num) / 3);
        if (order >= _suffixes.Length)
            order = _suffixes.Length - 1;

        double shortened = num / Math.Pow(10, order * 3);

        // Always three decimals, untrimmed: 2.5e9 becomes "2.500B".
        return shortened.ToString("F3") + _suffixes[order];

    }
}
