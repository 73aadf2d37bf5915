using Torlalia.Core;
using Torlalia.Core.Documents;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// A wire whose <see cref="WireStyle.WireTypeId"/> is empty or names nothing in the project's
/// <see cref="ProjectSettings.WireTypes"/>: the renderer falls back to the magenta error colour and the
/// wire schedule gets no colour or size. One finding per affected wire.
/// </summary>
public sealed class UnknownWireTypeRule : IValidationRule
{
    /// <inheritdoc />
    public string Id => "unknown-wire-type";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();

        foreach (var page in project.Pages)
        {
            foreach (var element in page.Elements)
            {
                if (element is not Wire wire)
                {
                    continue;
                }

                var wireTypeId = wire.Style.WireTypeId;
                // A known type passes at once; both an empty id and an id missing from the table
                // fall through to one Error, and only the message differs.
                if (project.Settings.FindWireType(wireTypeId) is not null)
                {
                    continue;
                }

                // Whitespace counts as no wire type at all, so such an id gets the "no wire type"
                // message, not the "not in the table" one.
                var message = string.IsNullOrWhiteSpace(wireTypeId)
                    ? $"A wire on page {page.Number} has no wire type; it draws in the magenta "
                        + "fallback and carries no colour or size into the wire schedule."
                    : $"A wire on page {page.Number} uses wire type \"{wireTypeId}\", which is not in "
                        + "the project's wire-type table; it draws in the magenta fallback and carries no "
                        + "colour or size into the wire schedule.";

                findings.Add(new ValidationFinding(Id, ValidationSeverity.Error, message, page.Id, wire.Id));
            }
        }

        return findings;
    }
}
