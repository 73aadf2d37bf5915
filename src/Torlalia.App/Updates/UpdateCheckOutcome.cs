namespace Torlalia.App.Updates;

/// <summary>
/// Every outcome the update check can reach. <see cref="NotInstalled"/> covers every copy the app cannot
/// update; <see cref="Failed"/> is "I could not tell" (network down, bad manifest) and the app keeps running.
/// </summary>
public enum UpdateCheckOutcome
{
    /// <summary>This copy has no updater — nothing was (or could be) asked.</summary>
    NotInstalled,

    /// <summary>The feed answered and this is the newest build.</summary>
    UpToDate,

    /// <summary>A newer build exists.</summary>
    UpdateAvailable,

    /// <summary>The installer is running; the app is expected to exit now.</summary>
    InstallerLaunched,

    /// <summary>The feed could not be reached or read.</summary>
    Failed,
}
