using System.Windows;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// What the symbol editor's tools stand on — geometry in, the built symbol out, and no other service.
/// </summary>
/// <remarks>
/// Deliberately not the page tools' context: an editor tool's only question is "what is under here"
/// and its only act is to publish the draft. Commit runs through the host, which builds the edit command.
/// </remarks>
public interface ISymbolEditorContext
{
    /// <summary>The draft being drawn — what the host is painting right now.</summary>
    SymbolDraft Draft { get; }

    /// <summary>Converts a display-space offset into mm at the active view's scale (hit tolerances).</summary>
    double PixelsToMm(double pixels);

    /// <summary>
    /// Snaps a cursor position for graphic work.
    /// </summary>
    Point2D SnapGraphic(Point2D atMm);

    /// <summary>
    /// Snaps a cursor position for pin work, so a pin's connection point lands on the grid.
    /// </summary>
    Point2D SnapPin(Point2D atMm);

    /// <summary>
    /// The attribute key the Anchor tool places (Tag, XRef or Description).
    /// </summary>
    string? AnchorKey { get; }

    /// <summary>Shows the draft as a live overlay over the canvas — nothing of it reaches the document.</summary>
    void Preview(SymbolDraft draft);

    /// <summary>The Apply gesture — hands the finished draft to the host to commit as one edit.</summary>
    void Commit(SymbolDraft draft, string label);

    /// <summary>Closes the editor without handing anything to the host.</summary>
    void Abandon();

    /// <summary>What the panel shows selected, or <c>null</c> for nothing.</summary>
    DraftItem? Selection { get; }

    /// <summary>Asks the panel to show exactly <paramref name="item"/> selected (or nothing, with <c>null</c>).</summary>
    void Select(DraftItem? item);

    /// <summary>Re-arms the select tool after a finished gesture.</summary>
    void ReturnToSelect();

    /// <summary>Shows <paramref name="message"/> in the status strip.</summary>
    void SetStatus(string message);

    /// <summary>Repaints the overlay canvas.</summary>
    void Invalidate();
}
