using Torlalia.Core;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// The connection source a property dialog falls back to when no drawing is wired behind it — a no-op that answers "—"
/// for both ends of every terminal.
/// </summary>
public sealed class NoTerminalConnections : ITerminalConnectionSource
{
    /// <summary>The shared "no derived connection number" placeholder, so every callsite stays consistent.</summary>
    public const string None = "\u2014";

    /// <summary>The single shared instance.</summary>
    public static NoTerminalConnections Instance { get; } = new();

    /// <inheritdoc />
    public (string Held, string Crossed) ConnectionsFor(StripId stripId, TerminalId terminalId) => (None, None);
}
