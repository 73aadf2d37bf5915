using Torlalia.App.Documents;
using Torlalia.Core.Commands;

namespace Torlalia.App.Views;

/// <summary>
/// What a property section builds against: the open document, fields that commit on Enter or focus
/// loss, one-undo-step edits on the shared stack, and the panel's status line. Made fresh for every
/// rebuild of the panel.
/// </summary>
public sealed class PropertyEditContext
{
    private readonly Action<string> _status;
    private readonly Action<string> _focusAfterRefresh;
    private readonly Dictionary<string, CommitTextBox> _fields = new(StringComparer.Ordinal);

    internal PropertyEditContext(AppDocument document, Action<string> status, Action<string> focusAfterRefresh)
    {
        ArgumentNullException.ThrowIfNull(document);
        Document = document;
        _status = status;
        _focusAfterRefresh = focusAfterRefresh;
    }

    /// <summary>The document the panel shows.</summary>
    public AppDocument Document { get; }

    /// <summary>The fields built in this pass, by id — where the panel looks for the one to focus.</summary>
    internal IReadOnlyDictionary<string, CommitTextBox> Fields => _fields;

    /// <summary>
    /// A single-line field showing <paramref name="text"/>; <paramref name="committed"/> gets the
    /// trimmed new value and the box, so a refusal can put the stored value back in its Baseline.
    /// </summary>
    public CommitTextBox Field(string fieldId, string? text, Action<string, CommitTextBox> committed)
    {
        ArgumentNullException.ThrowIfNull(committed);
        var box = new CommitTextBox { FieldId = fieldId, Baseline = text ?? "" };
        box.Committed += value => committed(value, box);
        // A later field with the same id wins, as the last one built is the one on screen.
        _fields[fieldId] = box;
        return box;
    }

    /// <summary>Runs the edits as one undo step on the shared stack; a refused edit is reported in the status line.</summary>
    public void Run(string label, Action<CommandStack> edit)
    {
        ArgumentNullException.ThrowIfNull(edit);
        try
        {
            using (Document.Stack.BeginTransaction(label))
            {
                edit(Document.Stack);
            }
        }
        catch (InvalidOperationException ex)
        {
            SetStatus(label + " failed: " + ex.Message);
        }
    }

    /// <summary>Writes the panel's status line.</summary>
    public void SetStatus(string message) => _status(message);

    /// <summary>Focuses the field with this id once the panel has rebuilt after the edit.</summary>
    public void FocusAfterRefresh(string fieldId) => _focusAfterRefresh(fieldId);
}
