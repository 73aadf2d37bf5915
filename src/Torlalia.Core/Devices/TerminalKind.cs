/*
 * Four kinds a terminal can have, set and restored by UpdateTerminalCommand.
 */
namespace Torlalia.Core.Devices;

public enum TerminalKind
{
    FeedThrough,
    Fused,
    Disconnect,
    Earth,
}
