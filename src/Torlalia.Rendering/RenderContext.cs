using System;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering;

/// <summary>The immutable inputs a render pass composes against: the project (for its styles
/// and settings), the page being drawn, and the symbols resolved out of the embedded
/// definition register.</summary>
public sealed class RenderContext
{
    public RenderContext(Project project, Page page)
    {
        Project = project;
        Page = page;
    }

    public Project Project { get; }
    public Page Page { get; }

    /// <summary>The cross-reference answers, or null when none are supplied.</summary>
    public ICrossReferenceSource? CrossReferences { get; init; }

    /// <summary>The symbol for an identity from the embedded register, or null when unknown.</summary>
    public SymbolDefinition? ResolveSymbol(SymbolDefId id)
        => Project.EmbeddedSymbols.TryGetValue(id, out var symbol) ? symbol : null;

    /// <summary>The missing-type substitute: a magenta stroke 0.35 mm wide, so a wire whose type
    /// id resolves to nothing is visible rather than silently dropped.</summary>
    public static readonly StrokeSpec MissingWireType = new(RenderInk.Missing, 0.35);

    /// <summary>The resolved stroke for a wire: its wire type's presentation with the wire's
    /// per-wire override taking precedence; an unknown type falls back to
    /// <see cref="MissingWireType"/>.</summary>
    public StrokeSpec ResolveWireStroke(Wire wire)
    {
        ArgumentNullException.ThrowIfNull(wire);
        var style = wire.Style;
        var type = Project.Settings.FindWireType(style.WireTypeId);
        // Precedence is per-wire override, then wire type, then the magenta substitute, e.g. no
        // override and an unknown type gives #FF00FF.
        var colour = style.ColourHexOverride ?? type?.ColourHex ?? MissingWireType.ColourHex;
        // Each field falls back on its own, so a weight override on an unknown type still draws
        // magenta.
        var weight = style.WeightMmOverride ?? type?.WeightMm ?? MissingWireType.WeightMm;
        // Only the exact keys "dashed" and "dash-dot" match; null or any other string draws solid.
        var lineStyle = LineStyleOf(style.LineStyleOverride ?? type?.LineStyle);
        return new StrokeSpec(colour, weight, lineStyle);
    }

    private static LineStyle LineStyleOf(string? key) => key switch
    {
        "dashed" => LineStyle.Dashed,
        "dash-dot" => LineStyle.DashDot,
        _ => LineStyle.Solid,
    };
}
