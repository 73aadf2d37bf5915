using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views;

/// <summary>
/// Inspector for a <see cref="LocationOutline"/> — its name, which devices and terminal
/// strips match by their Location field. Only the name is edited here.
/// </summary>
public sealed class LocationOutlinePropertySection : IPropertySection
{
    public Type ElementType => typeof(LocationOutline);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var outline = (LocationOutline)element;

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Location"));

        panel.Children.Add(PanelChrome.FieldLabel("Name"));
        panel.Children.Add(ctx.Field("location.name", outline.Name, (value, field) =>
        {
            // An empty name is refused: the field reverts to the current name and no command runs,
            // so nothing lands on the undo stack.
            if (value.Length == 0)
            {
                field.Baseline = outline.Name;
                ctx.SetStatus("A location needs a name — BASE PANEL, RM1, whatever the site calls it.");
                return;
            }
            // The command carries the current bounds unchanged, so the rename leaves the outline's
            // position and size as they were.
            ctx.Run("Rename location", stack =>
                stack.Execute(new EditLocationOutlineCommand(outline.Id, outline.Bounds, value,
                    "Rename location")));
            ctx.SetStatus($"Location renamed to {value}.");
        }));

        panel.Children.Add(PanelChrome.Note(
            "Matches devices and terminal strips by their Location field — same spelling, same place."));
        // Invariant culture keeps the decimal point fixed, e.g. "120.0 × 80.0 mm at X 10.0  Y
        // 25.0" whatever the user's locale.
        panel.Children.Add(PanelChrome.Note(string.Create(CultureInfo.InvariantCulture,
            $"{outline.Bounds.Width:0.0} × {outline.Bounds.Height:0.0} mm at " +
            $"X {outline.Bounds.X:0.0}  Y {outline.Bounds.Y:0.0}")));

        return panel;
    }
}
