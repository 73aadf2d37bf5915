/*
 * Replaces the project's six identity fields as one undoable edit, and publishes an identity
 * MetadataChanged after both Execute and Undo.
 */
using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

public sealed class SetProjectMetadataCommand : IEditCommand
{
    private readonly string _title;
    private readonly string _jobNumber;
    private readonly string _client;
    private readonly string _site;
    private readonly string _designer;
    private readonly string _drawingStatus;

    /// <summary>
    /// Holds the prior values in a fixed order: Title, JobNumber, Client, Site, Designer,
    /// DrawingStatus. Execute builds the array and Undo reads it back by index, so the two orders
    /// must stay in step. The array is empty until Execute runs, so Undo is only valid after
    /// Execute.
    /// </summary>
    private string[] _old = [];

    public SetProjectMetadataCommand(string title, string jobNumber, string client, string site,
        string designer, string drawingStatus)
    {
        _title = title;
        _jobNumber = jobNumber;
        _client = client;
        _site = site;
        _designer = designer;
        _drawingStatus = drawingStatus;
    }

    public string Label => "Project details";

    public void Execute(DocumentContext ctx)
    {
        ProjectMetadata m = ctx.Project.Metadata;
        _old = [m.Title, m.JobNumber, m.Client, m.Site, m.Designer, m.DrawingStatus];
        m.Title = _title;
        m.JobNumber = _jobNumber;
        m.Client = _client;
        m.Site = _site;
        m.Designer = _designer;
        m.DrawingStatus = _drawingStatus;
        ctx.Changes.Publish(new MetadataChanged("identity"));
    }

    public void Undo(DocumentContext ctx)
    {
        ProjectMetadata m = ctx.Project.Metadata;
        m.Title = _old[0];
        m.JobNumber = _old[1];
        m.Client = _old[2];
        m.Site = _old[3];
        m.Designer = _old[4];
        m.DrawingStatus = _old[5];
        ctx.Changes.Publish(new MetadataChanged("identity"));
    }
}
