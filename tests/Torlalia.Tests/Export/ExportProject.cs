using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.CrossReferences;
using Torlalia.Rendering;
using Torlalia.Rendering.CrossReferences;
using Torlalia.Tests.Engine;

namespace Torlalia.Tests.Export;

/// <summary>The project the export tests draw: sheet 1 holds K1's coil wired to terminal X1:1,
/// sheet 2 K1's contact, so both sheets carry cross-references; X1:2 stays spare.</summary>
internal sealed class ExportProject
{
    public Board Board { get; } = new();

    /// <summary>The cross-reference source, joined to the engine as the App's AppDocument joins it.</summary>
    public ICrossReferenceSource CrossReferences { get; }

    public ExportProject()
    {
        var page2 = Board.AddPage(2);
        var k1 = Board.AddDevice("K1",
            new FunctionSlot("coil", "A1-A2", FunctionSlotKind.Coil),
            new FunctionSlot("13", "13-14", FunctionSlotKind.AuxNO),
            new FunctionSlot("21", "21-22", FunctionSlotKind.AuxNC));
        Board.Run(new UpdateDeviceDetailsCommand(k1, "Pump \"P1\", main", "", ""));
        var coil = Board.Place(Board.Page1, Board.Coil, 100, 50);
        var contact = Board.Place(page2, Board.NoContact, 50, 50);
        Board.Run(new AssignInstanceToDeviceCommand(coil.Id, k1, "coil"));
        Board.Run(new AssignInstanceToDeviceCommand(contact.Id, k1, "13"));

        var strip = Board.Run(new AddTerminalStripCommand("X1")).StripId;
        var first = Board.Run(new AddTerminalCommand(strip, "1")).TerminalId;
        Board.Run(new AddTerminalCommand(strip, "2"));
        var terminal = Board.Place(Board.Page1, Board.Terminal, 50, 50);
        Board.Run(new AssignInstanceToTerminalCommand(terminal.Id, new TerminalBinding(strip, first)));
        Board.Wire(Board.Page1, Board.Pin(terminal, "2"), Board.Pin(coil, "A1"));

        CrossReferences = EngineCrossReferenceSource.Create<MirrorEntry>(
            Board.XRef.ReferenceFor,
            Board.XRef.MirrorFor,
            entry => new MirrorRow(entry.SlotLabel, entry.Reference));
    }
}
