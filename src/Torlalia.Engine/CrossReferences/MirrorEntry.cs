namespace Torlalia.Engine.CrossReferences;

/// <summary>
/// One slot of a root device as it appears at a reference — a processor block's I/O mirror, the
/// bus-system equivalent of a contact mirror. Built from the device's slots rather than its pins, so a
/// spare output gets a row even while nothing uses it; that is what makes the mirror readable.
/// </summary>
/// <param name="SlotLabel">The slot's project-wide label — "X101:23".</param>
/// <param name="Reference">Where the occupant lives, in the configured cross-reference format (§7.11);
/// <c>null</c> for a spare.</param>
public sealed record MirrorEntry(string SlotLabel, string? Reference)
{
    /// <summary>True for a slot nothing is wired to.</summary>
    public bool IsSpare => string.IsNullOrEmpty(Reference);
}
