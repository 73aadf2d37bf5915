namespace Torlalia.App.Updates;

using System.Text.RegularExpressions;

/// <summary>
/// The 7-digit build number that update checks compare. The installed version's leading
/// major.minor.patch triple is folded into one number and compared with the manifest's <c>build</c>.
/// </summary>
public static partial class UpdateBuild
{
    /// <summary>A component past three digits would carry into the next one and reorder builds.</summary>
    private const long MaxComponent = 999;

    /// <summary>
    /// <c>1.0.0</c> → <c>1000000</c>; <c>1.2.3</c> → <c>1002003</c>. The formula is major × 1,000,000 +
    /// minor × 1,000 + patch, read from the leading triple, so any pre-release or build suffix is ignored.
    /// Each component must be at most 999.
    /// </summary>
    public static long FromVersion(string version)
    {
        // A null version throws here; the input is read only through the leading-triple match.
        ArgumentNullException.ThrowIfNull(version);
        var match = LeadingTriple().Match(version);
        if (!match.Success)
            throw new FormatException($"'{version}' does not start with a major.minor.patch triple.");

        // The regex guarantees digits, but a very long digit run still overflows long.Parse with
        // an OverflowException.
        var major = long.Parse(match.Groups[1].Value);
        var minor = long.Parse(match.Groups[2].Value);
        var patch = long.Parse(match.Groups[3].Value);
        if (major > MaxComponent || minor > MaxComponent || patch > MaxComponent)
            throw new FormatException($"'{version}' has a component past {MaxComponent}, which breaks the build formula.");

        // With every component at most 999 the parts cannot overlap: 999.999.999 gives 999999999,
        // below 1.0.0 of the next major at 1000000000.
        return major * 1_000_000L + minor * 1_000L + patch;
    }

    /// <summary>The copy accepts an update only when its build number is strictly greater.</summary>
    public static bool IsNewer(long remoteBuild, string installedVersion) =>
        remoteBuild > FromVersion(installedVersion);

    /// <summary>
    /// Anchored at the start with optional leading whitespace, so "2.1.0-beta" reads as 2.1.0 and
    /// "v2.1.0" fails.
    /// </summary>
    [GeneratedRegex(@"^\s*(\d+)\.(\d+)\.(\d+)")]
    private static partial Regex LeadingTriple();
}
