/*
 * Tests the WPF-free helpers the canvas tools call: the move plan for a selection, the plan for
 * dropping a dragged wire end on a snap target, and how a snap becomes a connection reference or a
 * junction split. The constructor gives every test two coils with a wire from A2 of the first to
 * A2 of the second. Plans are applied through the command stack in the order the pointer's release
 * uses, so undo behaves as it does in the editor.
 */
using Torlalia.App.Canvas;
using Torlalia.App.Documents;
using Torlalia.App.Editing;
using Torlalia.App.Tools;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine;
using Torlalia.Engine.Snapping;
using Torlalia.Tests.Engine;

namespace Torlalia.Tests.Canvas;

/// <summary>
/// The WPF-free parts the canvas tools stand on: the pointer's move plan and its wire-end drop, and
/// what a snap binds a wire end to. The tools themselves are WPF and cannot run here.
/// </summary>
public sealed class CanvasToolTests
{
    // Coils at (50, 50) and (100, 50): pin A1 sits at (+5, 0), A2 at (+5, +10).
    private readonly Board _board = new();
    private readonly SymbolInstance _a;
    private readonly SymbolInstance _b;
    private readonly ElementId _wire;

    public CanvasToolTests()
    {
        _a = _board.Place(_board.Page1, Board.Coil, 50, 50);
        _b = _board.Place(_board.Page1, Board.Coil, 100, 50);
        // The wire's vertices (55,60) and (105,60) are the A2 pins of the coils at x 50 and 100,
        // each found as the coil's origin plus the pin offset (5,10).
        _wire = _board.Run(new AddWireCommand(_board.Page1, [new Point2D(55, 60), new Point2D(105, 60)],
            new WireStyle("cac"), Board.Pin(_a, "A2"), Board.Pin(_b, "A2"))).ElementId;
    }

    private Page Page => _board.Project.Pages[0];

    /// <summary>
    /// The wire is looked up by id on each use, so the assertions read the page's current element.
    /// </summary>
    private Wire TheWire => (Wire)Page.FindElement(_wire)!;

    [Fact]
    public void MovingASymbol_StretchesTheWireBoundToIt()
    {
        // Only coil a is selected and shifted by (10,0), and the plan carries both its move and
        // the new route for the wire bound to it.
        var plan = MoveSelection.For(new PageContext(_board.Project, Page), new HashSet<ElementId> { _a.Id }, new Point2D(10, 0));

        // Applied as the pointer's release applies it: the moves, then the routes.
        foreach (var move in plan.Moves) _board.Stack.Execute(move.ToCommand("Move"));
        foreach (var route in plan.Routes) _board.Stack.Execute(new SetWireVerticesCommand(route.Id, route.Vertices));

        Assert.Equal(new Point2D(60, 50), _a.Placement.Apply(Point2D.Origin));
        // Only the bound start vertex follows the coil: (55,60) plus (10,0) gives (65,60), while
        // the end on coil b stays at (105,60).
        Assert.Equal([new Point2D(65, 60), new Point2D(105, 60)], TheWire.Vertices);
    }

    [Fact]
    public void DroppingAWireEndOnAnotherPin_RebindsIt()
    {
        var c = _board.Place(_board.Page1, Board.Coil, 100, 80);
        // Coil c at (100,80) has its A1 pin at (105,80), which is where the snap candidate is
        // placed.
        var drop = new SnapCandidate(new Point2D(105, 80), SnapKind.ConnectionPoint, c.Id, "A1", 0);

        var plan = WireEndDrag.For(TheWire, atStart: false, drop);

        Assert.True(plan.Rebinds);
        Assert.Equal(Board.Pin(c, "A1"), plan.NewRef);
        Assert.Equal(new Point2D(105, 80), plan.EndAt(false));
        // The end moves onto a different pin, so the old vertex list cannot be kept.
        Assert.False(plan.KeepsRoute(TheWire));
    }

    [Fact]
    public void DroppingABoundEndOnTheGrid_Detaches_AndOnItsOwnPin_ChangesNothing()
    {
        // A grid snap carries no element, so the bound start end detaches. Snapping back onto coil
        // a's A2 at (55,60), where the end is already bound, is not a rebind and keeps the route.
        var onGrid = WireEndDrag.For(TheWire, atStart: true, new SnapCandidate(new Point2D(55, 70), SnapKind.Grid, null, null, 0));
        var home = WireEndDrag.For(TheWire, atStart: true,
            new SnapCandidate(new Point2D(55, 60), SnapKind.ConnectionPoint, _a.Id, "A2", 0));

        Assert.True(onGrid.Detaches);
        Assert.False(home.Rebinds);
        Assert.True(home.KeepsRoute(TheWire));
    }

    [Fact]
    public void ASnap_BindsAWireEndToAJunctionOrAConnector_ButNotToAWiresOwnEnd()
    {
        var id = ElementId.New();

        Assert.Equal(ConnectionRef.ToJunction(id), SnapRefs.ConnectionFor(new SnapCandidate(default, SnapKind.Junction, id, null, 0)));
        Assert.Equal(new ConnectionRef(id, null), SnapRefs.ConnectionFor(new SnapCandidate(default, SnapKind.PageLink, id, null, 0)));
        // A vertex snap on the existing wire's start point gives false from Binds, so a new wire
        // end is not tied to another wire's vertex.
        Assert.False(SnapRefs.Binds(Page, new SnapCandidate(new Point2D(55, 60), SnapKind.WireVertex, _wire, null, 0)));
    }

    [Fact]
    public void AWireStartedOnAnotherWire_SplitsItAtAJunction_InOneUndoStep()
    {
        // The point (80,60) lies on the existing wire's segment, which runs from x 55 to x 105.
        var onWire = new SnapCandidate(new Point2D(80, 60), SnapKind.WireSegment, _wire, null, 0);

        // As the wire tool commits: the split and the new wire in one transaction.
        using (_board.Stack.BeginTransaction("Draw wire"))
        {
            // Binding on a segment snap splits the wire at a junction. Doing it inside the open
            // transaction puts the split and the new wire into one undo step.
            var start = SnapRefs.Bind(_board.Stack, Page, onWire);
            _board.Run(new AddWireCommand(_board.Page1, [new Point2D(80, 60), new Point2D(80, 90)], new WireStyle("cac"), start, null));
        }

        var junction = Assert.Single(Page.Elements.OfType<Junction>());
        Assert.Equal(new Point2D(80, 60), junction.Position);
        // Three wires touch the junction: the two halves of the split wire and the new wire.
        Assert.Equal(3, Page.Elements.OfType<Wire>().Count(w => w.StartRef == ConnectionRef.ToJunction(junction.Id)
            || w.EndRef == ConnectionRef.ToJunction(junction.Id)));
        _board.Stack.Undo();
        // A single undo removes the junction, both halves and the new wire, and brings back the
        // original wire id beside the two coils.
        Assert.Equal([_wire], Page.Elements.Select(e => e.Id).Where(id => id != _a.Id && id != _b.Id));
    }

    [Fact]
    public void AnElementThatUndoRemoves_LeavesTheSelection()
    {
        // Selection lives on the App document rather than on the board, so this test uses a full
        // AppDocument and disposes it at the end.
        using var document = AppDocument.NewStandard();
        var text = new AddTextCommand(document.CurrentPage.Id, new Point2D(20, 20), "Note", 3.5);
        document.Stack.Execute(text);
        document.SetSelection([text.ElementId]);

        document.Stack.Undo();

        // Undoing the text command removes the element, and its id leaves the selection with it.
        Assert.Empty(document.Selection);
    }
}
