using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Engine.Connectivity;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Page connectors that do not pair up across sheets.
///
/// <b>An unnamed connector is an error</b>: with no link id it can never pair with another sheet.
///
/// <b>A link with a single arrow is an error</b>: the conductor leaves the sheet and arrives nowhere.
///
/// <b>A link with more than two arrows is information</b>: a multi-drop rail is legal and one net, but
/// may be inherited from a duplicated page.
/// </summary>
public sealed class UnpairedPageLinkRule : IValidationRule
{
    private readonly ConnectivityEngine connectivity;

    /// <summary>Binds to <paramref name="connectivity"/>'s <see cref="ConnectivityEngine.Project"/>, check for check.</summary>
    public UnpairedPageLinkRule(ConnectivityEngine connectivity)
    {
        this.connectivity = connectivity;
    }

    /// <inheritdoc />
    public string Id => "unpaired-page-link";

    /// <inheritdoc />
    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Link groups come from the engine's own project, so another project's page numbers would
        // not match these arrows.
        if (!ReferenceEquals(project, connectivity.Project))
        {
            throw new ArgumentException(
                "Checked project is not the one this rule's connectivity engine is bound to.", nameof(project));
        }

        var findings = new List<ValidationFinding>();
        foreach (var group in connectivity.LinkGroups())
        {
            // Unnamed arrows can never pair, so each arrow gets its own Error, and the unpaired
            // and multi-drop checks are skipped for the group.
            if (group.IsUnnamed)
            {
                foreach (var arrow in group.ArrowIds)
                {
                    findings.Add(Finding(ValidationSeverity.Error,
                        $"The page connector on {Where(project, arrow)} has no link id, so it can never "
                        + "pair with another sheet.",
                        arrow));
                }

                continue;
            }

            // An unpaired group has one arrow, so ArrowIds[0] is that arrow.
            if (group.IsUnpaired)
            {
                var arrow = group.ArrowIds[0];
                findings.Add(Finding(ValidationSeverity.Error,
                    $"Page link '{group.Id}' has only one arrow (on {Where(project, arrow)}); the "
                    + "conductor leaves the sheet and arrives nowhere.",
                    arrow));
                // The continue keeps an unpaired group out of the multi-drop check below.
                continue;
            }

            // A group of exactly two arrows is a proper pair and produces nothing.
            if (group.IsMultiDrop)
            {
                // One finding for the whole group, anchored on its first arrow, not one per arrow.
                findings.Add(Finding(ValidationSeverity.Info,
                    $"Page link '{group.Id}' has {group.ArrowIds.Count} arrows, on {Pages(project, group)} "
                    + "— a multi-drop rail. Legal, and one net; confirm it was intended rather than "
                    + "inherited from a duplicated page.",
                    group.ArrowIds[0]));
            }
        }

        return findings;
    }

    /// <summary>
    /// The finding's page comes from the engine and may be null when it cannot place the arrow.
    /// </summary>
    private ValidationFinding Finding(ValidationSeverity severity, string message, ElementId arrow)
    {
        return new ValidationFinding(Id, severity, message, connectivity.PageOf(arrow), arrow);
    }

    private string Where(Project project, ElementId arrow)
    {
        return connectivity.PageOf(arrow) is { } pageId && project.FindPage(pageId) is { } page
            ? $"page {page.Number}"
            : "an unknown page";
    }

    private string Pages(Project project, LinkGroup group)
    {
        // Arrows with no page, or on a page the project no longer holds, drop out; repeats
        // collapse, so arrows on pages 3, 3 and 7 give "page(s) 3, 7".
        var numbers = group.ArrowIds
            .Select(arrow => connectivity.PageOf(arrow))
            .Where(pageId => pageId is not null)
            .Select(pageId => project.FindPage(pageId!.Value))
            .Where(page => page is not null)
            .Select(page => page!.Number)
            .Distinct()
            .Order()
            .ToList();

        return numbers.Count == 0
            ? "unknown pages"
            : "page(s) " + string.Join(", ", numbers);
    }
}
