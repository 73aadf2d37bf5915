using System.Globalization;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views;

/// <summary>
/// Host reads over a project's <see cref="PageLinkArrow"/>s, for the connector's
/// inspector: what id a new one should take, and which existing ones it would pair
/// with. Arrows join by <see cref="PageLinkArrow.LinkGroupId"/> across every page.
/// </summary>
public static class PageLinkFields
{
    /// <summary>
    /// A link id nothing on the project already uses — "L1", "L2" and up, whichever is
    /// free. Case-insensitive, so a new id never differs from a used one only in case.
    /// </summary>
    public static string SuggestLinkId(Project project, string stem = "L")
    {
        ArgumentNullException.ThrowIfNull(project);

        // Case-insensitive set: if "l1" exists, "L1" is not offered and the next free number is
        // tried.
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (_, arrow) in Arrows(project))
        {
            used.Add(arrow.LinkGroupId);
        }

        // Always terminates, since a finite project can use only finitely many ids; e.g. with L1
        // and L3 used, L2 is returned.
        for (int i = 1; ; i++)
        {
            string candidate = stem + i.ToString(CultureInfo.InvariantCulture);
            if (!used.Contains(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// The connectors <paramref name="arrow"/> joins — every other arrow on the project
    /// carrying the same <see cref="PageLinkArrow.LinkGroupId"/>, matched case-sensitively.
    /// A connector with several partners is a net that crosses more than two sheets.
    /// </summary>
    public static IReadOnlyList<(Page Page, PageLinkArrow Arrow)> PartnersOf(Project project, PageLinkArrow arrow)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(arrow);

        // Blank ids pair with nothing, even with other blank ids, so no unrelated empty connectors
        // join.
        if (string.IsNullOrWhiteSpace(arrow.LinkGroupId))
        {
            return Array.Empty<(Page, PageLinkArrow)>();
        }

        // Matching is ordinal here, unlike SuggestLinkId, so "L1" and "l1" do not pair with each
        // other.
        return [.. Arrows(project).Where(found =>
            found.Arrow.Id != arrow.Id &&
            string.Equals(found.Arrow.LinkGroupId, arrow.LinkGroupId, StringComparison.Ordinal))];
    }

    /// <summary>
    /// What the inspector says under the direction field: the pages this connector pairs
    /// with, or a warning when it pairs with nothing.
    /// </summary>
    public static string PartnerNote(Project project, PageLinkArrow arrow)
    {
        if (string.IsNullOrWhiteSpace(arrow.LinkGroupId))
        {
            return "No link id — this connector can never pair. Give both ends the same id.";
        }

        var partners = PartnersOf(project, arrow);
        if (partners.Count == 0)
        {
            return $"No partner yet — place another connector with id {arrow.LinkGroupId} on " +
                "the destination sheet and the wiring becomes one net.";
        }

        // Distinct collapses several partners on one sheet, e.g. two connectors on page 4 and one
        // on page 6 give "4, 6".
        string pages = string.Join(", ", partners.Select(p => p.Page.Number).Distinct());
        // The singular wording is chosen by partner count, not page count, so two partners on one
        // page use the plural text.
        return partners.Count == 1
            ? $"Pairs with the connector on page {pages} — one net across the sheets."
            : $"Joins connectors on pages {pages} — all of them one net.";
    }

    /// <summary>Every page-bound <see cref="PageLinkArrow"/>, in page order.</summary>
    private static IEnumerable<(Page Page, PageLinkArrow Arrow)> Arrows(Project project)
    {
        // Pages are sorted by number, so partner lists and page text come out in ascending page
        // order.
        foreach (var page in project.Pages.OrderBy(p => p.Number))
        {
            foreach (ElementBase element in page.Elements)
            {
                if (element is PageLinkArrow arrow)
                {
                    yield return (page, arrow);
                }
            }
        }
    }
}
