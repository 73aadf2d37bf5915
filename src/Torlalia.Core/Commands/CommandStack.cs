namespace Torlalia.Core.Commands;

/// <summary>Executes edit commands and keeps the undo/redo history.</summary>
public sealed class CommandStack
{
    /// <summary>
    /// Both stacks are lists whose newest entry is last. The undo stack is trimmed from index 0
    /// once it passes MaxDepth.
    /// </summary>
    private readonly List<IEditCommand> _undo;
    private readonly List<IEditCommand> _redo;
    private DocumentContext _context;
    /// <summary>
    /// Non-null only while a transaction is open; it receives executed commands in place of the
    /// undo stack.
    /// </summary>
    private CompositeCommand? _openTransaction;
    private int _transactionDepth;

    /// <summary>Creates a command stack over the given context.</summary>
    public CommandStack(DocumentContext context)
    {
        _context = context;
        _undo = [];
        _redo = [];
        MaxDepth = 200;
    }

    /// <summary>The maximum number of undo entries retained. Default 200; oldest dropped first.</summary>
    public int MaxDepth { get; init; }

    /// <summary>Whether there is anything to undo.</summary>
    public bool CanUndo => _undo.Count > 0;

    /// <summary>Whether there is anything to redo.</summary>
    public bool CanRedo => _redo.Count > 0;

    /// <summary>The label of the command that would be undone, or null.</summary>
    public string? UndoLabel => _undo.Count > 0 ? _undo[^1].Label : null;

    /// <summary>The label of the command that would be redone, or null.</summary>
    public string? RedoLabel => _redo.Count > 0 ? _redo[^1].Label : null;

    /// <summary>Raised after the undo, redo or transaction-commit stack changes.</summary>
    public event Action? StackChanged;

    /// <summary>Executes a command and pushes it onto the undo stack. A new command after undo clears redo.</summary>
    public void Execute(IEditCommand command)
    {
        // The command runs before it is recorded, so if Execute throws, nothing is pushed and redo
        // is kept.
        command.Execute(_context);
        if (_openTransaction is not null)
        {
            // Inside a transaction: added to the composite instead of the visible stacks.
            _openTransaction.Add(command);
            return;
        }

        PushUndo(command);
        // A new edit starts a new branch of history, so redoing old commands on top of it would be
        // invalid.
        _redo.Clear();
        StackChanged?.Invoke();
    }

    /// <summary>Opens a transaction: commands executed while it is open are grouped into one undo entry.</summary>
    /// <remarks><para>Transactions nest; only the outermost commit pushes an undo entry.</para></remarks>
    public IDisposable BeginTransaction(string label)
    {
        // Only the outermost call creates the composite; labels passed to nested calls are
        // ignored.
        if (_transactionDepth == 0)
            _openTransaction = new CompositeCommand(label);
        _transactionDepth++;
        return new TransactionScope(this);
    }

    /// <summary>Undoes the most recent command.</summary>
    public void Undo()
    {
        // Undo inside a transaction would undo commands outside the open composite and leave it
        // inconsistent.
        ThrowIfInTransaction();
        if (_undo.Count == 0)
            return;

        IEditCommand command = _undo[^1];
        _undo.RemoveAt(_undo.Count - 1);
        // The command moves to redo only after its Undo has run, so if Undo throws, it is dropped
        // from both stacks.
        command.Undo(_context);
        _redo.Add(command);
        StackChanged?.Invoke();
    }

    /// <summary>Redoes the most recently undone command.</summary>
    public void Redo()
    {
        ThrowIfInTransaction();
        if (_redo.Count == 0)
            return;

        IEditCommand command = _redo[^1];
        _redo.RemoveAt(_redo.Count - 1);
        // Redo runs Execute again instead of a separate replay, so commands must work when
        // re-executed after Undo.
        command.Execute(_context);
        // PushUndo is used without clearing redo, because the remaining redo entries are still
        // valid.
        PushUndo(command);
        StackChanged?.Invoke();
    }

    /// <summary>Clears both the undo and the redo stack.</summary>
    public void Clear()
    {
        ThrowIfInTransaction();
        _undo.Clear();
        _redo.Clear();
        StackChanged?.Invoke();
    }

    // --- transaction internals -------------------------------------------------

    // Pushes a command onto the undo stack, dropping the oldest entry past MaxDepth.
    private void PushUndo(IEditCommand command)
    {
        _undo.Add(command);
        // Removing index 0 shifts the whole list, which costs O(n) but stays bounded by MaxDepth,
        // 200 by default.
        if (_undo.Count > MaxDepth)
            _undo.RemoveAt(0);
    }

    // Called by the transaction scope on Dispose: closes one nesting level and, when the
    // outermost level closes, pushes the composite if it received at least one command.
    private void CommitTransaction()
    {
        // There is no guard below zero, so each BeginTransaction must be matched by exactly one
        // scope disposal.
        _transactionDepth--;
        if (_transactionDepth > 0)
            return;

        CompositeCommand composite = _openTransaction!;
        _openTransaction = null;
        // An empty transaction leaves both stacks unchanged and raises no StackChanged.
        if (composite.Count == 0)
            return; // empty transaction: nothing to undo, redo stack kept

        PushUndo(composite);
        _redo.Clear();
        StackChanged?.Invoke();
    }

    private void ThrowIfInTransaction()
    {
        if (_openTransaction is not null)
            throw new InvalidOperationException("Undo/redo is not available inside an open transaction.");
    }

    // Disposable handed out by BeginTransaction; double-dispose commits only once.
    private sealed class TransactionScope(CommandStack owner) : IDisposable
    {
        private bool _disposed;

        public void Dispose()
        {
            // Disposing twice must not decrement the depth a second time, or an outer transaction
            // would close too early.
            if (_disposed)
                return;
            _disposed = true;
            owner.CommitTransaction();
        }
    }
}

// Groups several commands into one undo entry: Execute runs the children in order,
// Undo runs them in reverse order.
internal sealed class CompositeCommand(string label) : IEditCommand
{
    private readonly List<IEditCommand> _children = [];

    public string Label { get; } = label;

    /// <summary>Number of child commands added so far.</summary>
    public int Count => _children.Count;

    internal void Add(IEditCommand command) => _children.Add(command);

    public void Execute(DocumentContext ctx)
    {
        // Children run again in the order they first ran. Undo runs them in reverse so later edits
        // are undone before the ones they depend on.
        foreach (IEditCommand child in _children)
            child.Execute(ctx);
    }

    public void Undo(DocumentContext ctx)
    {
        for (var i = _children.Count - 1; i >= 0; i--)
            _children[i].Undo(ctx);
    }
}
