/*
 * Converts between byte counts and text such as 1.5 MB, stepping by 1024 through the units B, KB,
 * MB, GB and TB.
 */
using System;
using System.Globalization;

namespace SwiftHub.Utils;

public static class SizeHelper
{
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    public static string FormatSize(this long bytes)
    {
        double size = bytes;
        int unitIndex = 0;

        // Divides until the size is below 1024 or the unit is TB. For example, 1572864 becomes
        // 1536 KB and then 1.5 MB, and sizes past TB stay in TB.
        while (size >= 1024 && unitIndex < Units.Length - 1)
        {
            size /= 1024;
            unitIndex++;
        }

        // The format 0.## keeps at most two decimals and drops trailing zeros, so 1.50 prints as
        // 1.5.
        return $"{size:0.##} {Units[unitIndex]}";
    }

    public static long ParseSize(this string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            throw new ArgumentException("input");

        input = input.Trim();

        // Exactly a number and a unit separated by spaces are required, so 1.5MB without a space
        // is rejected.
        var parts = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2)
            throw new FormatException("Invalid size format");

        double value = double.Parse(parts[0], CultureInfo.InvariantCulture);

        // The unit is upper-cased first, so kb and KB both give index 1.
        int unitIndex = Array.IndexOf(Units, parts[1].ToUpperInvariant());
        if (unitIndex < 0)
            throw new FormatException("Unknown unit");

        // Multiplies once per unit step, so 1.5 MB is 1.5 × 1024 × 1024 = 1572864.
        for (int i = 0; i < unitIndex; i++)
            value *= 1024;

        // The value is rounded to a whole byte, so 0.4 B parses as 0.
        return (long)Math.Round(value);
    }
}
