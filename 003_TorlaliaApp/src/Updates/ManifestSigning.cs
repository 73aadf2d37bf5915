namespace Torlalia.App.Updates;

/// <summary>
/// Whether update manifests are signed. The feed publishes no signature and the copy has no verifier,
/// so signing is off and a download's integrity rests on the manifest's length and <c>sha256</c>
/// (see <see cref="ManifestUpdateService"/>).
/// </summary>
public static class ManifestSigning
{
    /// <summary>While set, every check refuses the manifest; it stays unset until a verifier exists.</summary>
    public static bool Enabled => false;
}
