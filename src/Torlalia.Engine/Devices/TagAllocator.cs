namespace Torlalia.Engine.Devices;

using System.Globalization;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;

/// <summary>
/// Per-prefix tag allocation from the live project — SPEC §13: the next
/// tag's number is one past the highest number among the project's devices
/// carrying that prefix. The allocator keeps no counters of its own.
/// </summary>
public sealed class TagAllocator
{
    private readonly Project _project;

    /// <summary>
    /// Constructs the allocator (SPEC §13) over the supplied project.
    /// </summary>
    public TagAllocator(Project project)
    {
        _project = project;
    }

    /// <summary>
    /// The letter prefix for a device class key (SPEC §12) — the matching
    /// class's configured prefix, else the key itself as a deterministic
    /// fallback.
    /// </summary>
    public string PrefixFor(string classKey)
    {
        ArgumentNullException.ThrowIfNull(classKey);

        foreach (DeviceClass candidate in _project.Settings.DeviceClasses)
        {
            // Keys are matched case-insensitively, and the first match in settings order wins if
            // the same key appears twice.
            if (string.Equals(candidate.Key, classKey, StringComparison.OrdinalIgnoreCase))
            {
                return candidate.Prefix;
            }
        }

        // With no matching class, the key itself becomes the prefix. For example, the key "XY"
        // produces tags XY1, XY2 and so on.
        return classKey;
    }

    /// <summary>
    /// Allocates the next tag for a device class — prefix from the class's
    /// settings entry (key fallback), number one past the highest existing
    /// tag with that prefix (SPEC §13). Issuing a tag does not reserve it;
    /// two allocations with no device added in between return the same tag.
    /// </summary>
    public string NextTag(string classKey)
    {
        string prefix = PrefixFor(classKey);
        // Invariant culture keeps the digits ASCII whatever the current culture is. If the highest
        // number is int.MaxValue, the +1 overflows.
        return prefix + (HighestNumber(prefix) + 1).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The highest numeric suffix among the project's devices carrying the
    /// prefix (case-insensitive — tags from hand-edited documents may vary in
    /// case); 0 when none.
    /// </summary>
    public int HighestNumber(string prefix)
    {
        ArgumentNullException.ThrowIfNull(prefix);

        int highest = 0;
        foreach (Device device in _project.Devices)
        {
            string tag = device.Tag;
            // A tag that is exactly the prefix with no number is skipped, and so is a tag whose
            // suffix is not all digits.
            if (tag.Length <= prefix.Length
                || !tag.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(
                    tag.AsSpan(prefix.Length),
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int number)
                || number <= highest)
            {
                continue;
            }

            highest = number;
        }

        return highest;
    }
}
