namespace Torlalia.Core.Devices;

/// <summary>A wiring terminal on a strip. Jumpers join the outgoing conductor to the next terminal.</summary>
public sealed class Terminal
{
    /// <summary>
    /// Kind starts at the enum default, CsaMm2 at 2.5 mm² and BlockId empty; the editing layer sets
    /// them afterwards.
    /// </summary>
    internal Terminal(TerminalId id, string number)
    {
        Id = id;
        Number = number;
    }

    /// <summary>The terminal's identifier.</summary>
    public TerminalId Id { get; }

    /// <summary>The terminal number on the strip, like "1" to "25" or "2.1-2.2".</summary>
    public string Number { get; internal set; }

    /// <summary>The electrical kind of the terminal.</summary>
    public TerminalKind Kind { get; internal set; }

    /// <summary>The terminal cross-section in mm².</summary>
    public double CsaMm2 { get; internal set; } = 2.5;

    /// <summary>Whether the outgoing conductor is jumpered to the next terminal.</summary>
    public bool JumperToNext { get; internal set; }

    /// <summary>Whether the outgoing conductor is jumpered to the next terminal level.</summary>
    public bool JumperToNextLevel { get; internal set; }

    /// <summary>Free text grouping terminals into blocks, like "DI block".</summary>
    public string BlockId { get; internal set; } = "";
}
