/*
 * Replaces the text, position, height and rotation of an existing text element in one undoable
 * step. Execute snapshots all four current values before writing the new ones, and undo writes the
 * snapshot back. Each direction publishes one ElementModified with the "text" key.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;
using Torlalia.Core.Geometry;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Updates an existing <see cref="TextElement"/>'s text, position, height and/or rotation.</summary>
public sealed class EditTextCommand(
    ElementId textId,
    string newText,
    Point2D newPosition,
    double newHeightMm,
    int newRotationSteps,
    string label = "Edit text") : IEditCommand
{
    /// <summary>
    /// Snapshot of the element before the last execute; meaningful only once Execute has run.
    /// </summary>
    private string _oldText = "";
    private Point2D _oldPosition;
    private double _oldHeight;
    private int _oldRotation;

    public string Label { get; } = label;

    public void Execute(DocumentContext ctx)
    {
        // Throws if the id is not a text element on some page, before any field is touched.
        var text = Require(ctx);
        _oldText = text.Text;
        _oldPosition = text.Position;
        _oldHeight = text.HeightMm;
        _oldRotation = text.RotationSteps;
        text.Text = newText;
        text.Position = newPosition;
        text.HeightMm = newHeightMm;
        text.RotationSteps = newRotationSteps;
        // One change event covers all four fields, even when only some of them differ.
        ctx.Changes.Publish(new ElementModified(textId, "text"));
    }

    public void Undo(DocumentContext ctx)
    {
        var text = Require(ctx);
        // Restores every field, including any the edit left unchanged, to its state before
        // execute.
        text.Text = _oldText;
        text.Position = _oldPosition;
        text.HeightMm = _oldHeight;
        text.RotationSteps = _oldRotation;
        ctx.Changes.Publish(new ElementModified(textId, "text"));
    }

    private TextElement Require(DocumentContext ctx) =>
        (ctx.Project.PageOf(textId)?.FindElement(textId) as TextElement)
        ?? throw new InvalidOperationException($"Text element {textId} not found.");
}
