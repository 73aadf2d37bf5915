/*
 * Appends a revision row to the project metadata and removes it on undo, publishing
 * MetadataChanged with the "revisions" key.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>Appends a row to the project revision log.</summary>
public sealed class AddRevisionCommand(RevisionEntry entry) : IEditCommand
{
    public string Label => "Revision " + entry.Rev;

    public void Execute(DocumentContext ctx)
    {
        // The Rev check runs at execute time, so a command with a blank Rev can be built but
        // throws before anything is appended.
        ArgumentException.ThrowIfNullOrWhiteSpace(entry.Rev);
        ctx.Project.Metadata.RevisionsMutable.Add(entry);
        ctx.Changes.Publish(new MetadataChanged("revisions"));
    }

    public void Undo(DocumentContext ctx)
    {
        var revisions = ctx.Project.Metadata.RevisionsMutable;
        // Removes the last row rather than searching for entry, so undo must run before any later
        // row is appended; on an empty list this throws.
        revisions.RemoveAt(revisions.Count - 1);
        ctx.Changes.Publish(new MetadataChanged("revisions"));
    }
}
