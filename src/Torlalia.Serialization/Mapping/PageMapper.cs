/*
 * Converts a page and its elements between the domain model and the serialization DTOs, in both
 * directions. ToDto walks the page's elements and dispatches each one by its runtime type to a
 * matching DTO record. FromDto rebuilds the page through ModelFactory, then attaches each child
 * element in the order the DTO lists them. Empty optional collections on symbol instances are
 * written as null. On read, the paired keys of terminal and plug bindings must be both present or
 * both absent. An element or DTO type with no switch arm raises ProjectFormatException.
 */
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Serialization.Dtos;
using Torlalia.Serialization.Model;

namespace Torlalia.Serialization.Mapping;

/// <summary>
/// Maps the page tree to and from its DTOs.
/// </summary>
internal static class PageMapper
{
    /// <summary>
    /// The DTO element list follows the order of page.Elements. The method group resolves to the
    /// ElementBase overload of ToDto below.
    /// </summary>
    internal static PageDto ToDto(Page page) => new(
        page.Id.Value,
        page.Number,
        page.Name,
        page.Size,
        page.Orientation,
        page.TemplateId,
        new GridRefDto(page.GridRef.Columns, page.GridRef.Rows, page.GridRef.LabelsOnAllEdges),
        page.Elements.Select(ToDto).ToList());

    internal static Page FromDto(PageDto dto)
    {
        // The page is created first with no elements, so each rebuilt child has a page to be added
        // to.
        var result = ModelFactory.CreatePage(
            new PageId(dto.Id),
            dto.Number,
            dto.Name,
            dto.Size,
            dto.Orientation,
            dto.TemplateId,
            new GridRefSpec(dto.GridRef.Columns, dto.GridRef.Rows, dto.GridRef.LabelsOnAllEdges));
        foreach (PageElementDto child in dto.Elements)
        {
            // FromDto resolves to the PageElementDto overload here. Children are added in list
            // order, so a save followed by a load keeps the page's element order.
            ModelFactory.AddElement(result, FromDto(child));
        }

        return result;
    }

    /// <summary>
    /// Switch arms are tested from top to bottom and the first matching type wins, so a derived
    /// element type must sit above any base type it could match. Empty attribute offsets, heights
    /// and hidden labels become null rather than empty collections. Hidden labels are sorted with
    /// the ordinal comparer, so the same set produces the same list whatever order it enumerates
    /// in.
    /// </summary>
    private static PageElementDto ToDto(ElementBase element) => element switch
    {
        SymbolInstance instance => new SymbolInstanceDto(
            instance.Id.Value,
            instance.SymbolDefId.Value,
            GeometryMapper.ToDto(instance.Placement.At),
            instance.Placement.RotationSteps,
            instance.Placement.MirrorX,
            new OrderedDictionary<string, string>(instance.AttributeOverrides),
            instance.DeviceId?.Value,
            instance.FunctionSlotId,
            instance.Terminal?.StripId.Value,
            instance.Terminal?.TerminalId.Value,
            instance.AttributeOffsets.Count == 0
                ? null
                : DeterministicMap.Sorted(instance.AttributeOffsets.ToDictionary(
                    pair => pair.Key, pair => GeometryMapper.ToDto(pair.Value))),
            instance.AttributeHeights.Count == 0 ? null : DeterministicMap.Sorted(instance.AttributeHeights),
            instance.HiddenLabels.Count == 0 ? null : [.. instance.HiddenLabels.Order(StringComparer.Ordinal)],
            instance.Plug?.PlugId.Value,
            instance.Plug?.Pin),
        Wire wire => new WireDto(
            wire.Id.Value,
            [.. wire.Vertices.Select(GeometryMapper.ToDto)],
            new WireStyleDto(
                wire.Style.WireTypeId,
                wire.Style.CsaMm2Override,
                wire.Style.ColourHexOverride,
                wire.Style.WeightMmOverride,
                wire.Style.LineStyleOverride),
            ToDto(wire.StartRef),
            ToDto(wire.EndRef),
            wire.WireNumber,
            wire.WireNumberOffset is { } offset ? GeometryMapper.ToDto(offset) : null),
        Junction junction => new JunctionDto(junction.Id.Value, GeometryMapper.ToDto(junction.Position)),
        TextElement text => new TextElementDto(
            text.Id.Value, GeometryMapper.ToDto(text.Position), text.Text, text.HeightMm, text.RotationSteps),
        PageLinkArrow arrow => new PageLinkArrowDto(
            arrow.Id.Value, GeometryMapper.ToDto(arrow.Position), arrow.Direction, arrow.LinkGroupId),
        LocationOutline outline => new LocationOutlineDto(
            outline.Id.Value,
            GeometryMapper.ToDto(outline.Bounds),
            outline.Name,
            outline.NameOffset is { } offset ? GeometryMapper.ToDto(offset) : null),
        _ => throw new ProjectFormatException(
            $"Page element '{element.GetType().Name}' has no DTO; add one before shipping the element type.")
    };

    /// <summary>
    /// Mirrors the ToDto switch: each DTO field goes back into the matching ModelFactory call, with
    /// string ids wrapped in their typed ids and a null DeviceId kept as null. Null attribute
    /// offsets stay null through the null-conditional Select. Both binding helpers run as argument
    /// evaluation, so a malformed binding throws before CreateSymbolInstance is called.
    /// </summary>
    private static ElementBase FromDto(PageElementDto dto) => dto switch
    {
        SymbolInstanceDto instance => ModelFactory.CreateSymbolInstance(
            new ElementId(instance.Id),
            new SymbolDefId(instance.SymbolDefId),
            new Placement(GeometryMapper.FromDto(instance.At), instance.Rotation, instance.MirrorX),
            instance.DeviceId is null ? null : new DeviceId(instance.DeviceId),
            instance.FunctionSlotId,
            instance.AttributeOverrides,
            TerminalBindingFromDto(instance),
            instance.AttributeOffsets?.Select(pair => new KeyValuePair<string, Point2D>(
                pair.Key, GeometryMapper.FromDto(pair.Value))),
            instance.AttributeHeights,
            instance.HiddenLabels,
            PlugBindingFromDto(instance)),
        WireDto wire => ModelFactory.CreateWire(
            new ElementId(wire.Id),
            wire.Vertices.Select(GeometryMapper.FromDto),
            new WireStyle(
                wire.Style.WireTypeId,
                wire.Style.CsaMm2Override,
                wire.Style.ColourHexOverride,
                wire.Style.WeightMmOverride,
                wire.Style.LineStyleOverride),
            FromDto(wire.StartRef),
            FromDto(wire.EndRef),
            wire.WireNumber,
            wire.WireNumberOffset is { } offset ? GeometryMapper.FromDto(offset) : null),
        JunctionDto junction => ModelFactory.CreateJunction(
            new ElementId(junction.Id), GeometryMapper.FromDto(junction.At)),
        TextElementDto text => ModelFactory.CreateText(
            new ElementId(text.Id),
            GeometryMapper.FromDto(text.At),
            text.Text,
            text.HeightMm,
            text.Rotation),
        PageLinkArrowDto arrow => ModelFactory.CreatePageLinkArrow(
            new ElementId(arrow.Id), GeometryMapper.FromDto(arrow.At), arrow.Direction, arrow.LinkGroupId),
        LocationOutlineDto outline => ModelFactory.CreateLocationOutline(
            new ElementId(outline.Id),
            GeometryMapper.FromDto(outline.Bounds),
            outline.Name,
            outline.NameOffset is { } offset ? GeometryMapper.FromDto(offset) : null),
        _ => throw new ProjectFormatException($"Unknown page element type '{dto.GetType().Name}'.")
    };

    /// <summary>
    /// Rebuilds the terminal binding from the two flat keys that ToDto writes from
    /// instance.Terminal.
    /// </summary>
    private static TerminalBinding? TerminalBindingFromDto(SymbolInstanceDto instance)
    {
        string? stripId = instance.StripId;
        string? terminalId = instance.TerminalId;
        // When neither key is present, the instance has no terminal binding.
        if (stripId is null && terminalId is null)
        {
            return null;
        }

        // Exactly one key present is rejected rather than dropped. For example, stripId "X1" with
        // terminalId absent throws, and the message reports the missing side as <absent>.
        if (stripId is null || terminalId is null)
        {
            throw new ProjectFormatException(
                $"symbol instance '{instance.Id}' carries half a terminal binding " +
                $"(stripId '{instance.StripId ?? "<absent>"}', terminalId '{instance.TerminalId ?? "<absent>"}'); " +
                "both keys must be present or both absent.");
        }

        // Both keys are present at this point, so each one is wrapped in its typed id.
        return new TerminalBinding(new StripId(stripId), new TerminalId(terminalId));
    }

    /// <summary>
    /// Plug mate of <see cref="TerminalBindingFromDto"/>: both keys or neither.
    /// </summary>
    private static PlugBinding? PlugBindingFromDto(SymbolInstanceDto instance)
    {
        string? plugId = instance.PlugId;
        int? plugPin = instance.PlugPin;
        // The pin is an int?, so a pin of 0 counts as present; only null counts as absent.
        if (plugId is null && plugPin is null)
        {
            return null;
        }

        if (plugId is null || plugPin is null)
        {
            // The pin is formatted with the invariant culture, so the message text does not depend
            // on the current culture.
            throw new ProjectFormatException(
                $"symbol instance '{instance.Id}' carries half a plug binding " +
                $"(plugId '{instance.PlugId ?? "<absent>"}', plugPin {instance.PlugPin?.ToString(
                    System.Globalization.CultureInfo.InvariantCulture) ?? "<absent>"}); " +
                "both keys must be present or both absent.");
        }

        // Both null checks have passed, so plugPin has a value.
        return new PlugBinding(new PlugId(plugId), plugPin.Value);
    }

    /// <summary>
    /// A wire end with no connection stays null in the DTO instead of becoming an empty reference;
    /// FromDto below reverses this.
    /// </summary>
    private static ConnectionRefDto? ToDto(ConnectionRef? connection) =>
        connection is { } value ? new ConnectionRefDto(value.ElementId.Value, value.PinId) : null;

    private static ConnectionRef? FromDto(ConnectionRefDto? dto) =>
        dto is null ? null : new ConnectionRef(new ElementId(dto.ElementId), dto.PinId);
}
