using System.Text.Json.Nodes;

namespace Torlalia.Serialization.Migrations;

/// <summary>
/// One step in the format-version migration chain (SPEC §3.5).
/// </summary>
/// <remarks>
/// A migration version <c>N</c> upgrades a v<c>N</c> project to v<c>N+1</c>. It works on the raw JSON
/// tree rather than the DTOs, because a migration must still be able to read a file the current DTO
/// shapes cannot bind.
/// </remarks>
public interface IMigration
{
    /// <summary>The format version this migration upgrades FROM.</summary>
    int FromVersion { get; }

    /// <summary>Upgrades the project JSON tree in place.</summary>
    void Apply(JsonNode root);
}
