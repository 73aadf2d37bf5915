using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation;

/// <summary>
/// The two paint-colour vocabularies a harness page can be drawn in. A document
/// standard's <b>own</b> colours are its <see cref="WireStyle.WireTypeId"/>; a foreign
/// page's are a bare <see cref="WireStyle.ColourHexOverride"/> that no catalogue of that
/// page's standard knows. Hold to the own vocabulary and the second is invisible here.
/// </summary>
/// <remarks>
/// Each vocabulary is derived once from the wire-type catalogues, so the classification,
/// the active type ids and hexes, and the printed colour names all come from one place.
/// </remarks>
public static class ColourSchemes
{
    /// <summary>The harmonised family — the one a document starts in.</summary>
    private static readonly Family HarmonisedFamily = Family.Build(
        "harmonised",
        WireTypeSets.HarmonisedInstallation(),
        WireTypeSets.LegacyInstallation());

    /// <summary>The legacy family — what an imported harness carries.</summary>
    private static readonly Family LegacyFamily = Family.Build(
        "legacy AS/NZS",
        WireTypeSets.LegacyInstallation(),
        WireTypeSets.HarmonisedInstallation());

    /// <summary>
    /// The scheme a style instructs in, or null when it names neither.
    /// </summary>
    /// <remarks>
    /// Without a colour override the catalogued type id is the answer. With an override,
    /// the style is classified by its hex, but only when its type id is catalogued in one
    /// of the two vocabularies; otherwise it is left unclassified. Hexes both vocabularies
    /// share belong to neither active set and so are never classified.
    /// </remarks>
    public static WireColourScheme? Classify(WireStyle style)
    {
        ArgumentNullException.ThrowIfNull(style);

        // A whitespace-only override counts as no override, so the style falls back to its type id
        // alone.
        if (!string.IsNullOrWhiteSpace(style.ColourHexOverride))
        {
            // The type id gates the override: a style whose id is in neither active set stays
            // unclassified even when its hex would match.
            WireColourScheme? typed = SchemeOfTypeId(style.WireTypeId);
            // Once gated, the hex decides, so a harmonised id painted with a legacy-only hex
            // classifies as legacy.
            return typed is not null
                ? SchemeOfColourHex(style.ColourHexOverride)
                : null;
        }

        return SchemeOfTypeId(style.WireTypeId);
    }

    /// <summary>The ids a scheme's active colours travel under.</summary>
    public static IReadOnlyCollection<string> ActiveTypeIds(WireColourScheme scheme)
        => FamilyOf(scheme).ActiveTypeIds;

    /// <summary>The normalised hexes a scheme's colours are identified by — what a page's paint is compared against.</summary>
    public static IReadOnlyCollection<string> ActiveColourHexes(WireColourScheme scheme)
        => FamilyOf(scheme).ActiveHexes;

    /// <summary>A scheme's printed name.</summary>
    public static string Label(WireColourScheme scheme) => FamilyOf(scheme).Label;

    /// <summary>
    /// A scheme's <b>active</b> colour vocabulary, as a person would say it: the colour names
    /// of the same active wire types as <see cref="ActiveTypeIds"/>, joined with "/". Built
    /// once per family, from the catalogues — never a hardcoded list.
    /// </summary>
    public static string ActiveColourNames(WireColourScheme scheme)
        => FamilyOf(scheme).ActiveColourNames;

    /// <summary>The family of a scheme that names itself by type id; null when the id is in neither catalogue.</summary>
    private static WireColourScheme? SchemeOfTypeId(string wireTypeId)
        => HarmonisedFamily.ActiveTypeIds.Contains(wireTypeId)
            ? WireColourScheme.Harmonised
            : LegacyFamily.ActiveTypeIds.Contains(wireTypeId)
                ? WireColourScheme.Legacy
                : null;

    /// <summary>The family of a scheme identified by a bare hex; null when neither answers for it.</summary>
    private static WireColourScheme? SchemeOfColourHex(string colourHex)
    {
        // Canonical form lets "ff0000", " #FF0000" and "#ff0000" all match the same catalogue
        // entry.
        string hex = Canonical(colourHex);
        // Harmonised is tested first, but the two active hex sets never overlap, so the order only
        // matters if Build changes.
        return HarmonisedFamily.ActiveHexes.Contains(hex)
            ? WireColourScheme.Harmonised
            : LegacyFamily.ActiveHexes.Contains(hex)
                ? WireColourScheme.Legacy
                : null;
    }

    /// <summary>
    /// Any value other than Harmonised maps to the legacy family, including an undefined enum
    /// value.
    /// </summary>
    private static Family FamilyOf(WireColourScheme scheme)
        => scheme == WireColourScheme.Harmonised ? HarmonisedFamily : LegacyFamily;

    /// <summary>
    /// The catalogue-driven description of one standard: its label, its active type ids
    /// (ids the other catalogue also has are subtracted), its active hexes (hexes the other
    /// catalogue also uses are subtracted), and the written colour names of those active wires.
    /// </summary>
    private sealed record Family(
        string Label,
        IReadOnlySet<string> ActiveTypeIds,
        IReadOnlySet<string> ActiveHexes,
        string ActiveColourNames)
    {
        /// <summary>
        /// Shared ids and shared hexes are subtracted separately, so a type unique by id can still
        /// lose its hex when the other catalogue paints a different type the same colour.
        /// </summary>
        internal static Family Build(
            string label,
            IReadOnlyList<WireType> own,
            IReadOnlyList<WireType> other)
        {
            // Ids compare ordinally, so ids differing only in case count as distinct types.
            HashSet<string> sharedIds = other.Select(type => type.Id).ToHashSet(StringComparer.Ordinal);
            List<WireType> active = own.Where(type => !sharedIds.Contains(type.Id)).ToList();
            // Hexes are canonicalised before comparison; the set ignores case too, though
            // Canonical already upper-cases.
            HashSet<string> otherColours = other.Select(type => Canonical(type.ColourHex))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            return new Family(
                label,
                active.Select(type => type.Id).ToHashSet(StringComparer.Ordinal),
                active.Select(type => Canonical(type.ColourHex))
                    .Where(hex => !otherColours.Contains(hex))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase),
                string.Join("/", active.Select(type => type.ColourName)));
        }
    }

    /// <summary>
    /// Output always starts with exactly one "#" and is upper-case; for example " #a1b2c3 " becomes
    /// "#A1B2C3".
    /// </summary>
    private static string Canonical(string hex)
    {
        var trimmed = hex.Trim();
        // Only one leading "#" is stripped, so "##A1" becomes "##A1".
        string body = trimmed.StartsWith('#') ? trimmed[1..] : trimmed;
        return "#" + body.ToUpperInvariant();
    }
}
