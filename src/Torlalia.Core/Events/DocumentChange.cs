/*
 * Each kind of document change is its own record deriving from DocumentChange, carrying the Id of
 * the affected item, and for settings, metadata and modifications a free-text Aspect string. Being
 * records, two notifications with equal values compare equal.
 */
namespace Torlalia.Core.Events;

public abstract record DocumentChange;

public sealed record EmbeddedSymbolsChanged(SymbolDefId SymbolDefId) : DocumentChange;
public sealed record SettingsChanged(string Aspect) : DocumentChange;
public sealed record TerminalStripsChanged(StripId StripId) : DocumentChange;
public sealed record PlugsChanged(PlugId PlugId) : DocumentChange;
public sealed record MetadataChanged(string Aspect) : DocumentChange;
/// <summary>
/// ElementAdded and ElementRemoved also carry the page, while ElementModified carries only the
/// element Id.
/// </summary>
public sealed record ElementAdded(PageId PageId, ElementId ElementId) : DocumentChange;
public sealed record ElementRemoved(PageId PageId, ElementId ElementId) : DocumentChange;
public sealed record ElementModified(ElementId ElementId, string Aspect) : DocumentChange;
public sealed record DeviceAdded(DeviceId DeviceId) : DocumentChange;
public sealed record DeviceRemoved(DeviceId DeviceId) : DocumentChange;
public sealed record DeviceModified(DeviceId DeviceId, string Aspect) : DocumentChange;
public sealed record PageAdded(PageId PageId) : DocumentChange;
public sealed record PageRemoved(PageId PageId) : DocumentChange;
public sealed record PageModified(PageId PageId, string Aspect) : DocumentChange;
/// <summary>
/// Carries no data; it reports that the page order changed as a whole.
/// </summary>
public sealed record PagesReordered() : DocumentChange;
