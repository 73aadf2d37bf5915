namespace Torlalia.Core.Documents;

/// <summary>
/// A wire colour/type in the project's wire table — colour, cross-section and the line style to draw it in.
/// </summary>
/// <param name="Id">Stable id referred to by wires.</param>
/// <param name="Name">What the wire is.</param>
/// <param name="ColourHex">Drawn colour, <c>#RRGGBB</c>.</param>
/// <param name="ColourName">Colour as it appears on the bill of materials.</param>
/// <param name="DefaultCsaMm2">Default cross-section.</param>
/// <param name="WeightMm">Stroke weight at 1:1, so a wire reads as what it is at a glance.</param>
/// <param name="LineStyle">The line style the wire is drawn in.</param>
/// <param name="NumberPrefix">Prefix used when numbering wires of this type.</param>
/// <param name="LiveWhenIsolated">
/// Whether a wire of this type counts as energised even with its isolator open.
/// </param>
public sealed record WireType(
    string Id, string Name, string ColourHex, string ColourName,
    double DefaultCsaMm2, double WeightMm, string LineStyle, string NumberPrefix,
    bool LiveWhenIsolated);
