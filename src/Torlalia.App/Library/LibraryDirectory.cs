using System.IO;

namespace Torlalia.App.Library;

/// <summary>Where the host finds the symbol library directory.</summary>
/// <remarks>
/// The installed folder next to the app's base directory is checked first, so a
/// deployed app reads only what was deployed. Otherwise the first directory at or
/// above the base directory that holds <c>assets/symbols</c> is used, which keeps
/// tests and development builds working off the build output.
/// </remarks>
public static class LibraryDirectory {
    /// <summary>Name of the folder the library is deployed under.</summary>
    public const string InstalledFolderName = "Library";

    /// <summary>Dev-tree location between a repository root and the library.</summary>
    private static readonly string[] DevTreeSegments = ["assets", "symbols"];

    /// <summary>The library directory, or <c>null</c> when none is found.</summary>
    public static string? Resolve() => Resolve(AppContext.BaseDirectory);

    /// <summary>Resolve against an explicit starting directory — the test seam.</summary>
    public static string? Resolve(string baseDirectory) {
        // Empty or whitespace input throws rather than resolving against the working directory.
        ArgumentException.ThrowIfNullOrWhiteSpace(baseDirectory);

        var installed = Path.Combine(baseDirectory, InstalledFolderName);
        if (Directory.Exists(installed)) {
            return installed;
        }

        // The walk climbs from the base directory to the root and returns the nearest match, so a
        // closer assets/symbols wins over one further up.
        for (var dir = new DirectoryInfo(baseDirectory); dir is not null; dir = dir.Parent) {
            var candidate = Path.Combine([dir.FullName, .. DevTreeSegments]);
            if (Directory.Exists(candidate)) {
                return candidate;
            }
        }

        // Null is returned only when neither the installed folder nor any ancestor has the
        // library.
        return null;
    }
}
