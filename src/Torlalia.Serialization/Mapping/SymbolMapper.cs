/*
 * Converts symbol definitions to and from the symbol DTO. Top-level fields are copied as they are,
 * while bounds and polyline points are delegated to GeometryMapper. Pins, attribute slots and
 * graphic primitives are mapped element by element through the private overloads. On writing,
 * values at their default become null: zero label offsets, a false fill, and a solid line style
 * (which StyleTokens maps to no token). The shared JSON options drop nulls when writing, so these
 * fields are left out of the file. Reading puts the same defaults back. A primitive type with no
 * match, in either direction, raises ProjectFormatException.
 */
using Torlalia.Core;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Model;

namespace Torlalia.Serialization.Mapping;

/// <summary>
/// Translates between the immutable <see cref="SymbolDefinition"/> and the schema-private
/// <c>torlalia.symbol</c> document.
/// </summary>
internal static class SymbolMapper
{
    /// <summary>
    /// Unwraps the id to its string Value and copies keywords, graphics, pins and slots into arrays
    /// in their existing order, which keeps the written order stable.
    /// </summary>
    internal static SymbolDto ToDto(SymbolDefinition symbol) => new(
        symbol.Id.Value,
        symbol.Version,
        symbol.Name,
        symbol.Category,
        symbol.Standard,
        symbol.DefaultClassKey,
        [.. symbol.Keywords],
        GeometryMapper.ToDto(symbol.Bounds),
        [.. symbol.Graphics.Select(ToDto)],
        [.. symbol.Pins.Select(ToDto)],
        [.. symbol.AttributeSlots.Select(ToDto)],
        symbol.FunctionSlotKind);

    /// <summary>
    /// Wraps the stored string back in SymbolDefId. Keywords are passed as read, and graphics, pins
    /// and slots are passed as lazy Select sequences that ModelFactory.CreateSymbol consumes.
    /// </summary>
    internal static SymbolDefinition FromDto(SymbolDto dto) => ModelFactory.CreateSymbol(
        new SymbolDefId(dto.SymbolId),
        dto.Version,
        dto.Name,
        dto.Category,
        dto.Standard,
        dto.DefaultClassKey,
        dto.Keywords,
        GeometryMapper.FromDto(dto.Bounds),
        dto.Graphics.Select(FromDto),
        dto.Pins.Select(FromDto),
        dto.AttributeSlots.Select(FromDto),
        dto.FunctionSlotKind);

    // --- pins -------------------------------------------------------------------------------------
    private static PinDto ToDto(Pin pin) => new(
        pin.Id,
        pin.Label,
        pin.At.X,
        pin.At.Y,
        pin.Direction,
        // `0` means "unset" and is omitted.
        pin.LabelDx != 0 ? pin.LabelDx : null,
        pin.LabelDy != 0 ? pin.LabelDy : null);

    /// <summary>
    /// Mirrors the pin ToDto: a missing label offset reads back as 0. For example, LabelDx 0 is
    /// written as null and returns as 0, while 2.5 is written and read unchanged.
    /// </summary>
    private static Pin FromDto(PinDto dto) => new(
        dto.Id, dto.Label, new Point2D(dto.X, dto.Y), dto.Dir, dto.LabelDx ?? 0, dto.LabelDy ?? 0);

    // --- attribute slots --------------------------------------------------------------------------
    private static AttributeSlotDto ToDto(AttributeSlot slot) =>
        new(slot.Key, slot.At.X, slot.At.Y, slot.HeightMm, slot.Anchor);

    /// <summary>
    /// The DTO names the text size Height and the core slot names it HeightMm, but the same value
    /// is copied across both ways.
    /// </summary>
    private static AttributeSlot FromDto(AttributeSlotDto dto) =>
        new(dto.Key, new Point2D(dto.X, dto.Y), dto.Height, dto.Anchor);

    // --- graphic primitives ------------------------------------------------------------------------
    private static GraphicDto ToDto(GraphicPrimitive primitive) => primitive switch
    {
        LinePrimitive line => new LineGraphicDto(
            line.A.X, line.A.Y, line.B.X, line.B.Y, line.WeightMm, StyleTokens.ToToken(line.Style)),
        RectPrimitive rect => new RectGraphicDto(
            rect.Rect.X,
            rect.Rect.Y,
            rect.Rect.Width,
            rect.Rect.Height,
            rect.WeightMm,
            StyleTokens.ToToken(rect.Style),
            rect.Fill ? true : null),
        CirclePrimitive circle => new CircleGraphicDto(
            circle.Centre.X,
            circle.Centre.Y,
            circle.Radius,
            circle.WeightMm,
            StyleTokens.ToToken(circle.Style),
            circle.Fill ? true : null),
        ArcPrimitive arc => new ArcGraphicDto(
            arc.Centre.X,
            arc.Centre.Y,
            arc.Radius,
            arc.StartDeg,
            arc.SweepDeg,
            arc.WeightMm,
            StyleTokens.ToToken(arc.Style),
            arc.Fill ? true : null),
        PolylinePrimitive polyline => new PolylineGraphicDto(
            [.. polyline.Points.Select(GeometryMapper.ToDto)],
            polyline.WeightMm,
            StyleTokens.ToToken(polyline.Style),
            polyline.Fill ? true : null),
        TextPrimitive text => new TextGraphicDto(
            text.At.X, text.At.Y, text.Text, text.HeightMm),
        _ => throw new ProjectFormatException($"Graphic primitive '{primitive.GetType().Name}' has no representation in the canonical symbol schema."),
    };

    /// <summary>
    /// Each DTO subtype selects its primitive. The part name given to StyleTokens.FromToken (for
    /// example "graphics.rect") becomes the prefix of the error for an unknown style token. An
    /// absent style reads as Solid, and an absent fill reads as false. Text carries no style,
    /// weight or fill, so it needs no defaults.
    /// </summary>
    private static GraphicPrimitive FromDto(GraphicDto dto) => dto switch
    {
        LineGraphicDto line => new LinePrimitive(
            new Point2D(line.X1, line.Y1),
            new Point2D(line.X2, line.Y2),
            line.Weight,
            StyleTokens.FromToken(line.Style, "graphics.line")),
        RectGraphicDto rect => new RectPrimitive(
            new Rect2D(rect.X, rect.Y, rect.W, rect.H),
            rect.Weight,
            StyleTokens.FromToken(rect.Style, "graphics.rect"),
            rect.Fill ?? false),
        CircleGraphicDto circle => new CirclePrimitive(
            new Point2D(circle.Cx, circle.Cy),
            circle.R,
            circle.Weight,
            StyleTokens.FromToken(circle.Style, "graphics.circle"),
            circle.Fill ?? false),
        ArcGraphicDto arc => new ArcPrimitive(
            new Point2D(arc.Cx, arc.Cy),
            arc.R,
            arc.StartDeg,
            arc.SweepDeg,
            arc.Weight,
            StyleTokens.FromToken(arc.Style, "graphics.arc"),
            arc.Fill ?? false),
        PolylineGraphicDto polyline => new PolylinePrimitive(
            [.. polyline.Points.Select(GeometryMapper.FromDto)],
            polyline.Weight,
            StyleTokens.FromToken(polyline.Style, "graphics.polyline"),
            polyline.Fill ?? false),
        TextGraphicDto text => new TextPrimitive(
            new Point2D(text.X, text.Y),
            text.Text,
            text.Height),
        _ => throw new ProjectFormatException(
            $"Unknown symbol graphic primitive '{dto.GetType().Name}'."),
    };
}
