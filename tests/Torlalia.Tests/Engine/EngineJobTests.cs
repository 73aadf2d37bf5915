/*
 * Tests each job the engine does for the App: project checking, terminal lists, device schedules,
 * tag linking, PLC channel planning, wire numbering, cross references and cross-page connectivity.
 * Every test builds a fresh Board, and most call a planner that returns a plan without editing the
 * project. Only the renumber test applies its plan through SetWireNumberCommand, and it then shows
 * that planning again has nothing left to do. NumberingBoard builds the three-net setup that both
 * wire-numbering tests with conflicts share.
 */
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Numbering;
using Torlalia.Engine.Plc;
using Torlalia.Engine.Reports;
using Torlalia.Engine.Terminals;

namespace Torlalia.Tests.Engine;

/// <summary>One test per job the Engine does for the App.</summary>
public class EngineJobTests
{
    [Fact]
    public void CheckProject_ReportsADuplicateTag()
    {
        var board = new Board();
        board.AddDevice("K1");
        // Adding a second device with the same tag succeeds, and it is the project check that
        // reports the duplicate.
        board.AddDevice("K1");

        var findings = board.Validation.Run(board.Project);

        Assert.Contains(findings, finding => finding.RuleId == "duplicate-device-tags");
    }

    [Fact]
    public void TerminalList_ListsPlacedAndUnplacedTerminals()
    {
        var board = new Board();
        var strip = board.Run(new AddTerminalStripCommand("X1")).StripId;
        var first = board.Run(new AddTerminalCommand(strip, "1")).TerminalId;
        board.Run(new AddTerminalCommand(strip, "2"));
        var terminal = board.Place(board.Page1, Board.Terminal, 50, 50);
        board.Run(new AssignInstanceToTerminalCommand(terminal.Id, new TerminalBinding(strip, first)));
        var coil = board.Place(board.Page1, Board.Coil, 100, 50);
        var k1 = board.AddDevice("K1", new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil));
        board.Run(new AssignInstanceToDeviceCommand(coil.Id, k1, "coil"));
        // Terminal pin "2" is wired to coil pin A1, and the coil belongs to K1 through its "coil"
        // slot.
        board.Wire(board.Page1, Board.Pin(terminal, "2"), Board.Pin(coil, "A1"));

        var list = new TerminalListBuilder(board.Project, board.Nets).Build(strip)!;

        var placed = Assert.Single(list.Placed);
        Assert.Equal("1", placed.Number);
        // The placed terminal's external side names what it is wired to, as device tag and pin: K1
        // and A1 give "K1:A1". Terminal "2" has no placed instance, so it is listed as unplaced.
        Assert.Equal("K1:A1", placed.External.Text);
        Assert.Equal("2", Assert.Single(list.Unplaced).Number);
    }

    [Fact]
    public void DeviceSchedule_ShowsUsedAndSpareContacts()
    {
        var board = new Board();
        var k1 = board.AddDevice("K1",
            new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil),
            new FunctionSlot("13", "13-14", FunctionSlotKind.AuxNO));
        var coil = board.Place(board.Page1, Board.Coil, 50, 50);
        // Only the coil slot is drawn, on page 1, so the row counts as placed with page number 1,
        // and the AuxNO slot "13-14" is spare.
        board.Run(new AssignInstanceToDeviceCommand(coil.Id, k1, "coil"));

        var row = Assert.Single(new DeviceScheduleBuilder(board.Project).Build().Rows);

        Assert.True(row.IsPlaced);
        Assert.Equal([1], row.PageNumbers);
        Assert.Equal("13-14", Assert.Single(row.SpareSlots).Label);
    }

    [Fact]
    public void TagLinker_LinksAContactToTheDeviceCarryingTheTag()
    {
        var board = new Board();
        var k1 = board.AddDevice("K1",
            new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil),
            new FunctionSlot("13", "13-14", FunctionSlotKind.AuxNO));
        var contact = board.Place(board.Page1, Board.NoContact, 50, 50);

        // The tag is typed as " k1 ", with spaces and in lower case. The plan still matches K1,
        // returns the tag as "K1", and picks the free AuxNO slot "13" for the contact.
        var plan = new TagLinker(board.Project).Plan(contact, " k1 ");

        Assert.Equal(TagLinkAction.LinkToExisting, plan.Action);
        Assert.Equal(k1, plan.DeviceId);
        Assert.Equal("K1", plan.Tag);
        Assert.Equal("13", plan.SlotId);
    }

    [Fact]
    public void TagLinker_CreatesADeviceForANewTag()
    {
        var board = new Board();
        var coil = board.Place(board.Page1, Board.Coil, 50, 50);

        // No device carries K7 yet, so the plan is to create one with a coil slot for this
        // instance, and DeviceId stays null until that device exists.
        var plan = new TagLinker(board.Project).Plan(coil, "K7");

        Assert.Equal(TagLinkAction.CreateDevice, plan.Action);
        Assert.Null(plan.DeviceId);
        Assert.Contains(plan.NewDeviceSlots, slot => slot.Kind == FunctionSlotKind.Coil && slot.Id == plan.SlotId);
    }

    [Fact]
    public void PlcConfigurator_CreatesExtendsAndReappliesChannels()
    {
        var board = new Board();
        var plc = new PlcConfigurator(board.Project);

        // A DI spec with 2 channels on rack slot 1 gives the labels %I1.0 and %I1.1.
        var create = plc.PlanCreate("A1", "A", [new PlcModuleSpec("DI", 2, 1)]);
        Assert.True(create.IsValid);
        Assert.Equal(["%I1.0", "%I1.1"], create.Slots.Select(slot => slot.Label));

        // The second channel is stored under the wrong label %I9.9, which gives reapply exactly
        // one label to restore.
        var device = board.Project.FindDevice(board.AddDevice("A1", [create.Slots[0], create.Slots[1] with { Label = "%I9.9" }]))!;
        // A DO spec with 1 channel on rack slot 2 gives the single label %Q2.0.
        var extend = plc.PlanExtend(device, [new PlcModuleSpec("DO", 1, 2)]);
        Assert.Equal("%Q2.0", Assert.Single(extend.Slots).Label);

        var reapply = plc.PlanReapply(device);
        Assert.Equal(1, reapply.ChangedCount);
        // The single update targets slot "1:1" and restores the label %I1.1, so the changed count
        // is 1.
        Assert.Equal(new PlcSlotUpdate("1:1", "%I1.1", ""), Assert.Single(reapply.Updates));
    }

    [Fact]
    public void WireNumberer_FillsBareNetsAndLeavesAConflictAlone()
    {
        var (board, numbered, bare, conflicted) = NumberingBoard();

        var plan = new WireNumberer(board.Project, board.Nets).PlanNumber(WireNumberMode.FillUnnumbered, 1);

        // The series already reaches W5, so the bare net continues from W6.
        Assert.Equal(new WireNumberAssignment(bare, "W6"), Assert.Single(plan.Assignments));
        Assert.Equal(1, plan.ChangedCount);
        // The two wires of the conflicted net say W1 and W2, so the net is reported as one
        // conflict and left unchanged in the preview.
        Assert.Equal(["W1", "W2"], Assert.Single(plan.Conflicts).Numbers.Order());
        Assert.Contains(plan.Preview, row => row.HasConflict && !row.Changed && row.Wires.ToHashSet().SetEquals(conflicted));
        // The net already numbered W5 counts as numbered, so no assignment touches its wire.
        Assert.DoesNotContain(plan.Assignments, assignment => assignment.WireId == numbered);
    }

    [Fact]
    public void WireNumberer_FillLeavesANumberedNetAlone()
    {
        var board = new Board();
        var a = board.Place(board.Page1, Board.Coil, 50, 50);
        var b = board.Place(board.Page1, Board.Coil, 100, 50);
        // Both wires join the same two pins and so form one net. Only one of them carries W5, but
        // fill treats the whole net as numbered.
        board.Run(new SetWireNumberCommand(board.Wire(board.Page1, Board.Pin(a, "A1"), Board.Pin(b, "A1")), "W5"));
        board.Wire(board.Page1, Board.Pin(b, "A1"), Board.Pin(a, "A1"));

        var plan = new WireNumberer(board.Project, board.Nets).PlanNumber(WireNumberMode.FillUnnumbered, 1);

        Assert.False(Assert.Single(plan.Preview).Changed);
        Assert.True(plan.IsNoOp);
    }

    [Fact]
    public void WireNumberer_RenumbersEveryNetFromTheStart()
    {
        var (board, _, _, conflicted) = NumberingBoard();
        var numberer = new WireNumberer(board.Project, board.Nets);

        // Renumbering from 1 gives the two nets without a conflict W1 and W2, in one W series
        // covering 1 to 2. The conflicted net still gets no assignment.
        var plan = numberer.PlanNumber(WireNumberMode.RenumberAll, 1);
        foreach (var assignment in plan.Assignments)
            board.Run(new SetWireNumberCommand(assignment.WireId, assignment.Number));

        Assert.Equal(["W1", "W2"], plan.Preview.Where(row => !row.HasConflict).Select(row => row.NewNumber).Order());
        Assert.Equal(new WireNumberSeries("W", 1, 2), Assert.Single(plan.Series));
        Assert.DoesNotContain(plan.Assignments, assignment => conflicted.Contains(assignment.WireId));
        // Once the assignments are applied, planning again with the same mode and start finds
        // nothing to change.
        Assert.True(numberer.PlanNumber(WireNumberMode.RenumberAll, 1).IsNoOp);
    }

    [Fact]
    public void XRef_MirrorsTheCoilAndContactsOfTwoPagesAtTheDeviceRoot()
    {
        var board = new Board();
        var page2 = board.AddPage(2);
        var k1 = board.AddDevice("K1",
            new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil),
            new FunctionSlot("13", "13-14", FunctionSlotKind.AuxNO),
            new FunctionSlot("21", "21-22", FunctionSlotKind.AuxNC));
        // The relay is assigned to K1 with a null slot, which makes it the device root, where the
        // mirror of every slot is shown.
        var root = board.Place(board.Page1, Board.Relay, 50, 50);
        var coil = board.Place(board.Page1, Board.Coil, 100, 50);
        var contact = board.Place(page2, Board.NoContact, 50, 50);
        board.Run(new AssignInstanceToDeviceCommand(root.Id, k1, null));
        board.Run(new AssignInstanceToDeviceCommand(coil.Id, k1, "coil"));
        board.Run(new AssignInstanceToDeviceCommand(contact.Id, k1, "13"));

        var mirror = board.XRef.MirrorFor(root)!;

        // The contact sits on page 2, so its reference starts with "/2.".
        Assert.StartsWith("/2.", board.XRef.ReferenceFor(contact));
        // The mirror lists all three of K1's slots in device order. Filled slots show their drawn
        // instance's reference, and the AuxNC slot "21-22", never drawn, is spare.
        Assert.Equal(["A1-A2", "13-14", "21-22"], mirror.Select(entry => entry.SlotLabel));
        Assert.Equal(board.XRef.ReferenceFor(coil), mirror[0].Reference);
        Assert.Equal(board.XRef.ReferenceFor(contact), mirror[1].Reference);
        Assert.True(mirror[2].IsSpare);
        // A slot instance's location points back to the reference of the device root.
        Assert.Equal(board.XRef.ReferenceFor(root), board.XRef.LocationOf(contact));
    }

    [Fact]
    public void Connectivity_JoinsNetsThroughAPageLinkPair()
    {
        var board = new Board();
        var page2 = board.AddPage(2);
        var first = board.Place(board.Page1, Board.Coil, 50, 50);
        var second = board.Place(page2, Board.Coil, 50, 50);
        var out1 = board.Run(new AddPageLinkArrowCommand(board.Page1, new Point2D(200, 50), LinkDirection.Right, "L1")).ElementId;
        // Both arrows carry L1, so they pair and join the nets on the two pages into one net that
        // spans pages.
        var in2 = board.Run(new AddPageLinkArrowCommand(page2, new Point2D(20, 50), LinkDirection.Left, "L1")).ElementId;
        board.Wire(board.Page1, Board.Pin(first, "A1"), ConnectionRef.ToJunction(out1));
        board.Wire(page2, ConnectionRef.ToJunction(in2), Board.Pin(second, "A1"));

        var net = board.Nets.NetOfPin(first.Id, "A1")!;

        Assert.Same(net, board.Nets.NetOfPin(second.Id, "A1"));
        Assert.True(net.SpansPages);
    }

    /// <summary>Three nets of "W"-prefixed wires on one page: one numbered W5, one bare, and one whose
    /// two wires say W1 and W2.</summary>
    internal static (Board Board, Torlalia.Core.ElementId Numbered, Torlalia.Core.ElementId Bare, Torlalia.Core.ElementId[] Conflicted) NumberingBoard()
    {
        var board = new Board();
        // Only the "cac" type gets the prefix "W", and the whole table is written back through a
        // command so the change goes through the stack.
        var types = board.Project.Settings.WireTypes.Select(type => type.Id == "cac" ? type with { NumberPrefix = "W" } : type).ToList();
        board.Run(new UpdateWireTypesCommand(types, "cac"));
        var a = board.Place(board.Page1, Board.Coil, 50, 50);
        var b = board.Place(board.Page1, Board.Coil, 100, 50);
        var c = board.Place(board.Page1, Board.Coil, 150, 50);
        // The A1 wire between a and b will carry W5, while the A2 wire between them stays bare.
        // The two wires between c's A1 and A2 run in opposite directions but join the same pins,
        // so they make one net.
        var numbered = board.Wire(board.Page1, Board.Pin(a, "A1"), Board.Pin(b, "A1"));
        var bare = board.Wire(board.Page1, Board.Pin(a, "A2"), Board.Pin(b, "A2"));
        Torlalia.Core.ElementId[] conflicted =
        [
            board.Wire(board.Page1, Board.Pin(c, "A1"), Board.Pin(c, "A2")),
            board.Wire(board.Page1, Board.Pin(c, "A2"), Board.Pin(c, "A1")),
        ];
        // Numbering the first net W5 and the pair W1 and W2 sets the series high mark at 5, so a
        // fill continues at W6.
        board.Run(new SetWireNumberCommand(numbered, "W5"));
        board.Run(new SetWireNumberCommand(conflicted[0], "W1"));
        board.Run(new SetWireNumberCommand(conflicted[1], "W2"));
        return (board, numbered, bare, conflicted);
    }
}
