using Torlalia.Core.Symbols;

namespace Torlalia.Serialization.Mapping;

/// <summary>
/// Maps <see cref="LineStyle"/> to and from the fixed token vocabulary the ratified schemas use
/// (<c>solid</c> / <c>dashed</c> / <c>dash-dot</c>).
/// </summary>
internal static class StyleTokens
{
    /// <summary>
    /// Solid and any other style write no token, so the property is left out under the
    /// null-omitting options and reads back as solid.
    /// </summary>
    internal static string? ToToken(LineStyle style) => style switch
    {
        LineStyle.Dashed => "dashed",
        LineStyle.DashDot => "dash-dot",
        _ => null,
    };

    /// <summary>
    /// A missing token means solid; anything outside the three known tokens is rejected with the
    /// part name so the error points at the offending graphic.
    /// </summary>
    internal static LineStyle FromToken(string? token, string partName) => token switch
    {
        null or "solid" => LineStyle.Solid,
        "dashed" => LineStyle.Dashed,
        "dash-dot" => LineStyle.DashDot,
        _ => throw new ProjectFormatException($"{partName}: unknown line style \"{token}\"."),
    };
}
