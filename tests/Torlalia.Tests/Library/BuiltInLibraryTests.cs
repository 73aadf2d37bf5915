/*
 * Loads the JSON symbol files once into a static dictionary keyed by symbol id. It then places
 * them on a fresh standard project through a command stack, so the real shipped assets are checked
 * against the engine helpers that classify terminals, plugs, PLC channels and main contacts, and
 * against the tag linker and cross-reference engine. xUnit builds the class anew for each test, so
 * each test gets its own project, change bus and stack. Place embeds a definition before its first
 * placement, and Join turns a typed tag into a new or existing device before assigning the
 * instance to a slot.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.CrossReferences;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plugs;
using Torlalia.Engine.Terminals;
using Torlalia.Engine.Validation.Rules;
using Torlalia.Serialization;

namespace Torlalia.Tests.Library;

/// <summary>The shipped assets/symbols library, read as the App's SymbolLibrary reads it and placed
/// as its PlaceSymbolTool places a symbol.</summary>
public sealed class BuiltInLibraryTests
{
    /// <summary>
    /// Static, so the asset folder is read and parsed once for the whole class; ToDictionary throws
    /// if two files declare the same symbol id.
    /// </summary>
    private static readonly Dictionary<string, SymbolDefinition> Symbols = Read();

    private readonly Project _project = NewProjectFactory.CreateStandard("Library");
    private readonly DocumentChangeBus _changes = new();
    /// <summary>
    /// Assigned in the constructor because it needs _project and _changes, and a field initializer
    /// cannot refer to other instance fields.
    /// </summary>
    private readonly CommandStack _stack;

    public BuiltInLibraryTests() => _stack = new CommandStack(new DocumentContext(_project, _changes));

    [Fact]
    public void EveryShippedSymbol_ReadsCleanly_AndIsRecognisedByTheCodeThatLooksForItsKind()
    {
        var page = _project.Pages[0].Id;

        // The count pins the library at exactly eight files, so adding or removing a shipped
        // symbol means changing this number.
        Assert.Equal(8, Symbols.Count);
        Assert.True(TerminalSymbols.IsTerminal(_project, Place(page, "builtin.terminal.feed-through")));
        Assert.True(PlugSymbols.IsPlug(_project, Place(page, "builtin.plug.pin")));
        // The plug-socket pair must count as a plug but not as a terminal, which the next two
        // asserts check.
        var pair = Place(page, PlugSymbols.PlugSocketPairId);
        Assert.True(PlugSymbols.IsPlug(_project, pair));
        Assert.False(TerminalSymbols.IsTerminal(_project, pair));
        Assert.Equal(FunctionSlotKind.PlcChannel, InstanceFunction.KindOf(_project, Place(page, "builtin.plc.channel")));
        Assert.Equal(FunctionSlotKind.MainContacts, InstanceFunction.KindOf(_project, Place(page, "builtin.contact.main")));
    }

    [Fact]
    public void ACoilAndItsContactsOnTwoPages_JoinOneDevice_AndAreCrossReferenced()
    {
        // Created before any edit, on the same change bus the stack publishes to, and disposed by
        // the using declaration when the test ends.
        using var xref = new XRefEngine(_project, _changes);
        var page1 = _project.Pages[0].Id;
        var page2 = Run(new AddPageCommand(2, "Page 2")).PageId;
        var coil = Place(page1, "builtin.relay.coil");
        var no = Place(page2, "builtin.contact.no");
        var nc = Place(page2, "builtin.contact.nc", x: 100);

        // The coil gets the allocator's next tag for its class key. The contacts then join by
        // typing K1 and must land on that same device, which the first assert checks.
        var device = Join(coil, new TagAllocator(_project).NextTag(Symbols["builtin.relay.coil"].DefaultClassKey));
        Join(no, "K1");
        Join(nc, "K1");

        Assert.Equal(device, no.DeviceId);
        // Each instance is expected to take its own slot: coil for the coil, aux.13 for the NO
        // contact and aux.21 for the NC contact.
        Assert.Equal("coil aux.13 aux.21", $"{coil.FunctionSlotId} {no.FunctionSlotId} {nc.FunctionSlotId}");
        // Each reference is expected to begin with the page the instance sits on: /1. for the coil
        // and /2. for the contact.
        Assert.StartsWith("/1.", xref.ReferenceFor(coil));
        Assert.StartsWith("/2.", xref.ReferenceFor(no));
        Assert.Empty(new CoilWithoutContactsRule().Check(_project));
        Assert.Empty(new OrphanContactsRule().Check(_project));
    }

    /// <summary>
    /// Executes through the stack and hands the command back, so callers can read ids it filled in,
    /// such as PageId, ElementId or DeviceId.
    /// </summary>
    private T Run<T>(T command) where T : IEditCommand
    {
        _stack.Execute(command);
        return command;
    }

    /// <summary>Embeds and places a library symbol, as PlaceSymbolTool does on a click.</summary>
    private SymbolInstance Place(PageId page, string id, double x = 50)
    {
        var symbol = Symbols[id];
        // A definition is embedded only on its first placement; later placements of the same id
        // reuse the embedded entry.
        if (!_project.EmbeddedSymbols.ContainsKey(symbol.Id))
            _stack.Execute(new EmbedSymbolCommand(symbol));
        var add = Run(new AddSymbolCommand(page, symbol.Id, Placement.AtPoint(new Point2D(x, 50))));
        // The new element is looked up on its page and cast, and the null-forgiving operators
        // assume the add succeeded.
        return (SymbolInstance)_project.FindPage(page)!.FindElement(add.ElementId)!;
    }

    /// <summary>Types a tag on a placed symbol and commits TagLinker's plan.</summary>
    private DeviceId Join(SymbolInstance instance, string tag)
    {
        var plan = new TagLinker(_project).Plan(instance, tag);
        // When the plan is CreateDevice, a new device is added with the plan's tag, class key and
        // slots. Any other action joins the existing device the plan names, whose id must then be
        // set.
        var deviceId = plan.Action == TagLinkAction.CreateDevice
            ? Run(new AddDeviceCommand(plan.Tag, plan.ClassKey, plan.NewDeviceSlots)).DeviceId
            : plan.DeviceId!.Value;
        _stack.Execute(new AssignInstanceToDeviceCommand(instance.Id, deviceId, plan.SlotId));
        return deviceId;
    }

    /// <summary>Reads every file of the repository's assets/symbols, found by walking up from the test
    /// output as LibraryDirectory does.</summary>
    private static Dictionary<string, SymbolDefinition> Read()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up parent directories until one holds assets/symbols. If none does, Parent becomes
        // null and reading FullName throws.
        while (!Directory.Exists(Path.Combine(dir.FullName, "assets", "symbols")))
            dir = dir.Parent!;
        return Directory.GetFiles(Path.Combine(dir.FullName, "assets", "symbols"), "*.json")
            .Select(file => SymbolFileReader.ReadFromFile(file, 2.5))
            .ToDictionary(symbol => symbol.Id.Value);
    }
}
