using Torlalia.Core.Documents;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a project whose <see cref="ProjectSettings.DefaultWireTypeId"/> does not resolve to a
/// wire type in the table.
/// </summary>
/// <remarks>
/// Every wire the editor places takes this id, so an unresolved one makes all of them draw in the
/// magenta fallback and leave the wire schedule with no conductor size and no colour — the lines are
/// live and only their attributes are wrong. The fix belongs to the person looking at the findings —
/// the engine only reports.
/// </remarks>
public sealed class DefaultWireTypeRule : IValidationRule
{
    public string Id => "default-wire-type";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        string defaultId = project.Settings.DefaultWireTypeId;
        // Any resolvable id passes, and then the rule returns an empty set rather than a finding.
        if (project.Settings.FindWireType(defaultId) is not null)
        {
            return Array.Empty<ValidationFinding>();
        }

        // A blank id and an unknown id fail alike, but they get different messages so the user can
        // tell an unset value from a wrong one.
        string why = string.IsNullOrWhiteSpace(defaultId)
            ? "The project names no default wire type; every wire drawn from now on would carry no " +
              "type at all, draw in the magenta fallback and reach the wire schedule with no colour or size."
            : $"The project's default wire type \"{defaultId}\" is not in the wire-type table; every " +
              $"wire drawn from now on would carry a type nothing defines, draw in the magenta fallback " +
              $"and reach the wire schedule with no colour or size.";

        return new[]
        {
            new ValidationFinding(Id, ValidationSeverity.Warning, why),
        };
    }
}
