namespace Torlalia.Core.Documents;

/// <summary>Binding of a symbol instance to a terminal.</summary>
public sealed record TerminalBinding(StripId StripId, TerminalId TerminalId);
