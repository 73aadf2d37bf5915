using Torlalia.Core;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// What a terminal's panel row reports about how its slots are wired — the seam the panel's Slots table reads
/// and the headless tests double. The panel never holds the page or the wire collection, only the two
/// strings that describe a slot.
/// </summary>
public interface ITerminalConnectionSource
{
    (string Held, string Crossed) ConnectionsFor(StripId stripId, TerminalId terminalId);
}
