using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// <para>A wire whose net is the wire alone — it connects to nothing. Information, never an error: a
/// half-finished drawing is a floating wire, and a finding must not block anything.</para>
/// <para>Reports once per such net, at the wire's first vertex when it has one.</para>
/// </summary>
public sealed class SingleElementNetRule : IValidationRule
{
    private readonly ConnectivityEngine connectivity;

    /// <summary>Binds to <paramref name="connectivity"/>'s <see cref="ConnectivityEngine.Project"/>, check for check.</summary>
    public SingleElementNetRule(ConnectivityEngine connectivity)
    {
        this.connectivity = connectivity;
    }

    /// <inheritdoc />
    public string Id => "single-element-net";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Nets come from the engine's own project, so checking any other project would report that
        // project's nets under this one's pages.
        if (!ReferenceEquals(project, connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.", nameof(project));
        }

        var findings = new List<ValidationFinding>();
        foreach (var net in connectivity.Nets())
        {
            // "Connects to nothing" is exactly this shape: one node and one wire.
            if (net.Nodes.Count != 1 || net.Wires.Count != 1)
            {
                continue;
            }

            var wireId = net.Wires[0];
            var pageId = connectivity.PageOf(wireId);
            // A wire the engine places on no page, or on a page the project no longer holds, still
            // gets a finding, with "an unknown page" and a null page id.
            var page = pageId is { } known ? project.FindPage(known) : null;
            var where = page is null ? "an unknown page" : $"page {page.Number}";
            // A wire with no vertices, or one not found on its page, is reported without a
            // position.
            var at = page?.FindElement(wireId) is Wire { Vertices.Count: > 0 } wire
                ? $" at {wire.Vertices[0]} mm"
                : string.Empty;

            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Info,
                $"Net {net.Id} is a single floating wire on {where}{at}: neither end connects to anything.",
                pageId,
                wireId));
        }

        return findings;
    }
}
