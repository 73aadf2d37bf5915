namespace Torlalia.Core.Commands;

/// <summary>
/// A synchronous, undoable document operation. The whole undo contract is Execute/Undo
/// symmetric over <see cref="DocumentContext"/>.
/// </summary>
public interface IEditCommand
{
    /// <summary>Short, user-facing description of the edit.</summary>
    string Label { get; }

    /// <summary>Applies the change and publishes the matching change event.</summary>
    void Execute(DocumentContext ctx);

    /// <summary>Reverses <see cref="Execute"/>, restoring the prior state and publishing the change event.</summary>
    void Undo(DocumentContext ctx);
}
