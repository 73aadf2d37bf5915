/*
 * A test fixture that builds a standard project and edits it only through a command stack, with a
 * shared change bus connecting the cross-reference and connectivity engines. Validation runs the
 * model, terminal, plug and net rule sets, and the net rules read the connectivity engine. Four
 * test symbols are embedded at construction, so placing any of them never meets a missing symbol.
 * The helper methods run a command and return the id or element it created.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Connectivity;
using Torlalia.Engine.CrossReferences;
using Torlalia.Engine.Terminals;
using Torlalia.Engine.Validation;
using Torlalia.Engine.Validation.Rules;

namespace Torlalia.Tests.Engine;

/// <summary>A standard project edited through the command stack, with the engines joined to it as
/// the App's AppDocument joins them.</summary>
internal sealed class Board
{
    /// <summary>
    /// Each test symbol is a 10 by 10 box with its first pin at (5,0) facing up and its second at
    /// (5,10) facing down. Placing one at (x,y) therefore puts its pins at (x+5,y) and (x+5,y+10).
    /// </summary>
    public static readonly SymbolDefinition Coil = Symbol("test.coil", "Coils", FunctionSlotKind.Coil, "A1", "A2");
    public static readonly SymbolDefinition NoContact = Symbol("test.no", "Contacts", FunctionSlotKind.AuxNO, "13", "14");
    public static readonly SymbolDefinition Relay = Symbol("test.relay", "Relays", FunctionSlotKind.Other, "1", "2");
    public static readonly SymbolDefinition Terminal =
        Symbol("test.terminal", TerminalSymbols.TerminalCategory, FunctionSlotKind.Other, "1", "2");

    public Project Project { get; } = NewProjectFactory.CreateStandard("Engine");
    public DocumentChangeBus Changes { get; } = new();
    public CommandStack Stack { get; }
    public ConnectivityEngine Nets { get; }
    public XRefEngine XRef { get; }
    public ValidationEngine Validation { get; }
    public PageId Page1 => Project.Pages[0].Id;

    public Board()
    {
        // The stack and both engines share one project and one change bus, and all are created
        // before the embedding commands run.
        Stack = new CommandStack(new DocumentContext(Project, Changes));
        XRef = new XRefEngine(Project, Changes);
        Nets = new ConnectivityEngine(Project, Changes);
        Validation = new ValidationEngine([
            ..StandardRuleSet.CreateModelRules(),
            ..TerminalRuleSet.CreateTerminalRules(),
            ..PlugRuleSet.CreatePlugRules(),
            ..NetRuleSet.CreateNetRules(Nets),
        ]);
        // The symbols are embedded through the stack like any other edit, not by writing to the
        // project directly.
        foreach (var symbol in new[] { Coil, NoContact, Relay, Terminal })
            Stack.Execute(new EmbedSymbolCommand(symbol));
    }

    /// <summary>
    /// Returns the command itself so callers can read the ids it filled in during Execute.
    /// </summary>
    public T Run<T>(T command) where T : IEditCommand
    {
        Stack.Execute(command);
        return command;
    }

    public PageId AddPage(int number) => Run(new AddPageCommand(number, $"Page {number}")).PageId;

    public SymbolInstance Place(PageId page, SymbolDefinition symbol, double x, double y)
    {
        var id = Run(new AddSymbolCommand(page, symbol.Id, Placement.AtPoint(new Point2D(x, y)))).ElementId;
        return (SymbolInstance)Project.FindPage(page)!.FindElement(id)!;
    }

    /// <summary>
    /// The device prefix is the tag's first character, "K" for "K1", so the tag must not be empty.
    /// </summary>
    public DeviceId AddDevice(string tag, params FunctionSlot[] slots) =>
        Run(new AddDeviceCommand(tag, tag[..1], slots)).DeviceId;

    /// <summary>
    /// Every wire gets the same two vertices whatever pins it joins. Tests use it only for its
    /// connection refs and wire type, and "cac" is the default type.
    /// </summary>
    public ElementId Wire(PageId page, ConnectionRef from, ConnectionRef to, string type = "cac") =>
        Run(new AddWireCommand(page, [new Point2D(0, 0), new Point2D(10, 0)], new WireStyle(type), from, to)).ElementId;

    public static ConnectionRef Pin(SymbolInstance instance, string pin) => ConnectionRef.ToPin(instance.Id, pin);

    /// <summary>
    /// All four definitions share version 1, a name equal to the id, the same standard and prefix,
    /// and one rectangle primitive. Only the category, slot kind and pin names differ between them.
    /// </summary>
    private static SymbolDefinition Symbol(string id, string category, FunctionSlotKind kind, string pin1, string pin2) => new(
        new SymbolDefId(id), 1, id, category, "IEC 60617", "K", [],
        new Rect2D(0, 0, 10, 10),
        [new RectPrimitive(new Rect2D(0, 2.5, 10, 5), 0.25)],
        [new Pin(pin1, pin1, new Point2D(5, 0), PinDirection.Up), new Pin(pin2, pin2, new Point2D(5, 10), PinDirection.Down)],
        [],
        kind);
}
