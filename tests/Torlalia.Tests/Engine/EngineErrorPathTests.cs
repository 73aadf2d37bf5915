/*
 * Tests the refusals and edge cases the engine's jobs rest on: terminal checks and lists, tag
 * linking, PLC channel planning, wire numbering, page-link connectivity and symbol lookup. Each
 * test builds its own Board, so edits never leak between tests. Builders that take both a project
 * and a connectivity engine must refuse an engine built on a different project. The tests check
 * this by pairing a fresh board's project with another board's nets.
 */
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Numbering;
using Torlalia.Engine.Plc;
using Torlalia.Engine.Symbols;
using Torlalia.Engine.Terminals;

namespace Torlalia.Tests.Engine;

/// <summary>The rules and refusals the Engine's jobs rest on.</summary>
public class EngineErrorPathTests
{
    [Fact]
    public void CheckProject_FlagsATerminalOnNoStrip()
    {
        var board = new Board();
        var terminal = board.Place(board.Page1, Board.Terminal, 50, 50);

        // A terminal symbol placed but never bound to a strip gives exactly one finding with this
        // rule id, and the finding points at that element.
        var finding = Assert.Single(board.Validation.Run(board.Project), f => f.RuleId == "unbound-terminal-instance");

        Assert.Equal(terminal.Id, finding.ElementId);
    }

    [Fact]
    public void TerminalList_ReportsAnInstanceWhoseTerminalWasRemovedAsDangling()
    {
        var board = new Board();
        var strip = board.Run(new AddTerminalStripCommand("X1")).StripId;
        var gone = board.Run(new AddTerminalCommand(strip, "1")).TerminalId;
        var terminal = board.Place(board.Page1, Board.Terminal, 50, 50);
        board.Run(new AssignInstanceToTerminalCommand(terminal.Id, new TerminalBinding(strip, gone)));
        // The instance is bound to terminal "1" and the terminal is then removed. The binding is
        // left in place and is reported later rather than dropped.
        board.Run(new RemoveTerminalCommand(strip, gone));

        var list = new TerminalListBuilder(board.Project, board.Nets).Build(strip)!;

        Assert.Empty(list.Rows);
        // The strip has no terminals left, so it has no rows, and the orphaned instance is its
        // single dangling entry.
        Assert.Equal(terminal.Id, Assert.Single(list.Dangling).InstanceId);
    }

    [Fact]
    public void TerminalList_RefusesTheNetsOfAnotherProject()
    {
        var board = new Board();

        // Each Board owns a separate project, so these nets belong to another project and the
        // constructor throws.
        Assert.Throws<ArgumentException>(() => new TerminalListBuilder(new Board().Project, board.Nets));
    }

    [Fact]
    public void TagLinker_AddsAContactWhenEveryOneOfItsKindIsDrawn()
    {
        var board = new Board();
        var k1 = board.AddDevice("K1", new FunctionSlot("13", "13-14", FunctionSlotKind.AuxNO));
        var drawn = board.Place(board.Page1, Board.NoContact, 50, 50);
        // K1's only AuxNO slot, "13", is taken by the first contact, which leaves no free slot of
        // that kind for the second.
        board.Run(new AssignInstanceToDeviceCommand(drawn.Id, k1, "13"));
        var second = board.Place(board.Page1, Board.NoContact, 100, 50);

        var plan = new TagLinker(board.Project).Plan(second, "K1");

        var added = Assert.Single(plan.NewDeviceSlots);
        Assert.Equal(FunctionSlotKind.AuxNO, added.Kind);
        Assert.NotEqual("13-14", added.Label);
        Assert.Equal(added.Id, plan.SlotId);
        // The plan adds a new AuxNO slot with a label other than "13-14" and links the contact to
        // it. Because a slot is added instead of shared, the device is not over-allocated.
        Assert.False(plan.OverAllocated);
    }

    [Fact]
    public void PlcConfigurator_RefusesAKindWithoutAPattern()
    {
        // "XX" has no channel pattern, so the plan is invalid, holds no slots, and quotes the kind
        // in its refusal.
        var plan = new PlcConfigurator(new Board().Project).PlanCreate("A1", "A", [new PlcModuleSpec("XX", 2, 1)]);

        Assert.False(plan.IsValid);
        Assert.Empty(plan.Slots);
        Assert.Contains("\"XX\"", plan.Refusal);
    }

    [Fact]
    public void PlcConfigurator_RefusesToExtendIntoAnOccupiedRackSlot()
    {
        var board = new Board();
        var plc = new PlcConfigurator(board.Project);
        var created = plc.PlanCreate("A1", "A", [new PlcModuleSpec("DI", 2, 1)]);
        var device = board.Project.FindDevice(board.AddDevice("A1", [.. created.Slots]))!;

        // The DO module asks for rack slot 1, which the DI module created above already fills, so
        // the plan is refused and the refusal quotes "1:0".
        var plan = plc.PlanExtend(device, [new PlcModuleSpec("DO", 1, 1)]);

        Assert.False(plan.IsValid);
        Assert.Contains("1:0", plan.Refusal);
    }

    [Fact]
    public void PlcConfigurator_SkipsAChannelWhoseIdHidesItsRackSlot()
    {
        var board = new Board();
        // The slot id "in0" does not show a rack slot the way ids like "1:1" do, so reapply skips
        // the slot and has nothing to change.
        var device = board.Project.FindDevice(board.AddDevice("A1",
            new FunctionSlot("in0", "%I1.0", FunctionSlotKind.PlcChannel, PlcKind: "DI")))!;

        var plan = new PlcConfigurator(board.Project).PlanReapply(device);

        Assert.Equal("in0", Assert.Single(plan.Skipped).SlotId);
        Assert.True(plan.IsNoOp);
    }

    [Fact]
    public void WireNumberer_SkipsANetWhoseWireTypeIsUnknown()
    {
        var board = new Board();
        var a = board.Place(board.Page1, Board.Coil, 50, 50);
        var b = board.Place(board.Page1, Board.Coil, 100, 50);
        board.Wire(board.Page1, Board.Pin(a, "A1"), Board.Pin(b, "A1"), type: "nope");

        // No wire type "nope" exists, so that wire's net is skipped with the type quoted in the
        // reason, and the plan previews and changes nothing.
        var plan = new WireNumberer(board.Project, board.Nets).PlanNumber(WireNumberMode.FillUnnumbered, 1);

        Assert.Contains("\"nope\"", Assert.Single(plan.Skipped).Reason);
        Assert.Empty(plan.Preview);
        Assert.True(plan.IsNoOp);
    }

    [Fact]
    public void WireNumberer_RefusesTheNetsOfAnotherProject()
    {
        var board = new Board();

        Assert.Throws<ArgumentException>(() => new WireNumberer(new Board().Project, board.Nets));
    }

    [Fact]
    public void Connectivity_KeepsPageLinksOfDifferentGroupsApart()
    {
        var board = new Board();
        var page2 = board.AddPage(2);
        var first = board.Place(board.Page1, Board.Coil, 50, 50);
        var second = board.Place(page2, Board.Coil, 50, 50);
        // The two arrows carry different labels, L1 and L2, so they do not pair across pages.
        var out1 = board.Run(new AddPageLinkArrowCommand(board.Page1, new Point2D(200, 50), LinkDirection.Right, "L1")).ElementId;
        var in2 = board.Run(new AddPageLinkArrowCommand(page2, new Point2D(20, 50), LinkDirection.Left, "L2")).ElementId;
        board.Wire(board.Page1, Board.Pin(first, "A1"), ConnectionRef.ToJunction(out1));
        board.Wire(page2, ConnectionRef.ToJunction(in2), Board.Pin(second, "A1"));

        // The coils end up on separate net objects, not one shared net.
        Assert.NotSame(board.Nets.NetOfPin(first.Id, "A1"), board.Nets.NetOfPin(second.Id, "A1"));
    }

    [Fact]
    public void SymbolLookup_NamesTheMissingSymbol()
    {
        var missing = new SymbolDefId("lib.absent");

        // The Board embeds only its four test symbols, so resolving any other id throws, and the
        // exception carries the id both as a property and in its message.
        var thrown = Assert.Throws<MissingSymbolException>(() => new EmbeddedSymbolLookup(new Board().Project).Resolve(missing));

        Assert.Equal(missing, thrown.SymbolDefId);
        Assert.Contains("lib.absent", thrown.Message);
    }
}
