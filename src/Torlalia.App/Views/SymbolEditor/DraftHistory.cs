using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The undo stack behind the symbol editor.
/// </summary>
/// <remarks>
/// A preview is remembered only as something to abandon, until a commit adopts whatever is showing as a step in its
/// own right, so a drag does not file a snapshot per mouse move.
/// </remarks>
public sealed class DraftHistory
{
    private readonly Stack<Entry> undo = new();
    private readonly Stack<Entry> redo = new();

    private SymbolDraft committed;

    public DraftHistory(SymbolDraft initial)
    {
        ArgumentNullException.ThrowIfNull(initial);
        Current = initial;
        committed = initial;
    }

    /// <summary>What the canvas and the pin list are drawn from — the last preview, if one is outstanding, otherwise
    /// the last committed edit. Write it through <see cref="Preview"/> and <see cref="Commit"/>.</summary>
    public SymbolDraft Current { get; private set; }

    public bool CanUndo => undo.Count > 0;
    public bool CanRedo => redo.Count > 0;

    /// <summary>What undo would take back, or <c>null</c>.</summary>
    public string? UndoLabel => undo.Count > 0 ? undo.Peek().Label : null;
    public string? RedoLabel => redo.Count > 0 ? redo.Peek().Label : null;

    /// <summary>Raised whenever <see cref="Current"/> changes through a preview, an abandon, a commit, an undo or a
    /// redo.</summary>
    public event Action? Changed;

    /// <summary>Shows a transient edit. Not a step: a second preview replaces the first, and
    /// <see cref="Abandon"/> discards it.</summary>
    public void Preview(SymbolDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        Current = draft;
        Changed?.Invoke();
    }

    /// <summary>Drops an outstanding preview, showing the last committed draft again.</summary>
    public void Abandon()
    {
        // A reference check, so only the exact committed instance counts as no preview; an equal
        // copy still triggers a reset and event.
        if (ReferenceEquals(Current, committed))
            return;

        Current = committed;
        Changed?.Invoke();
    }

    /// <summary>Files an edit as a step and adopts it. The redo stack is emptied.
    /// <para>Committing the draft already committed is a no-op rather than a step.</para></summary>
    public void Commit(SymbolDraft draft, string label)
    {
        ArgumentNullException.ThrowIfNull(draft);

        // Committing what is already committed is not a step.
        if (ReferenceEquals(draft, committed))
        {
            // Current is still reset in case a preview was showing, and Changed is raised only
            // when it actually changes.
            Abandon();
            return;
        }

        // The entry holds the state before the edit with the edit's label, so undo restores that
        // draft and names what it takes back.
        undo.Push(new Entry(committed, label));
        // Any new step discards the redo branch; redo then only replays what undo just took back.
        redo.Clear();
        committed = draft;
        Current = draft;
        Changed?.Invoke();
    }

    /// <summary>Takes back the last step. With nothing to undo it is a no-op.</summary>
    public void Undo()
    {
        if (undo.Count == 0)
            return;

        var step = undo.Pop();
        // The draft being left goes onto redo under the same label, so redo reapplies the same
        // named step.
        redo.Push(new Entry(committed, step.Label));
        committed = step.Draft;
        Current = step.Draft;
        Changed?.Invoke();
    }

    public void Redo()
    {
        if (redo.Count == 0)
            return;

        var step = redo.Pop();
        undo.Push(new Entry(committed, step.Label));
        committed = step.Draft;
        Current = step.Draft;
        Changed?.Invoke();
    }

    private readonly record struct Entry(SymbolDraft Draft, string Label);
}
