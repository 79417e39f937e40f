/*
 * Formats a color as six uppercase hex digits, RRGGBB, dropping alpha.
 */
using System.Windows.Media;

namespace BelbeVo.Extensions;

public static class ColorExtensions
{
    public static string ToHexString(this Color color) => $"{color.R:X2}{color.G:X2}{color.B:X2}";
}
