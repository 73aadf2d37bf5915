using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Velopack.Locators;

namespace Torlalia.App.Installation;

/// <summary>
/// Offers to add a desktop shortcut for the running app.
/// </summary>
/// <remarks>
/// Installed by Velopack this shows a yes/no box (default Yes) and, on Yes, writes the shortcut.
/// When not installed by Velopack it does nothing at all and says nothing, so a developer running
/// <c>dotnet run</c> is never asked.
/// </remarks>
public sealed class DesktopShortcutOffer
{
    private readonly Func<bool> _isInstalled;
    private readonly Func<bool> _ask;
    private readonly Func<IShortcutWriter?> _writer;

    /// <summary>The seams are injected so the asking is testable without a window or a machine. The running app uses <see cref="Default"/>.</summary>
    public DesktopShortcutOffer(Func<bool> isInstalled, Func<bool> ask, Func<IShortcutWriter?> writer)
    {
        ArgumentNullException.ThrowIfNull(isInstalled);
        ArgumentNullException.ThrowIfNull(ask);
        ArgumentNullException.ThrowIfNull(writer);
        _isInstalled = isInstalled;
        _ask = ask;
        _writer = writer;
    }

    /// <summary>
    /// The running app's offer: checks for a Velopack install, asks with a message box, and
    /// writes through the Windows shortcut writer.
    /// </summary>
    public static DesktopShortcutOffer Default { get; } = new(
        isInstalled: InstalledByVelopack,
        ask: AskWithMessageBox,
        writer: WindowsShortcutWriter.ForInstalledApp);

    /// <summary>Runs the offer; a write that fails is reported as <see cref="DesktopShortcutOutcome.Failed"/>.</summary>
    public DesktopShortcutOutcome Offer()
    {
        // Checked before asking, so a non-Velopack run never shows the box at all.
        if (!_isInstalled())
        {
            return DesktopShortcutOutcome.NotInstalled;
        }

        if (!_ask())
        {
            return DesktopShortcutOutcome.Declined;
        }

        try
        {
            // Creating the writer is inside the try, so a failure while building it counts as
            // Failed just like a failed write.
            var writer = _writer();

            // A null writer means there is nowhere to write, and it is reported as Failed rather
            // than Created.
            if (writer is null)
            {
                return DesktopShortcutOutcome.Failed;
            }

            writer.CreateDesktopShortcut();

            return DesktopShortcutOutcome.Created;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or COMException)
        {
            return DesktopShortcutOutcome.Failed;
        }
    }

    /// <summary>True only when Velopack's locator is set and reports an installed version.</summary>
    private static bool InstalledByVelopack()
        => VelopackLocator.IsCurrentSet && VelopackLocator.Current.CurrentlyInstalledVersion is not null;

    /// <summary>
    /// Yes is the default button, so pressing Enter accepts the offer.
    /// </summary>
    private static bool AskWithMessageBox()
        => MessageBox.Show(
               "Add a desktop shortcut for CrossWyers?\n\nCrossWyers is already in your Start menu either way.",
               "CrossWyers",
               MessageBoxButton.YesNo,
               MessageBoxImage.Question,
               MessageBoxResult.Yes) == MessageBoxResult.Yes;
}
