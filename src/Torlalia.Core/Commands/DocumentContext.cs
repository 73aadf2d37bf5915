using Torlalia.Core.Documents;
using Torlalia.Core.Events;

namespace Torlalia.Core.Commands;

/// <summary>The mutable state an edit command works on: the project and the change bus.</summary>
public sealed class DocumentContext(Project project, DocumentChangeBus changes)
{
    /// <summary>The project being edited.</summary>
    public Project Project { get; } = project;

    /// <summary>The bus through which change notifications are published.</summary>
    public DocumentChangeBus Changes { get; } = changes;
}
