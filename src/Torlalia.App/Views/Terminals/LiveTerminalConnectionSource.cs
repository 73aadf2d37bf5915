using Torlalia.App.Documents;
using Torlalia.Core;
using Torlalia.Core.Events;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views.Terminals;

/// <summary>
/// The connection source wired to the open drawing: a terminal's internal (held) and external
/// (crossed) connections, read off <see cref="TerminalListBuilder"/>'s row for it. A strip's list is
/// built when first asked for and dropped on every document change, so the next read follows the
/// edit.
/// </summary>
public sealed class LiveTerminalConnectionSource : ITerminalConnectionSource, IDisposable
{
    private readonly AppDocument _document;
    private readonly Dictionary<StripId, TerminalList?> _lists = new();

    public LiveTerminalConnectionSource(AppDocument document)
    {
        ArgumentNullException.ThrowIfNull(document);
        _document = document;
        _document.Changes.Changed += OnDocumentChanged;
    }

    /// <inheritdoc />
    public (string Held, string Crossed) ConnectionsFor(StripId stripId, TerminalId terminalId)
    {
        if (!_lists.TryGetValue(stripId, out var list))
        {
            // The document's own connectivity engine, so the list reads the nets the canvas shows.
            list = new TerminalListBuilder(_document.Project, _document.Nets).Build(stripId);
            _lists[stripId] = list;
        }

        var row = list?.Rows.FirstOrDefault(candidate => candidate.TerminalId == terminalId);
        return row is null
            ? (NoTerminalConnections.None, NoTerminalConnections.None)
            : (Text(row.Internal), Text(row.External));
    }

    /// <summary>Unhooks from the document.</summary>
    public void Dispose() => _document.Changes.Changed -= OnDocumentChanged;

    private void OnDocumentChanged(DocumentChange change) => _lists.Clear();

    private static string Text(TerminalSideView side) => side.IsEmpty ? NoTerminalConnections.None : side.Text;
}
