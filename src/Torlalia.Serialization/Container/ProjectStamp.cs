namespace Torlalia.Serialization.Container;

/// <summary>The save metadata a project file carries — stamped onto the
/// manifest by <see cref="ProjectWriter"/>.</summary>
/// <param name="AppVersion">Semver, e.g. <c>"0.4.2"</c>.</param>
/// <param name="Created">The creation time written to the manifest.</param>
/// <param name="Modified">Set on every save; also stamped onto the container
/// entries' timestamps.</param>
public sealed record ProjectStamp(string AppVersion, DateTimeOffset Created, DateTimeOffset Modified);
