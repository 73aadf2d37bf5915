using System.IO;

using Torlalia.Core.Documents;

using Torlalia.App.Library;
using Torlalia.Serialization.Container;

namespace Torlalia.App.Documents;

/// <summary>
/// Crash-recovery snapshots of unsaved documents (§12.5): the session's one
/// snapshot file, periodic atomic saves onto it, orphans offered back at
/// startup and removed on a clean close.
/// </summary>
public sealed class RecoveryStore
{
	/// <summary>
	/// Scan matches this pattern, while DiscardAll uses a wider one that also catches backup files.
	/// </summary>
	private const string Pattern = "recovery-*.elecproj";

	/// <summary>
	/// Null until SessionTarget is first read or Adopt sets it; Scan excludes only this value.
	/// </summary>
	private string? _sessionTarget;

	/// <summary>
	/// Initializes a store over a directory.
	/// </summary>
	/// <param name="directory">The directory; <see langword="null"/> uses <see cref="DefaultDirectory"/>.</param>
	public RecoveryStore(string? directory = null)
	{
		// Nothing is created here; Snapshot creates the directory on first save.
		Directory = directory ?? DefaultDirectory;
	}

	/// <summary>
	/// The per-user recovery directory, beside the library's per-user files —
	/// never the install directory (§12.5, §31, §6).
	/// </summary>
	public static string DefaultDirectory =>
		Path.Combine(Path.GetDirectoryName(UserSymbolPreferences.DefaultPath)!, "Recovery");

	/// <summary>
	/// The directory.
	/// </summary>
	public string Directory { get; }

	/// <summary>
	/// The session's snapshot path — one file, periodically overwritten with
	/// the document's current state, so ten sessions leave no ten orphans
	/// (§12.5). Stable within a session; the first call picks it.
	/// </summary>
	public string SessionTarget =>
		_sessionTarget ??= Path.Combine(Directory,
			$"recovery-{DateTimeOffset.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}.elecproj");

	/// <summary>
	/// Lists the recovery snapshots from sessions that did not exit cleanly —
	/// every snapshot except this session's own.
	/// </summary>
	/// <returns>
	/// The snapshots, newest first; empty when none are left.
	/// </returns>
	public IReadOnlyList<RecoverySnapshot> Scan()
	{
		// A missing directory means no snapshots, not an error.
		if (!System.IO.Directory.Exists(Directory))
			return Array.Empty<RecoverySnapshot>();

		// Ordered by UTC write time to avoid local clock shifts, but reported in local time for
		// display.
		return [.. new DirectoryInfo(Directory)
			.GetFiles(Pattern)
			.Where(file => !string.Equals(file.FullName, _sessionTarget, StringComparison.OrdinalIgnoreCase))
			.OrderByDescending(file => file.LastWriteTimeUtc)
			.Select(file => new RecoverySnapshot(file.FullName, file.LastWriteTime))];
	}

	/// <summary>
	/// Saves a document to the session's snapshot path (§12.5) — atomic, so a
	/// crash mid-save leaves the previous snapshot intact; the app calls it
	/// periodically and on crash signals.
	/// </summary>
	/// <param name="document">The document.</param>
	/// <returns>
	/// <see langword="null"/> on a clean save; the failure message when the
	/// disk refuses — the caller decides how loudly to offer it (§12.5: "a
	/// disk failure is shown visibly"), never as an unhandled exception.
	/// </returns>
	public string? Snapshot(AppDocument document)
	{
		// Null is rejected before the try, so it surfaces as an exception rather than a returned
		// message.
		ArgumentNullException.ThrowIfNull(document);
		try
		{
			// Creating an existing directory is a no-op, so this is safe to repeat on every
			// snapshot.
			System.IO.Directory.CreateDirectory(Directory);
			// Reading SessionTarget here fixes the session path on the first snapshot if it was
			// not set already.
			AtomicProjectSaver.SaveAtomic(document.Project, SessionTarget,
				AppDocument.AppVersion, document.Created);
			return null;
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
			or NotSupportedException)
		{
			// Only I/O-type failures become messages; any other exception still propagates to the
			// caller.
			return "Autosave snapshot failed — " + ex.Message;
		}
	}

	/// <summary>
	/// Points the store at an existing snapshot file, so the next periodic
	/// save overwrites it with the document's current state: a user who keeps
	/// working on a recovered orphan must not leave that orphan for the next
	/// launch to restore a second time (§12.5).
	/// </summary>
	/// <param name="path">The snapshot path to adopt.</param>
	public void Adopt(string path)
	{
		ArgumentException.ThrowIfNullOrWhiteSpace(path);
		// Replacing the target also means Scan stops listing the adopted file as an orphan.
		_sessionTarget = path;
	}

	/// <summary>
	/// Removes the session's snapshot file (and its backup) — a clean save or
	/// a discard must not leave a "recovery" offer for an identical document
	/// on the next launch (§12.5).
	/// </summary>
	public void Discard()
	{
		// Reading SessionTarget picks a fresh path if none was set; deleting a file that does not
		// exist does nothing.
		TryDelete(SessionTarget);
	}

	/// <summary>
	/// Removes every recovery snapshot — the startup offer resolved either way.
	/// </summary>
	public void DiscardAll()
	{
		if (!System.IO.Directory.Exists(Directory))
			return;
		// The "recovery-*" mask also matches .bak files, and this session's own snapshot is
		// removed too.
		foreach (string file in System.IO.Directory.GetFiles(Directory, "recovery-*"))
			TryDelete(file);
	}

	private static void TryDelete(string path)
	{
		try
		{
			if (File.Exists(path))
				File.Delete(path);
			// The backup left by the atomic saver sits beside the snapshot with a .bak suffix, so
			// it is removed with it.
			string backup = path + ".bak";
			if (File.Exists(backup))
				File.Delete(backup);
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
		{
			// Best effort — a snapshot that will not delete is offered again.
		}
	}
}
