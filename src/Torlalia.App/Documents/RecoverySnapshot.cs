namespace Torlalia.App.Documents;

/// <summary>
/// One recovery snapshot left from a session that did not exit cleanly.
/// </summary>
/// <param name="Path">The snapshot file path.</param>
/// <param name="Modified">The snapshot's last-write time.</param>
public readonly record struct RecoverySnapshot(string Path, DateTimeOffset Modified);
