namespace Torlalia.App.Installation;

/// <summary>
/// What came of creating the desktop shortcut.
/// </summary>
public enum DesktopShortcutOutcome
{
    /// <summary>No installed copy to point a shortcut at — a portable or dev run, nothing asked.</summary>
    NotInstalled,

    /// <summary>Installed, but the user declined the shortcut.</summary>
    Declined,

    /// <summary>The shortcut now exists.</summary>
    Created,

    /// <summary>Creating the shortcut failed.</summary>
    Failed,
}

/// <summary>
/// Writes the desktop shortcut. Headless tests hand in a recording fake.
/// </summary>
public interface IShortcutWriter
{
    /// <summary>Throws on failure — the caller owns the try/catch and the log.</summary>
    void CreateDesktopShortcut();
}
