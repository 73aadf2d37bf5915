namespace Torlalia.Core.Devices;

/// <summary>A terminal strip: an ordered set of wiring terminals wires and symbols can connect to.</summary>
public sealed class TerminalStrip
{
    /// <summary>
    /// List order is the physical terminal order, so JumperToNext on a terminal refers to the next
    /// entry in this list.
    /// </summary>
    private readonly List<Terminal> _terminals = [];

    internal TerminalStrip(StripId id, string tag)
    {
        Id = id;
        Tag = tag;
    }

    /// <summary>The strip's identifier.</summary>
    public StripId Id { get; }

    /// <summary>The strip reference designator tag, like "X2".</summary>
    public string Tag { get; internal set; }

    /// <summary>Where the strip is installed, like "field junction box".</summary>
    public string Location { get; internal set; } = "";

    /// <summary>The strip's terminals, in order.</summary>
    public IReadOnlyList<Terminal> Terminals => _terminals;

    /// <summary>Mutable terminal list, for the editing layer.</summary>
    internal List<Terminal> TerminalsMutable => _terminals;
}
