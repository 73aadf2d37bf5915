/*
 * Replaces the project-wide cross-reference format string in the project settings and keeps the
 * prior string for Undo; both directions publish SettingsChanged with "cross-ref-format".
 */
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands.Edits;

/// <summary>
/// Set the project cross-reference format string (§9.4) — undoable like any project edit.
/// </summary>
public sealed class SetCrossRefFormatCommand : IEditCommand
{
    private readonly string _newFormat;
    private string? _oldFormat;

    public SetCrossRefFormatCommand(string newFormat) => _newFormat = newFormat;

    public string Label => "Cross-reference format";

    public void Execute(DocumentContext ctx)
    {
        _oldFormat = ctx.Project.Settings.CrossRefFormat;
        // The new string is stored exactly as given; nothing here validates the format.
        ctx.Project.Settings.CrossRefFormat = _newFormat;
        ctx.Changes.Publish(new SettingsChanged("cross-ref-format"));
    }

    public void Undo(DocumentContext ctx)
    {
        ctx.Project.Settings.CrossRefFormat = _oldFormat!;
        ctx.Changes.Publish(new SettingsChanged("cross-ref-format"));
    }
}
