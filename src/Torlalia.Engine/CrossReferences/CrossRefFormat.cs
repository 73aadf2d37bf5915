using System.Text.RegularExpressions;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.CrossReferences;

/// <summary>Expands the tokens of an automatic cross-reference into its display text.</summary>
/// <remarks>
/// The page is a FIRST-CLASS fact of this formatting: keeping the display content and the destination
/// together is what prevents the two from drifting apart silently.
/// </remarks>
public static partial class CrossRefFormat
{
    public const string PageToken = "page";
    public const string ColumnToken = "column";
    public const string RowToken = "row";
    public const string ZoneToken = "zone";

    public static string Render(string template, Page page, GridZone zone)
    {
        ArgumentNullException.ThrowIfNull(page);

        return Render(template, page.Number, zone);
    }

    /// <summary>Renders <paramref name="template"/>, leaving any unrecognised token exactly as written.</summary>
    public static string Render(string template, int pageNumber, GridZone zone)
    {
        return Render(template, TokensFor(pageNumber, zone));
    }

    /// <summary>Renders <paramref name="template"/> against named tokens, leaving unknown ones as written.</summary>
    public static string Render(string template, IReadOnlyDictionary<string, string> tokens)
    {
        ArgumentNullException.ThrowIfNull(tokens);

        // An empty template gives an empty string; a null template also gives an empty string, not
        // an exception.
        if (string.IsNullOrEmpty(template))
        {
            return string.Empty;
        }

        // Group 1 is the bare token name; a token with no entry is returned exactly as matched,
        // braces included.
        return TokenPattern().Replace(template, match =>
            tokens.TryGetValue(match.Groups[1].Value, out string? value) ? value : match.Value);
    }

    public static IReadOnlyDictionary<string, string> TokensFor(int pageNumber, GridZone zone)
    {
        // Lookup ignores case, so "{Page}" and "{PAGE}" also expand. A custom dictionary passed to
        // the other overload keeps its own comparer.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [PageToken] = pageNumber.ToString(),
            [ColumnToken] = zone.Column,
            [RowToken] = zone.Row,
            [ZoneToken] = zone.Label,
        };
    }

    /// <summary>
    /// \w matches only letters, digits and underscore, so a name with a space or hyphen is never
    /// treated as a token.
    /// </summary>
    [GeneratedRegex(@"\{(\w+)\}")]
    private static partial Regex TokenPattern();
}
