using Torlalia.Core.Documents;

namespace Torlalia.Rendering;

/// <summary>
/// The state a renderer consults to draw a cross-reference: an instance's own cross-reference string and, for a
/// contact, its mirror rows.
/// </summary>
/// <remarks>
/// The host implements this and passes it on <see cref="RenderContext"/>. A <see langword="null"/> source — or a
/// null return — means the reference does not render this time.
/// </remarks>
public interface ICrossReferenceSource
{
    /// <summary>
    /// The formatted cross-reference string for <paramref name="instance"/>, or <see langword="null"/> when it
    /// holds none.
    /// </summary>
    string? ReferenceFor(SymbolInstance instance);

    /// <summary>
    /// The mirror rows for <paramref name="instance"/> — each a slot label with its partner's reference — or
    /// <see langword="null"/> when it holds none.
    /// </summary>
    IReadOnlyList<MirrorRow>? MirrorFor(SymbolInstance instance);
}
