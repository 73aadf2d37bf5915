using Torlalia.Core;
using Torlalia.Core.Geometry;

namespace Torlalia.Engine.Terminals;

/// <summary>
/// One terminal instance bound into a numbering column: which instance, on which page, where on the
/// sheet, and the number it was given.
/// </summary>
/// <param name="ElementId">The terminal instance, as bound.</param>
/// <param name="PageId">The drawing page it stands on — the same page <paramref name="PageNumber"/> names.</param>
/// <param name="PageNumber">That page's user-set number, the one people read.</param>
/// <param name="At">Its symbol origin on the sheet, so findings can name <i>where</i>, not just which.</param>
/// <param name="Number">The stamped number exactly as written, suffix included (<c>"12A"</c>).</param>
public sealed record TerminalBindStep(
    ElementId ElementId,
    PageId PageId,
    int PageNumber,
    Point2D At,
    string Number);
