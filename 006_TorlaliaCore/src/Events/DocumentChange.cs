namespace Torlalia.Core.Events;

/// <summary>
/// Base of every change notice published on the bus; listeners switch on the concrete record type.
/// </summary>
public abstract record DocumentChange;

public sealed record EmbeddedSymbolsChanged(SymbolDefId SymbolDefId) : DocumentChange;
public sealed record SettingsChanged(string Aspect) : DocumentChange;
public sealed record TerminalStripsChanged(StripId StripId) : DocumentChange;
public sealed record PlugsChanged(PlugId PlugId) : DocumentChange;
public sealed record MetadataChanged(string Aspect) : DocumentChange;
