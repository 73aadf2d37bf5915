/*
 * Builds the inspector panel for a text element: an editable content field, a height combo and a
 * read-only note of position and rotation. Each edit runs one EditTextCommand through ctx.Run
 * under its own history label. The command re-sends the element's other current values, so only
 * the edited property changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views;

public sealed class TextElementPropertySection : IPropertySection
{
    /// <summary>
    /// The preset heights the combo offers, in millimetres. A TextElement can still have any
    /// height; if it does, the current value is inserted at the right sorted position instead of
    /// being rounded away.
    /// </summary>
    public static readonly IReadOnlyList<double> PresetHeightsMm = new[] { 2.5, 3.5, 5.0, 7.0 };

    /// <summary>
    /// Tolerance for comparing heights as doubles, so a stored height a hair off a preset still
    /// selects that preset instead of adding a near-duplicate entry.
    /// </summary>
    private const double HeightEpsilon = 1e-9;

    public Type ElementType => typeof(TextElement);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var text = (TextElement)element;

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Text"));

        panel.Children.Add(PanelChrome.FieldLabel("Content"));
        panel.Children.Add(ctx.Field("text.content", text.Text, (value, _) =>
            ctx.Run("Edit text", stack => stack.Execute(new EditTextCommand(
                text.Id, value, text.Position, text.HeightMm, text.RotationSteps, "Edit text")))));

        panel.Children.Add(PanelChrome.FieldLabel("Height"));
        panel.Children.Add(HeightCombo(text, ctx));

        // RotationSteps counts quarter turns, so 3 steps shows as 270°.
        panel.Children.Add(PanelChrome.Note(
            $"X {text.Position.X.ToString("0.0", CultureInfo.InvariantCulture)}  " +
            $"Y {text.Position.Y.ToString("0.0", CultureInfo.InvariantCulture)} mm · " +
            $"rotation {text.RotationSteps * 90}°"));
        return panel;
    }

    private static ComboBox HeightCombo(TextElement text, PropertyEditContext ctx)
    {
        // A non-preset height joins the list in sorted order, e.g. 4.0 gives 2.5, 3.5, 4.0, 5.0,
        // 7.0.
        var options = PresetHeightsMm.Any(h => Math.Abs(h - text.HeightMm) < HeightEpsilon)
            ? PresetHeightsMm.ToList()
            : PresetHeightsMm.Append(text.HeightMm).Order().ToList();

        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 90 };
        foreach (double height in options)
            combo.Items.Add(height.ToString("0.0", CultureInfo.InvariantCulture) + " mm");
        // The current height was put into the options above, so this selects its entry, e.g. index
        // 2 for 4.0.
        combo.SelectedIndex = options.FindIndex(h => Math.Abs(h - text.HeightMm) < HeightEpsilon);
        combo.SelectionChanged += (_, _) =>
        {
            // A selection of -1 means no entry is chosen and there is nothing to apply.
            if (combo.SelectedIndex < 0) return;
            double chosen = options[combo.SelectedIndex];
            if (Math.Abs(chosen - text.HeightMm) < HeightEpsilon) return; // no real change (e.g. programmatic sync)
            ctx.Run("Set text height", stack => stack.Execute(new EditTextCommand(
                text.Id, text.Text, text.Position, chosen, text.RotationSteps, "Set text height")));
        };
        return combo;
    }
}
