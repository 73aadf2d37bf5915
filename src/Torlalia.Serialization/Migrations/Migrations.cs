using System.Text.Json.Nodes;

namespace Torlalia.Serialization.Migrations;

/// <summary>
/// Format version 1 → 2 (SPEC §3.5, §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 2.
/// Everything else in the tree is carried forward unchanged.
/// </remarks>
public sealed class Migration1To2 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 1;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        // A root without a "manifest" object is left untouched, and the step still counts as
        // applied; the chain advances the version regardless.
        if (root["manifest"] is JsonObject manifest)
        {
            // Only the manifest is rewritten, and assigning an int replaces whatever node held
            // these properties before.
            manifest["formatVersion"] = 2;
            manifest["minReaderVersion"] = 2;
        }
    }
}

/// <summary>
/// Format version 2 → 3 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 3.
/// </remarks>
public sealed class Migration2To3 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 2;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 3;
            manifest["minReaderVersion"] = 3;
        }
    }
}

/// <summary>
/// Format version 3 → 4 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 4.
/// </remarks>
public sealed class Migration3To4 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 3;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 4;
            manifest["minReaderVersion"] = 4;
        }
    }
}

/// <summary>
/// Format version 4 → 5 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 5.
/// </remarks>
public sealed class Migration4To5 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 4;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 5;
            manifest["minReaderVersion"] = 5;
        }
    }
}

/// <summary>
/// Format version 5 → 6 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 6.
/// </remarks>
public sealed class Migration5To6 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 5;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 6;
            manifest["minReaderVersion"] = 6;
        }
    }
}

/// <summary>
/// Format version 6 → 7 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 7.
/// </remarks>
public sealed class Migration6To7 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 6;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 7;
            manifest["minReaderVersion"] = 7;
        }
    }
}

/// <summary>
/// Format version 7 → 8 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 8.
/// </remarks>
public sealed class Migration7To8 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 7;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 8;
            manifest["minReaderVersion"] = 8;
        }
    }
}

/// <summary>
/// Format version 8 → 9 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 9.
/// </remarks>
public sealed class Migration8To9 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 8;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 9;
            manifest["minReaderVersion"] = 9;
        }
    }
}

/// <summary>
/// Format version 9 → 10 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 10.
/// </remarks>
public sealed class Migration9To10 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 9;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 10;
            manifest["minReaderVersion"] = 10;
        }
    }
}

/// <summary>
/// Format version 10 → 11 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> to 11 and leaves
/// <c>minReaderVersion</c> as it was.
/// </remarks>
public sealed class Migration10To11 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 10;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            // This step deliberately leaves minReaderVersion unchanged, so a v11 tree still
            // carries the minimum reader version from v10.
            manifest["formatVersion"] = 11;
        }
    }
}

/// <summary>
/// Format version 11 → 12 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 12, so
/// older readers refuse the upgraded file.
/// </remarks>
public sealed class Migration11To12 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 11;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            // Raising minReaderVersion together with formatVersion makes readers that only support
            // up to 11 refuse the file.
            manifest["formatVersion"] = 12;
            manifest["minReaderVersion"] = 12;
        }
    }
}

/// <summary>
/// Format version 12 → 13 (SPEC §18.3).
/// </summary>
/// <remarks>
/// Rewrites no data: sets the manifest's <c>formatVersion</c> and <c>minReaderVersion</c> to 13, so
/// older readers refuse the upgraded file.
/// </remarks>
public sealed class Migration12To13 : IMigration
{
    /// <inheritdoc />
    public int FromVersion => 12;

    /// <inheritdoc />
    public void Apply(JsonNode root)
    {
        if (root["manifest"] is JsonObject manifest)
        {
            manifest["formatVersion"] = 13;
            manifest["minReaderVersion"] = 13;
        }
    }
}
