using System;
using System.Collections.Generic;
using System.Linq;
using Torlalia.Core.Documents;

namespace Torlalia.Rendering.CrossReferences;

/// <summary>
/// A cross-reference source backed by two lookups the host supplies: an instance's formatted cross-reference
/// string and its mirror rows.
/// </summary>
public sealed class EngineCrossReferenceSource : ICrossReferenceSource
{
    private readonly Func<SymbolInstance, string?> _referenceFor;
    private readonly Func<SymbolInstance, IReadOnlyList<MirrorRow>?> _mirrorFor;

    /// <summary>
    /// Builds the source from the two lookups the host resolves once per document:
    /// <paramref name="referenceFor"/> returns the formatted cross-reference string for an instance
    /// (null when none — e.g. <c>"Y1011\6"</c>), and <paramref name="mirrorFor"/> returns the instance's
    /// mirror rows (null when none).
    /// </summary>
    public EngineCrossReferenceSource(
        Func<SymbolInstance, string?> referenceFor,
        Func<SymbolInstance, IReadOnlyList<MirrorRow>?> mirrorFor)
    {
        // Both lookups are required, so the interface methods never call a null delegate.
        ArgumentNullException.ThrowIfNull(referenceFor);
        ArgumentNullException.ThrowIfNull(mirrorFor);
        _referenceFor = referenceFor;
        _mirrorFor = mirrorFor;
    }

    /// <inheritdoc/>
    public string? ReferenceFor(SymbolInstance instance) => _referenceFor(instance);

    /// <inheritdoc/>
    public IReadOnlyList<MirrorRow>? MirrorFor(SymbolInstance instance) => _mirrorFor(instance);

    /// <summary>
    /// Wraps a lookup whose rows are another type than <see cref="MirrorRow"/>: each entry is projected
    /// through <paramref name="toRow"/>, so a host need not write the mapping inline.
    /// </summary>
    public static EngineCrossReferenceSource Create<TEntry>(
        Func<SymbolInstance, string?> referenceFor,
        Func<SymbolInstance, IReadOnlyList<TEntry>?> mirrorFor,
        Func<TEntry, MirrorRow> toRow)
    {
        ArgumentNullException.ThrowIfNull(mirrorFor);
        ArgumentNullException.ThrowIfNull(toRow);
        return new EngineCrossReferenceSource(referenceFor, instance =>
            mirrorFor(instance) is { } entries ? [.. entries.Select(toRow)] : null);
    }
}
