/*
 * Four kinds into which a terminal connection is classified.
 */
namespace Torlalia.Engine.Terminals;

public enum TerminalConnectionKind
{
    DevicePin,
    StripTerminal,
    PageLink,
    Plug
}
