namespace Torlalia.App.Updates;

/// <summary>
/// The result of one update check: what the window shows and, when a newer release exists, whether
/// the person may apply it.
/// </summary>
/// <param name="NewVersion">
/// The version on offer. It is null unless <see cref="Outcome"/> is <see cref="UpdateCheckOutcome.UpdateAvailable"/>.
/// </param>
public sealed record UpdateCheckResult(UpdateCheckOutcome Outcome, string Message, string? NewVersion = null)
{
    /// <summary>
    /// Only UpdateAvailable can be applied; InstallerLaunched and Failed both read false.
    /// </summary>
    public bool CanApply => Outcome == UpdateCheckOutcome.UpdateAvailable;

    // Factory helpers so callers don't have to think about message copy in two places.
    public static UpdateCheckResult NotInstalled() =>
        new(UpdateCheckOutcome.NotInstalled, "This copy is running from a development build, so there is nothing to update — updates apply to installed copies of CrossBribera.");

    /// <summary>
    /// Also returned by apply when nothing is pending, so this message does not prove a check ran.
    /// </summary>
    public static UpdateCheckResult UpToDate(string currentVersion) =>
        new(UpdateCheckOutcome.UpToDate, $"CrossBribera {currentVersion} is up to date.");

    /// <summary>
    /// When <paramref name="mandatory"/> is set, the message says that the update is required. The
    /// result carries no separate flag for it.
    /// </summary>
    public static UpdateCheckResult Available(string currentVersion, string newVersion, string notes = "", bool mandatory = false)
    {
        // A mandatory release is visible only in this text; callers cannot branch on it.
        var message = $"CrossBribera {newVersion} is available. You are running {currentVersion}.";
        if (mandatory)
            message += $" This update is required.";
        // Whitespace-only notes add nothing, so there is no trailing blank paragraph.
        if (!string.IsNullOrWhiteSpace(notes))
            message += "\n\n" + notes.Trim();
        return new(UpdateCheckOutcome.UpdateAvailable, message, newVersion);
    }

    /// <summary>
    /// Returned after the launcher has run; with the default launcher the shutdown is already
    /// queued.
    /// </summary>
    public static UpdateCheckResult InstallerLaunched() =>
        new(UpdateCheckOutcome.InstallerLaunched, "The installer has started. CrossBribera will now close so the update can be applied.");

    /// <summary>
    /// Check and apply failures share one outcome and differ only in the message prefix.
    /// </summary>
    public static UpdateCheckResult CheckFailed(string detail) =>
        new(UpdateCheckOutcome.Failed, $"Could not check for updates. ({detail})");

    public static UpdateCheckResult ApplyFailed(string detail) =>
        new(UpdateCheckOutcome.Failed, $"Could not download the update. ({detail})");
}
