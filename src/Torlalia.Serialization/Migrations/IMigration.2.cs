using System.Text.Json.Nodes;

namespace Torlalia.Serialization.Migrations;

/// <summary>One explicit, version-chained migration step: lifts the in-memory
/// JSON document tree from <see cref="FromVersion"/> to <c>FromVersion + 1</c>,
/// mutating in place. Reads only ever migrate forward.</summary>
public interface IMigration
{
    /// <summary>The version this step reads; it writes <c>FromVersion + 1</c>.</summary>
    int FromVersion { get; }

    /// <summary>Mutates <paramref name="root"/> — the assembled container
    /// document (<c>manifest</c>, <c>project</c>, <c>devices</c>,
    /// <c>pages</c>, <c>symbols</c> keys, in container-part form) — in place
    /// to the next version's shape. Must target version
    /// <c>FromVersion + 1</c>: after the chain runs, the reader deserializes
    /// the migrated tree as the target format.</summary>
    void Apply(JsonNode root);
}
