using Torlalia.Core.Documents;
using Torlalia.Serialization.Dtos;

namespace Torlalia.Serialization.Container;

/// <summary>An opened project with its (migrated) manifest.</summary>
/// <param name="FormatVersion">The format version the file declared before migration.</param>
public sealed record ProjectLoadResult(Project Project, ManifestDto Manifest, int FormatVersion);
