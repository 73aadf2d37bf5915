using System.Text.Json.Nodes;

namespace Torlalia.Serialization.Migrations;

/// <summary>
/// Applies the ordered migration chain that upgrades an older project payload to the codec's current
/// format version, one version at a time (SPEC §3.5).
/// </summary>
public sealed class MigrationChain
{
    private const int TargetFormatVersion = TorlaliaFormat.FormatVersion;

    /// <summary>Initializes the chain from the migrations it uses, ordered by their <see cref="IMigration.FromVersion"/>.</summary>
    /// <param name="migrations">The migrations. Two migrations that claim the same <see cref="IMigration.FromVersion"/> are rejected.</param>
    public MigrationChain(IEnumerable<IMigration> migrations)
    {
        // Sorting here means the order of the list passed in does not matter; Upgrade looks
        // migrations up by FromVersion anyway.
        _migrations = migrations.OrderBy(m => m.FromVersion).ToArray();

        // Only the first clashing version is reported; a second duplicate group goes unnamed until
        // the first is removed.
        IMigration[] duplicated = _migrations
            .GroupBy(m => m.FromVersion)
            .FirstOrDefault(g => g.Count() > 1)?
            .ToArray() ?? [];

        if (duplicated.Length > 0)
        {
            throw new ArgumentException($"Two migrations both claim FromVersion {duplicated[0].FromVersion}.", nameof(migrations));
        }
    }

    private readonly IMigration[] _migrations;

    /// <summary>Gets the migrations in application order (SPEC §3.5).</summary>
    public IReadOnlyList<IMigration> Migrations => _migrations;

    /// <summary>
    /// Upgrades <paramref name="root"/> from <paramref name="fromVersion"/> to the current format
    /// version (13), one version at a time.
    /// </summary>
    /// <returns>The format version the tree is now at.</returns>
    /// <exception cref="ProjectFormatException">No migration exists for the version the tree is stuck at.</exception>
    public int Upgrade(JsonNode root, int fromVersion)
    {
        int version = fromVersion;
        // A file already at 13 or above passes through untouched and its own version is returned,
        // so callers must check for versions above 13 themselves.
        while (version < TargetFormatVersion)
        {
            // A gap in the chain stops the upgrade partway, after the earlier steps have already
            // changed the tree in place.
            IMigration migration = _migrations.FirstOrDefault(m => m.FromVersion == version)
                ?? throw new ProjectFormatException(
                    $"This file is at format version {version} and no migration to version {version + 1} exists. " +
                    "The file cannot be upgraded by this build.");

            migration.Apply(root);
            // The next version comes from the migration, not from version + 1, though the two are
            // equal since the lookup matched FromVersion. For example, starting at 10 runs 10→11,
            // 11→12 and 12→13 and returns 13.
            version = migration.FromVersion + 1;
        }

        return version;
    }

    /// <summary>Gets the production chain: every released migration, in application order (SPEC §3.5).</summary>
    public static MigrationChain Default { get; } = new([
        new Migration1To2(),
        new Migration2To3(),
        new Migration3To4(),
        new Migration4To5(),
        new Migration5To6(),
        new Migration6To7(),
        new Migration7To8(),
        new Migration8To9(),
        new Migration9To10(),
        new Migration10To11(),
        new Migration11To12(),
        new Migration12To13(),
    ]);
}
