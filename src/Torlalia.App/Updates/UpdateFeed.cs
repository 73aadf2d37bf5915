namespace Torlalia.App.Updates;

using System.Linq;

/// <summary>
/// The release feed's address. It is a locator, never a credential: the feed is public and
/// unauthenticated, and integrity comes from the manifest's <c>sha256</c>.
/// </summary>
/// <remarks>
/// One constant plus one override. The checks reach the copy's update source through
/// <see cref="Current"/>, so there is no second URL literal to drift from the first.
/// </remarks>
public static class UpdateFeed
{
    /// <summary>
    /// The default: the one public release feed's manifest. There is deliberately no settings key for it.
    /// </summary>
    public const string DefaultUrl = "https://updates.example/crosswyers/latest.json";

    /// <summary>Where a test or a migration supplies another address; unset in production.</summary>
    public const string EnvironmentVariable = "CROSSWYERS_UPDATE_FEED";

    /// <summary>
    /// The address the copy checks against: the environment override when one is set, and the default
    /// otherwise. It is read on every call.
    /// </summary>
    public static string Current => Resolve(Environment.GetEnvironmentVariable(EnvironmentVariable));

    /// <summary>The resolution rule on its own, testable without process state.</summary>
    public static string Resolve(string? overrideValue) =>
        string.IsNullOrWhiteSpace(overrideValue)
            ? DefaultUrl
            : overrideValue.Trim();
}
