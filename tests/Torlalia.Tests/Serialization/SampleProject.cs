/*
 * Builds a small test project through the same command stack the program edits with. The Coil
 * definition is embedded first, two instances are placed from it, and a K1 device with one coil
 * slot is created. Only the first instance is assigned to that device, and a wire joins the A2
 * pins of both instances. The constructor publishes the ids of the two instances, the wire and the
 * device so tests can find them after saving, loading or undoing, and Stack stays exposed for
 * further edits.
 */
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Tests.Serialization;

/// <summary>A standard project with one page holding two placed coils of one device and a wire
/// between them, built through the command stack as the program edits.</summary>
internal sealed class SampleProject
{
    /// <summary>
    /// A 10 by 10 symbol with pin A1 at (5, 0) and pin A2 at (5, 10) on its vertical centre line,
    /// and the tag text placed to the right of the body.
    /// </summary>
    public static readonly SymbolDefinition Coil = new(
        new SymbolDefId("test.coil"), 1, "Coil", "Coils", "IEC 60617", "K", ["coil"],
        new Rect2D(0, 0, 10, 10),
        [new RectPrimitive(new Rect2D(0, 2.5, 10, 5), 0.25)],
        [new Pin("A1", "A1", new Point2D(5, 0), PinDirection.Up), new Pin("A2", "A2", new Point2D(5, 10), PinDirection.Down)],
        [new AttributeSlot("Tag", new Point2D(12.5, 5), 2.5, TextAnchor.LeftBaseline)],
        FunctionSlotKind.Coil);

    public Project Project { get; } = NewProjectFactory.CreateStandard("Sample");
    public CommandStack Stack { get; }
    public ElementId First { get; }
    public ElementId Second { get; }
    public ElementId Wire { get; }
    public DeviceId Device { get; }

    public SampleProject()
    {
        Stack = new CommandStack(new DocumentContext(Project, new DocumentChangeBus()));
        var page = Project.Pages[0].Id;
        // Must run before any AddSymbolCommand names this id, since the saver refuses placed
        // symbols that are not embedded.
        Stack.Execute(new EmbedSymbolCommand(Coil));
        var first = new AddSymbolCommand(page, Coil.Id, Placement.AtPoint(new Point2D(50, 50)));
        var second = new AddSymbolCommand(page, Coil.Id, Placement.AtPoint(new Point2D(100, 50)));
        Stack.Execute(first);
        Stack.Execute(second);
        var device = new AddDeviceCommand("K1", "K", [new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil)]);
        Stack.Execute(device);
        Stack.Execute(new AssignInstanceToDeviceCommand(first.ElementId, device.DeviceId, "coil"));
        // The wire's points are each coil's A2 pin offset by its placement: (50 + 5, 50 + 10) =
        // (55, 60) and (100 + 5, 50 + 10) = (105, 60).
        var wire = new AddWireCommand(page, [new Point2D(55, 60), new Point2D(105, 60)], new WireStyle("cac"),
            ConnectionRef.ToPin(first.ElementId, "A2"), ConnectionRef.ToPin(second.ElementId, "A2"));
        Stack.Execute(wire);
        (First, Second, Wire, Device) = (first.ElementId, second.ElementId, wire.ElementId, device.DeviceId);
    }
}
