using System.Windows;
using Torlalia.App.Installation;
using Velopack;

namespace Torlalia.App;

/// <summary>The application: Velopack's start-up hooks first, then the main window.</summary>
public sealed class App : Application
{
    [STAThread]
    public static void Main()
    {
        // Installed copies are offered a desktop shortcut the first time they run.
        VelopackApp.Build().OnFirstRun(_ => DesktopShortcutOffer.Default.Offer()).Run();
        var app = new App();
        var window = new MainWindow();
        // A crash on the UI thread snapshots unsaved work first; the exception stays unhandled,
        // so the crash ends as before.
        app.DispatcherUnhandledException += (_, _) => window.TakeRecoverySnapshot();
        app.Run(window);
    }
}
