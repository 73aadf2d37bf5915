using System.Text;
using Torlalia.Core;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Engine.Bounds;
using Torlalia.Engine.Devices;

namespace Torlalia.Engine.Validation.Rules;

/// <summary>
/// Flags an element whose bounding box falls outside the sheet's drawing area.
/// </summary>
public sealed class ElementOutsideDrawingAreaRule : IValidationRule
{
    /// <summary>
    /// A bounding box corner on the area's edge is not "outside"; the tolerance
    /// absorbs floating-point rounding of geometry that only touches the edge.
    /// </summary>
    public const double ToleranceMm = 0.000001;

    private readonly ElementBoundsRegistry _bounds;

    public ElementOutsideDrawingAreaRule(ElementBoundsRegistry? bounds = null)
    {
        _bounds = bounds ?? ElementBoundsRegistry.CreateDefault();
    }

    public string Id => "element-outside-drawing-area";

    public IEnumerable<ValidationFinding> Check(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var findings = new List<ValidationFinding>();
        foreach (var page in project.Pages)
        {
            var area = SheetLayout.DrawingArea(page);
            var context = new PageContext(project, page);
            // A symbol instance whose definition the project does not carry is
            // skipped; it is reported as a missing definition instead.
            foreach (var element in page.Elements)
            {
                // Without a definition the bounds of the instance cannot be measured, and the
                // missing-definition rule already reports it.
                if (element is SymbolInstance instance && InstanceFunction.DefinitionOf(project, instance) is null)
                {
                    continue;
                }

                var box = _bounds.Of(element, context);
                // Example: an area starting at X = 10 does not flag a box at X = 9.9999995, which
                // is within the tolerance, but does flag one at X = 9.99.
                if (!IsOutside(box, area))
                {
                    continue;
                }

                // A box still overlapping the area is partly printed, so the message says clipped;
                // one with no overlap says it will not print.
                findings.Add(new ValidationFinding(Id, ValidationSeverity.Warning,
                    box.Intersects(area)
                        ? $"{Describe(project, element)} on page {page.Number} extends past the " +
                          "drawing area and will be clipped when printed."
                        : $"{Describe(project, element)} on page {page.Number} lies entirely outside " +
                          "the drawing area and will not print.",
                    page.Id, element.Id));
            }
        }

        return findings;
    }

    private static bool IsOutside(Rect2D box, Rect2D area) =>
        box.X < area.X - ToleranceMm ||
        box.Y < area.Y - ToleranceMm ||
        box.Right > area.Right + ToleranceMm ||
        box.Bottom > area.Bottom + ToleranceMm;

    /// <summary>
    /// A symbol instance is named for the device it represents when it has one.
    /// The definition is named as well, so the report still says what was drawn.
    /// </summary>
    private static string Describe(Project project, ElementBase element)
    {
        if (element is not SymbolInstance instance)
        {
            return Humanise(element.GetType().Name);
        }

        // Falls back to the raw definition id when the definition is missing, so the text is never
        // empty.
        var symbolName = InstanceFunction.DefinitionOf(project, instance)?.Name ?? instance.SymbolDefId.Value;
        var tag = instance.DeviceId is { } deviceId ? project.FindDevice(deviceId)?.Tag : null;
        return string.IsNullOrWhiteSpace(tag) ? $"Symbol \"{symbolName}\"" : $"{tag} (\"{symbolName}\")";
    }

    /// <summary>
    /// Splits a type name at capitals for the message, e.g. "SymbolInstance" becomes "Symbol
    /// instance"; the first capital is kept.
    /// </summary>
    private static string Humanise(string typeName)
    {
        var builder = new StringBuilder(typeName.Length + 4);
        foreach (var character in typeName)
        {
            if (char.IsUpper(character) && builder.Length > 0)
            {
                builder.Append(' ').Append(char.ToLowerInvariant(character));
            }
            else
            {
                builder.Append(character);
            }
        }

        return builder.ToString();
    }
}
