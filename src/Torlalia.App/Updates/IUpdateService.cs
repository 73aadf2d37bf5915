namespace Torlalia.App.Updates;

/// <summary>The update check and install, behind a seam.</summary>
public interface IUpdateService
{
    /// <summary>Asks the feed whether a newer build exists.</summary>
    Task<UpdateCheckResult> CheckAsync();

    /// <summary>
    /// Downloads the pending update, hands the restart to the updater, and quits the app.
    /// </summary>
    /// <param name="progress">The download fraction as it arrives.</param>
    /// <returns>The result the window maps to a status line, carrying the error on failure.</returns>
    Task<UpdateCheckResult> ApplyAndRestartAsync(IProgress<double>? progress = null);
}
