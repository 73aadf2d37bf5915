using Microsoft.CSharp.RuntimeBinder;
using System.IO;
using System.Reflection;
using Velopack.Locators;

namespace Torlalia.App.Installation;

/// <summary>
///     Creates the desktop icon for an installed Torlalia.
///     The shell link is created through the Windows Script Host COM component,
///     which is present on every supported Windows, and then discarded.
/// </summary>
public sealed class WindowsShortcutWriter : IShortcutWriter
{
    private readonly string _desktopDirectory;
    private readonly string _targetExePath;
    private readonly string _linkName;

    public WindowsShortcutWriter(string desktopDirectory, string targetExePath, string linkName)
    {
        // All three values go straight into the shell link, so a blank one is refused here rather
        // than producing a link named ".lnk" or pointing nowhere.
        ArgumentException.ThrowIfNullOrWhiteSpace(desktopDirectory);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetExePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(linkName);
        _desktopDirectory = desktopDirectory;
        _targetExePath = targetExePath;
        _linkName = linkName;
    }

    public string LinkPath => Path.Combine(_desktopDirectory, _linkName + ".lnk");

    /// <summary>
    ///     The desktop icon for the installation the running process was started
    ///     from.
    ///     <para>
    ///         <see langword="null" /> when the process is not an installed one, for
    ///         example under the debugger, because Velopack only reports an installed
    ///         version for a registered install and says nothing for anything else.
    ///     </para>
    /// </summary>
    public static WindowsShortcutWriter? ForInstalledApp()
    {
        // Reading Current before a locator is set is not relied on, so the check comes first and a
        // missing locator means no shortcut.
        if (!VelopackLocator.IsCurrentSet)
            return null;

        var locator = VelopackLocator.Current;
        if (locator.CurrentlyInstalledVersion is null)
            return null;

        var root = locator.AppContentDir;
        var exe = locator.ThisExeRelativePath;
        if (string.IsNullOrWhiteSpace(root) || string.IsNullOrWhiteSpace(exe))
            return null;

        // The link targets the exe inside the installed content directory, not the running path,
        // so it keeps working for the installed copy.
        var target = Path.Combine(root, exe);

        var product = typeof(WindowsShortcutWriter).Assembly
            .GetCustomAttribute<AssemblyProductAttribute>()?.Product;
        // Without a product attribute the executable's own name is used, so the link always has a
        // readable title.
        var linkName = string.IsNullOrWhiteSpace(product)
            ? Path.GetFileNameWithoutExtension(exe)
            : product;

        return new WindowsShortcutWriter(
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), target, linkName);
    }

    public void CreateDesktopShortcut()
    {
        var type = Type.GetTypeFromProgID("WScript.Shell")
            ?? throw new InvalidOperationException("The Windows Script Host shell object is not registered.");
        // The shell object is reached late-bound through dynamic, so a misspelled member fails
        // only at run time with a RuntimeBinderException.
        dynamic shell = Activator.CreateInstance(type)
            ?? throw new InvalidOperationException("The Windows Script Host shell object could not be created.");

        dynamic shortcut = shell.CreateShortcut(LinkPath);

        shortcut.TargetPath = _targetExePath;
        shortcut.WorkingDirectory = Path.GetDirectoryName(_targetExePath);
        // ",0" picks the first icon resource in the executable.
        shortcut.IconLocation = _targetExePath + ",0";
        shortcut.Description = _linkName;
        // Nothing is written to disk until Save; an existing link at the same path is overwritten.
        shortcut.Save();
    }
}
