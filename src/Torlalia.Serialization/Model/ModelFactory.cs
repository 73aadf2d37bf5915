/*
 * Builds the core model objects (projects, pages, drawing elements, symbol definitions, devices,
 * terminals, plugs, metadata and settings) from already-decoded values, and attaches them to a
 * project or page. Each Create method calls the model type's constructor, sets the remaining
 * properties in an object initializer, then copies any sequence arguments into the object's
 * mutable collections. The Set, Add and EmbedSymbol helpers write those objects into a project's
 * or page's collections. A whole tree can be built by starting from CreateEmptyProject and
 * attaching each created part to it.
 */
using Torlalia.Core;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Serialization.Model;

/// <summary>
/// The single construction gateway for this package's own persistence records.
/// </summary>
/// <remarks>
/// The <c>Create*</c> factories construct unattached model objects; the <c>Set*</c>, <c>Add*</c> and
/// <see cref="EmbedSymbol"/> helpers attach them to a project or page. Mapping code builds model
/// objects through here.
/// </remarks>
internal static class ModelFactory
{
    /// <summary>
    /// Returns a default-constructed project for the Set and Add helpers below to fill in.
    /// </summary>
    internal static Project CreateEmptyProject() => new();

    /// <summary>
    /// Only id, number and name go through the Page constructor; size, orientation, template id and
    /// grid reference are assigned afterwards in the initializer.
    /// </summary>
    internal static Page CreatePage(
        PageId id,
        int number,
        string name,
        PageSize size,
        PageOrientation orientation,
        string? templateId,
        GridRefSpec gridRef) =>
        new(id, number, name)
        {
            Size = size,
            Orientation = orientation,
            TemplateId = templateId,
            GridRef = gridRef,
        };

    internal static SymbolInstance CreateSymbolInstance(
        ElementId id,
        SymbolDefId symbolDefId,
        Placement placement,
        DeviceId? deviceId,
        string? functionSlotId,
        IEnumerable<KeyValuePair<string, string>> attributeOverrides,
        TerminalBinding? terminal = null,
        IEnumerable<KeyValuePair<string, Point2D>>? attributeOffsets = null,
        IEnumerable<KeyValuePair<string, double>>? attributeHeights = null,
        IEnumerable<string>? hiddenLabels = null,
        PlugBinding? plug = null)
    {
        // The optional device, function slot, terminal and plug bindings are assigned as given, so
        // a null argument leaves that binding null on the instance.
        SymbolInstance instance = new(id, symbolDefId, placement)
        {
            DeviceId = deviceId,
            FunctionSlotId = functionSlotId,
            Terminal = terminal,
            Plug = plug,
        };
        // Unlike the optional sequences below, attributeOverrides has no empty fallback, so
        // passing null throws when the foreach starts enumerating it.
        foreach ((string key, string value) in attributeOverrides)
        {
            instance.AttributeOverridesMutable[key] = value;
        }

        // The optional offsets, heights and hidden labels fall back to an empty collection, so a
        // null argument leaves that collection on the instance unchanged.
        foreach ((string key, Point2D offset) in attributeOffsets ?? [])
        {
            instance.AttributeOffsetsMutable[key] = offset;
        }

        foreach ((string key, double height) in attributeHeights ?? [])
        {
            instance.AttributeHeightsMutable[key] = height;
        }

        foreach (string key in hiddenLabels ?? [])
        {
            instance.HiddenLabelsMutable.Add(key);
        }

        return instance;
    }

    /// <summary>
    /// Vertices and style go to the constructor; both connection refs, the wire number and its
    /// offset may be null.
    /// </summary>
    internal static Wire CreateWire(
        ElementId id,
        IEnumerable<Point2D> vertices,
        WireStyle style,
        ConnectionRef? startRef,
        ConnectionRef? endRef,
        string? wireNumber,
        Point2D? wireNumberOffset = null) =>
        new(id, vertices, style)
        {
            StartRef = startRef,
            EndRef = endRef,
            WireNumber = wireNumber,
            WireNumberOffset = wireNumberOffset,
        };

    internal static Junction CreateJunction(ElementId id, Point2D position) => new(id, position);

    /// <summary>
    /// The rotation step count is copied as given, with no range check in this method.
    /// </summary>
    internal static TextElement CreateText(ElementId id, Point2D position, string text, double heightMm, int rotationSteps) =>
        new(id, position, text, heightMm) { RotationSteps = rotationSteps };

    internal static PageLinkArrow CreatePageLinkArrow(ElementId id, Point2D position, LinkDirection direction, string? linkGroupId) =>
        new(id, position, direction, linkGroupId);

    internal static LocationOutline CreateLocationOutline(ElementId id, Rect2D bounds, string? name, Point2D? nameOffset = null) =>
        new(id, bounds, name) { NameOffset = nameOffset };

    /// <summary>
    /// Each spread builds a new collection from the caller's sequence before it is passed to the
    /// SymbolDefinition constructor.
    /// </summary>
    internal static SymbolDefinition CreateSymbol(
        SymbolDefId id,
        int version,
        string name,
        string category,
        string standard,
        string defaultClassKey,
        IReadOnlyList<string> keywords,
        Rect2D bounds,
        IEnumerable<GraphicPrimitive> graphics,
        IEnumerable<Pin> pins,
        IEnumerable<AttributeSlot> attributeSlots,
        FunctionSlotKind functionSlotKind) =>
        new(id, version, name, category, standard, defaultClassKey, [.. keywords], bounds,
            [.. graphics], [.. pins], [.. attributeSlots], functionSlotKind);

    internal static Device CreateDevice(
        DeviceId id,
        string tag,
        string classKey,
        string? description,
        string? function,
        string? location,
        IEnumerable<KeyValuePair<string, string>> attributes,
        IEnumerable<FunctionSlot> functionSlots)
    {
        // Description, function and location are optional and stay null when not supplied.
        Device device = new(id, tag, classKey) { Description = description, Function = function, Location = location };
        // Attributes are written one key at a time through the indexer, and function slots are
        // then appended in input order.
        foreach ((string key, string value) in attributes)
        {
            device.AttributesMutable[key] = value;
        }

        device.FunctionSlotsMutable.AddRange(functionSlots);
        return device;
    }

    /// <summary>
    /// Kind, cross-section, jumper flags and block id are copied as given; this method does no
    /// validation of them.
    /// </summary>
    internal static Terminal CreateTerminal(
        TerminalId id, string number, TerminalKind kind, double csaMm2, bool jumperToNext, string? blockId, bool jumperToNextLevel) =>
        new(id, number)
        {
            Kind = kind,
            CsaMm2 = csaMm2,
            JumperToNext = jumperToNext,
            BlockId = blockId,
            JumperToNextLevel = jumperToNextLevel,
        };

    internal static TerminalStrip CreateTerminalStrip(
        StripId id, string tag, string? location, IEnumerable<Terminal> terminals)
    {
        TerminalStrip strip = new(id, tag) { Location = location };
        // Terminals are appended in the order they are supplied.
        strip.TerminalsMutable.AddRange(terminals);
        return strip;
    }

    internal static Plug CreatePlug(PlugId id, string tag, int pinCount, PlugGender gender) =>
        new(id, tag, pinCount) { Gender = gender };

    internal static ProjectMetadata CreateMetadata(
        string? title,
        string? jobNumber,
        string? client,
        string? site,
        string? designer,
        string? drawingStatus,
        DateOnly created,
        IEnumerable<RevisionEntry> revisions)
    {
        // Created is a required DateOnly, while every text field here may be null.
        ProjectMetadata metadata = new()
        {
            Title = title,
            JobNumber = jobNumber,
            Client = client,
            Site = site,
            Designer = designer,
            DrawingStatus = drawingStatus,
            Created = created,
        };
        // Revisions are appended in the order they are supplied.
        metadata.RevisionsMutable.AddRange(revisions);
        return metadata;
    }

    internal static ProjectSettings CreateSettings(
        double baseGridMm,
        string crossRefFormat,
        string defaultWireTypeId,
        IEnumerable<WireType> wireTypes,
        IEnumerable<DeviceClass> deviceClasses,
        IEnumerable<PlcAddressPattern>? plcAddressPatterns = null)
    {
        ProjectSettings settings = new()
        {
            BaseGridMm = baseGridMm,
            CrossRefFormat = crossRefFormat,
            DefaultWireTypeId = defaultWireTypeId,
        };
        settings.WireTypesMutable.AddRange(wireTypes);
        settings.DeviceClassesMutable.AddRange(deviceClasses);
        // A null plcAddressPatterns adds nothing, so callers without pattern data can leave that
        // argument out.
        settings.PlcAddressPatternsMutable.AddRange(plcAddressPatterns ?? []);
        return settings;
    }

    /// <summary>
    /// Assigns the property, so any metadata already on the project is replaced.
    /// </summary>
    internal static void SetMetadata(Project project, ProjectMetadata metadata) => project.Metadata = metadata;

    /// <summary>
    /// Assigns the property, so any settings already on the project are replaced.
    /// </summary>
    internal static void SetSettings(Project project, ProjectSettings settings) => project.Settings = settings;

    /// <summary>
    /// Appends the page, which keeps pages in the order they are added; no check for duplicate ids
    /// is made here.
    /// </summary>
    internal static void AddPage(Project project, Page page) => project.PagesMutable.Add(page);

    /// <summary>
    /// Appends the element to the page, which keeps elements in the order they are added.
    /// </summary>
    internal static void AddElement(Page page, ElementBase element) => page.ElementsMutable.Add(element);

    /// <summary>
    /// Devices, terminal strips and plugs are each appended to their project list in call order.
    /// </summary>
    internal static void AddDevice(Project project, Device device) => project.DevicesMutable.Add(device);

    internal static void AddTerminalStrip(Project project, TerminalStrip strip) => project.TerminalStripsMutable.Add(strip);

    internal static void AddPlug(Project project, Plug plug) => project.PlugsMutable.Add(plug);

    /// <summary>
    /// Unlike the Add helpers, this writes through the indexer keyed by the symbol's Id, so a
    /// second symbol with the same Id takes the place of the first.
    /// </summary>
    internal static void EmbedSymbol(Project project, SymbolDefinition symbol) =>
        project.EmbeddedSymbolsMutable[symbol.Id] = symbol;
}
