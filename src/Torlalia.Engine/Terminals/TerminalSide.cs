/*
 * Distinguishes the internal and external side of a terminal.
 */
namespace Torlalia.Engine.Terminals;

public enum TerminalSide
{
    Internal,
    External
}
