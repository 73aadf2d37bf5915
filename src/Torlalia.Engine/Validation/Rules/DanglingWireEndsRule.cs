using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;
using System;
using System.Collections.Generic;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags a wire end that is attached to nothing or references an element the drawing no longer
/// contains.
/// </summary>
/// <remarks>
/// The rule wraps <see cref="ConnectivityEngine.DanglingEnds"/> and only works on the project that
/// engine is bound to. An end without a reference is reported as unconnected; an end whose reference
/// reaches nothing is reported together with the element and pin it still names.
/// </remarks>
public sealed class DanglingWireEndsRule : IValidationRule
{
    private readonly ConnectivityEngine connectivity;

    public DanglingWireEndsRule(ConnectivityEngine connectivity)
    {
        this.connectivity = connectivity;
    }

    public string Id => "dangling-wire-ends";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);

        // Dangling ends come from the engine's own bound project, so checking any other project
        // would report the wrong drawing; comparing by reference rejects even an equal copy.
        if (!ReferenceEquals(project, connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.",
                nameof(project));
        }

        List<ValidationFinding> findings = new();
        foreach (DanglingEnd end in connectivity.DanglingEnds())
        {
            findings.Add(new ValidationFinding(
                Id,
                ValidationSeverity.Warning,
                Describe(project, end),
                end.PageId,
                end.WireId));
        }

        return findings;
    }

    private static string Describe(Project project, DanglingEnd end)
    {
        // The page lookup can fail, so the message falls back to a neutral place name instead of
        // throwing.
        Page? page = project.FindPage(end.PageId);
        string where = page is null ? "an unknown page" : $"page {page.Number}";
        string which = end.End == WireEnd.Start ? "start" : "end";

        // An end with no reference at all is only unconnected; an end with a reference that
        // reaches nothing is described with the element and pin it still names.
        if (end.BrokenRef is not { } brokenRef)
        {
            return $"The {which} of a wire on {where} at {end.At} mm is not connected to anything.";
        }

        // The pin is optional, so an element-level reference prints no pin part.
        string pin = brokenRef.PinId is null ? string.Empty : $" pin '{brokenRef.PinId}'";
        return $"The {which} of a wire on {where} at {end.At} mm still references '{brokenRef.ElementId}'{pin}, " +
            "which is no longer on the drawing.";
    }
}
