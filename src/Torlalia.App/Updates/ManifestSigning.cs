namespace Torlalia.App.Updates;

/// <summary>
/// Whether an update manifest must be verified before it is acted on. The feed carries no signature
/// and the copy has no verifier, so an unverifiable manifest may never reach execution: the
/// requirement stands, and every check refuses the manifest (see <see cref="ManifestUpdateService"/>).
/// </summary>
public static class ManifestSigning
{
    /// <summary>Set: each check refuses the manifest before parsing it, until a verifier exists.</summary>
    public static bool Enabled => true;
}
