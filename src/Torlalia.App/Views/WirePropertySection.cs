using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.App.Views.Terminals;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;

namespace Torlalia.App.Views;

/// <summary>
/// The wire's property section: the wire NUMBER (the conductor's mark, distinct from the Element.Name the section above
/// already edits), the wire TYPE, and the per-wire SIZE / COLOUR / WEIGHT / LINE STYLE overrides.
///
/// A wire's wire-type contributes a size, a colour, a weight and a line style. An override wins over the type; clearing a
/// field removes the override so the wire follows its type again.
///
/// COLOUR here is form, not a verdict. A hex value that parses is applied, and validation, which sees the whole drawing, is
/// where a colour rule belongs. The field refuses only what is not a colour at all. THE LINE STYLE offers "solid", "dashed",
/// "dash-dot" and following the type.
///
/// Every control commits through a SetWireNumber/SetWireStyle command. Nothing here validates a number against any other
/// wire; that is validation's read.
/// </summary>
public sealed class WirePropertySection : IPropertySection
{
    /// <summary>The override rule, as the panel states it once.</summary>
    public const string OverrideRule =
        "An override wins over the wire type; clear a field to follow the type again. "
        + "Whether a colour suits the installation is a whole-drawing question for validation — never a refusal from this picker.";

    /// <summary>The line-style entry that carries no override — the wire follows its type's own style.</summary>
    public const string FollowTypeStyle = "(follow type)";

    /// <summary>The colour field's refusal — only when the text is not a colour at all (see the type doc).</summary>
    public const string ColourRejected =
        "A colour override must be a hex value like #FF6600 — or blank to follow the wire type.";

    /// <summary>The weight field's refusal — a drawn line needs a positive thickness; zero would be invisible, negative is nonsense.</summary>
    public const string WeightRejected =
        "A line weight must be a positive number of millimetres, e.g. 0.35 — or blank to follow the wire type.";

    /// <summary>The conventional line styles a designer picks from, as the stored lowercase key and the shown label.</summary>
    public static IReadOnlyList<(string Key, string Label)> LineStyles { get; } =
    [
        ("solid", "Solid"),
        ("dashed", "Dashed"),
        ("dash-dot", "Dash-dot"),
    ];

    public Type ElementType => typeof(Wire);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        // ElementType routes only Wire elements here; any other element makes this cast throw.
        var wire = (Wire)element;
        var settings = ctx.Document.Project.Settings;
        var type = settings.FindWireType(wire.Style.WireTypeId);

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Wire"));

        panel.Children.Add(PanelChrome.FieldLabel("Wire number"));
        // Clearing the number reaches the model as null rather than an empty string.
        panel.Children.Add(ctx.Field("wire.number", wire.WireNumber,
            (value, _) => ctx.Run("Set wire number",
                stack => stack.Execute(new SetWireNumberCommand(wire.Id, value.Length == 0 ? null : value)))));

        panel.Children.Add(PanelChrome.FieldLabel("Wire type"));
        panel.Children.Add(TypeCombo(settings, wire, type, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Cross-section (mm²)"));
        panel.Children.Add(CsaField(wire, type, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Colour"));
        panel.Children.Add(SwatchRow(settings, wire, type, ctx));
        panel.Children.Add(HexField(wire, type, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Line weight (mm)"));
        panel.Children.Add(WeightField(wire, type, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Line style"));
        panel.Children.Add(StyleCombo(wire, type, ctx));

        panel.Children.Add(PanelChrome.Note(Describe(wire, type)));
        panel.Children.Add(PanelChrome.Note(OverrideRule));
        return panel;
    }

    /// <summary>Which wire type the wire bears: a combo with a swatch per type, plus a row that names a type absent from this
    /// project. <c>SelectionChanged</c> commits only when the picked type differs from the wire's. The parallel id list carries
    /// the KEY, not the NAME, since the id is what the wire points at. Picking a type does not force the sizes, colour, weight
    /// or line style to it.</summary>
    private static ComboBox TypeCombo(ProjectSettings settings, Wire wire, WireType? type, PropertyEditContext ctx)
    {
        var combo = new ComboBox { ItemTemplate = RowTemplate, Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(combo, "Wire type");
        var ids = new List<string>();
        foreach (var candidate in settings.WireTypes)
        {
            ids.Add(candidate.Id);
            combo.Items.Add(new WireTypeRow(PanelChrome.BrushFor(candidate.ColourHex), $"{candidate.Name} — {candidate.ColourName}"));
            // If two types share the wire's id, the later row ends up selected.
            if (candidate.Id == wire.Style.WireTypeId) combo.SelectedIndex = combo.Items.Count - 1;
        }
        if (type is null)
        {
            // This row has no entry in ids, so its index lies past the end of that list; the
            // designer sees the dangling id but cannot commit it.
            combo.Items.Add(new WireTypeRow(Brushes.Transparent, $"Unknown type \"{wire.Style.WireTypeId}\""));
            combo.SelectedIndex = combo.Items.Count - 1;
        }
        // The handler is attached only after SelectedIndex has been set, so building the combo
        // never commits an edit.
        combo.SelectionChanged += (_, _) =>
        {
            var index = combo.SelectedIndex;
            // The bound on ids.Count is what keeps the "Unknown type" row inert: that row is
            // appended after the loop without an id, so picking it never commits. The equality
            // check stops a re-pick of the current type from adding an undo entry.
            if (index < 0 || index >= ids.Count || ids[index] == wire.Style.WireTypeId) return;
            Commit(wire, wire.Style with { WireTypeId = ids[index] }, "Wire type", ctx);
        };
        return combo;
    }

    /// <summary>The cross-section override, in mm², through the terminal section's shared parser and formatter. Blank + Enter
    /// clears the override so the wire follows its type again. An entry that does not parse is refused and the stored
    /// override is put back in the box.</summary>
    private static UIElement CsaField(Wire wire, WireType? type, PropertyEditContext ctx)
    {
        // A blank box means the wire has no size override.
        var field = ctx.Field("wire.csa", wire.Style.CsaMm2Override is { } csa ? TerminalFields.CsaText(csa) : string.Empty,
            (value, box) => CommitCsa(wire, type, value, ctx, box));
        AutomationProperties.SetName(field, "Wire cross-section");
        field.ToolTip = type is null
            ? "Cross-section in mm². Blank follows the wire type."
            : $"Cross-section in mm². Blank follows {type.Name} at {TerminalFields.CsaText(type.DefaultCsaMm2)} mm².";
        return field;
    }

    private static void CommitCsa(Wire wire, WireType? type, string typed, PropertyEditContext ctx, CommitTextBox field)
    {
        if (typed.Length == 0)
        {
            Commit(wire, wire.Style with { CsaMm2Override = null }, "Wire size", ctx);
            // An unresolved type gives a null value, and the status then ends at a plain full
            // stop.
            ctx.SetStatus("Wire size override cleared" + FollowsTail(type, SizeOf(type)));
            return;
        }
        if (!TerminalFields.TryParseCsa(typed, out var csa))
        {
            // Resetting Baseline puts the stored override (or blank) back in the box. The refused
            // text is not left standing as if it had been applied.
            field.Baseline = wire.Style.CsaMm2Override is { } stored ? TerminalFields.CsaText(stored) : string.Empty;
            ctx.SetStatus("Cross-section must be a positive number of mm², e.g. 2.5.");
            return;
        }
        Commit(wire, wire.Style with { CsaMm2Override = csa }, "Wire size", ctx);
        ctx.SetStatus($"Wire size overridden to {TerminalFields.CsaText(csa)} mm²" + DefaultTail(SizeOf(type)));
    }

    /// <summary>One click-swatch per DISTINCT hex on the project's wire-type table, above the hex field. A project with no
    /// colours offers nothing to swatch; the hex field still works then, and the note says so.</summary>
    private static UIElement SwatchRow(ProjectSettings settings, Wire wire, WireType? type, PropertyEditContext ctx)
    {
        var row = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var candidate in settings.WireTypes)
        {
            // Blank hex values are skipped, and duplicates are compared case-insensitively. Only
            // the first type carrying a given colour gets a swatch, so its name is the one in the
            // tooltip.
            if (string.IsNullOrWhiteSpace(candidate.ColourHex) || !seen.Add(candidate.ColourHex)) continue;
            row.Children.Add(SwatchButton(wire, type, candidate, ctx));
        }
        // With no swatches, a note takes the row's place; the hex field below still accepts a
        // typed colour.
        return row.Children.Count == 0
            ? PanelChrome.Note("The wire-type table carries no colours — type a hex value below.")
            : row;
    }

    private static Button SwatchButton(Wire wire, WireType? type, WireType candidate, PropertyEditContext ctx)
    {
        var chip = PanelChrome.Swatch(candidate.ColourHex);
        chip.Margin = default;
        var button = new Button
        {
            Content = chip,
            Padding = new Thickness(2),
            Margin = new Thickness(0, 0, 4, 4),
            ToolTip = $"{candidate.ColourName} — {candidate.Name} ({candidate.ColourHex})",
        };
        AutomationProperties.SetName(button, "Wire colour " + candidate.ColourHex);
        button.Click += (_, _) => CommitColour(wire, type, candidate.ColourHex, ctx);
        return button;
    }

    private static UIElement HexField(Wire wire, WireType? type, PropertyEditContext ctx)
    {
        var field = ctx.Field("wire.colour", wire.Style.ColourHexOverride ?? string.Empty,
            (value, box) => CommitHex(wire, type, value, ctx, box));
        AutomationProperties.SetName(field, "Wire colour hex");
        field.ToolTip = type is null
            ? "Colour as #RRGGBB. Blank follows the wire type."
            : $"Colour as #RRGGBB. Blank follows {type.Name} ({type.ColourName}).";
        return field;
    }

    private static void CommitHex(Wire wire, WireType? type, string typed, PropertyEditContext ctx, CommitTextBox field)
    {
        if (typed.Length == 0)
        {
            Commit(wire, wire.Style with { ColourHexOverride = null }, "Wire colour", ctx);
            ctx.SetStatus("Wire colour override cleared" + FollowsTail(type, type?.ColourName));
            return;
        }
        if (!TryParseColourHex(typed, out var hex))
        {
            // The refused text is replaced by the stored override, or by blank when there is none.
            field.Baseline = wire.Style.ColourHexOverride ?? string.Empty;
            ctx.SetStatus(ColourRejected);
            return;
        }
        CommitColour(wire, type, hex, ctx);
    }

    private static void CommitColour(Wire wire, WireType? type, string hex, PropertyEditContext ctx)
    {
        // Picking the colour already in force does nothing, and case is ignored. A stored
        // "#ff6600" and a swatch "#FF6600" count as the same, so no undo entry is added.
        if (string.Equals(wire.Style.ColourHexOverride, hex, StringComparison.OrdinalIgnoreCase)) return;
        Commit(wire, wire.Style with { ColourHexOverride = hex }, "Wire colour", ctx);
        ctx.SetStatus($"Wire colour overridden to {hex}" + DefaultTail(type?.ColourName));
    }

    private static UIElement WeightField(Wire wire, WireType? type, PropertyEditContext ctx)
    {
        var field = ctx.Field("wire.weight", wire.Style.WeightMmOverride is { } weight ? WeightText(weight) : string.Empty,
            (value, box) => CommitWeight(wire, type, value, ctx, box));
        AutomationProperties.SetName(field, "Wire line weight");
        field.ToolTip = type is null
            ? "Drawn line weight in mm. Blank follows the wire type."
            : $"Drawn line weight in mm. Blank follows {type.Name} at {WeightText(type.WeightMm)} mm.";
        return field;
    }

    private static void CommitWeight(Wire wire, WireType? type, string typed, PropertyEditContext ctx, CommitTextBox field)
    {
        if (typed.Length == 0)
        {
            Commit(wire, wire.Style with { WeightMmOverride = null }, "Wire line weight", ctx);
            ctx.SetStatus("Wire line weight override cleared" + FollowsTail(type, WeightOf(type)));
            return;
        }
        if (!TryParseWeightMm(typed, out var weight))
        {
            // As with size and colour, a refused weight puts the stored value back in the box.
            field.Baseline = wire.Style.WeightMmOverride is { } stored ? WeightText(stored) : string.Empty;
            ctx.SetStatus(WeightRejected);
            return;
        }
        Commit(wire, wire.Style with { WeightMmOverride = weight }, "Wire line weight", ctx);
        ctx.SetStatus($"Wire line weight overridden to {WeightText(weight)} mm" + DefaultTail(WeightOf(type)));
    }

    /// <summary>Parses a weight field's text into millimetres: a finite, strictly positive number, in the invariant culture
    /// or the current one.</summary>
    public static bool TryParseWeightMm(string? typed, out double weightMm)
    {
        var trimmed = (typed ?? string.Empty).Trim();
        // The invariant culture is tried first so that "0.35" parses everywhere.
        // NumberStyles.Float has no thousands separator, so "0,35" fails there and falls through
        // to the current culture, which in a comma-decimal locale reads it as 0.35.
        if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out weightMm) &&
            !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out weightMm))
            return false;
        // NaN fails the > 0 test and infinity fails IsFinite, so only real positive thicknesses
        // pass; zero and negatives are refused.
        return weightMm > 0 && double.IsFinite(weightMm);
    }

    /// <summary>A weight as the designer types it — invariant culture, up to three decimals.</summary>
    public static string WeightText(double weightMm) => weightMm.ToString("0.###", CultureInfo.InvariantCulture);

    private static ComboBox StyleCombo(Wire wire, WireType? type, PropertyEditContext ctx)
    {
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(combo, "Wire line style");
        // keys runs parallel to the combo items, and index 0 is the null key, which means no
        // override.
        var keys = new List<string?> { null };
        combo.Items.Add(FollowTypeStyle);
        combo.SelectedIndex = 0;
        foreach (var (key, label) in LineStyles)
        {
            keys.Add(key);
            combo.Items.Add(label);
            if (string.Equals(key, wire.Style.LineStyleOverride, StringComparison.OrdinalIgnoreCase))
                combo.SelectedIndex = combo.Items.Count - 1;
        }
        // A stored style the picker does not name is shown as itself rather than silently coerced to "(follow type)", so
        // the divergence stays visible until the designer picks a style.
        var stored = wire.Style.LineStyleOverride;
        // The unknown key is also appended to keys, so re-picking its own row equals the stored
        // value and commits nothing.
        if (stored is not null && !LineStyles.Any(row => string.Equals(row.Key, stored, StringComparison.OrdinalIgnoreCase)))
        {
            keys.Add(stored);
            combo.Items.Add($"Unknown style \"{stored}\"");
            combo.SelectedIndex = combo.Items.Count - 1;
        }
        combo.SelectionChanged += (_, _) =>
        {
            var index = combo.SelectedIndex;
            // The comparison here is ordinal, while the matching above ignores case. A stored
            // "Dashed" selects the "dashed" row, and re-picking that row commits the lowercase
            // key. Index 0 maps to null, so choosing "(follow type)" while an override exists
            // clears it.
            if (index < 0 || index >= keys.Count || string.Equals(keys[index], wire.Style.LineStyleOverride, StringComparison.Ordinal)) return;
            var key = keys[index];
            Commit(wire, wire.Style with { LineStyleOverride = key }, "Wire line style", ctx);
            ctx.SetStatus(key is null
                ? "Wire line style override cleared" + FollowsTail(type, StyleOf(type))
                : $"Wire line style overridden to {LabelOfStyle(key)}" + DefaultTail(StyleOf(type)));
        };
        return combo;
    }

    /// <summary>The list label for a line-style key; null is the follow-type entry and an unknown key is shown as itself.</summary>
    public static string LabelOfStyle(string? key)
    {
        if (key is null) return FollowTypeStyle;
        foreach (var (styleKey, label) in LineStyles)
            if (string.Equals(styleKey, key, StringComparison.OrdinalIgnoreCase)) return label;
        return key;
    }

    /// <summary>Parses "#RRGGBB" — the leading "#" optional — into the canonical "#" + 6 uppercase hex digits.</summary>
    public static bool TryParseColourHex(string? typed, out string hex)
    {
        hex = string.Empty;
        var digits = (typed ?? string.Empty).Trim();
        // Only one leading '#' is removed, so "##FF6600" is refused. "ff6600" and "#ff6600" both
        // become "#FF6600".
        if (digits.StartsWith('#')) digits = digits[1..];
        // Exactly six digits are required; "#F60" and "#FF6600AA" are refused.
        if (digits.Length != 6) return false;
        foreach (var c in digits)
            if (!Uri.IsHexDigit(c)) return false;
        hex = "#" + digits.ToUpperInvariant();
        return true;
    }

    /// <summary>
    /// Every edit goes through the undo stack as one SetWireStyleCommand carrying the whole new
    /// style record.
    /// </summary>
    private static void Commit(Wire wire, WireStyle style, string label, PropertyEditContext ctx) =>
        ctx.Run(label, stack => stack.Execute(new SetWireStyleCommand(wire.Id, style)));

    /// <summary>
    /// These helpers return null for an unresolved type. DefaultTail and FollowsTail then drop the
    /// type clause and end with ".".
    /// </summary>
    private static string? SizeOf(WireType? type) => type is null ? null : TerminalFields.CsaText(type.DefaultCsaMm2) + " mm²";

    private static string? WeightOf(WireType? type) => type is null ? null : WeightText(type.WeightMm) + " mm";

    private static string? StyleOf(WireType? type) => type is null ? null : LabelOfStyle(type.LineStyle);

    private static string DefaultTail(string? typeValue) => typeValue is null ? "." : $" — the type default is {typeValue}.";

    /// <summary>
    /// Both a resolved type and a value are needed to name what the wire follows again.
    /// </summary>
    private static string FollowsTail(WireType? type, string? typeValue) =>
        type is null || typeValue is null ? "." : $" — this wire follows {type.Name} ({typeValue}) again.";

    /// <summary>What the wire currently looks like, said plainly under the fields: the override in force, else the type's
    /// value — and an unresolved type said as such rather than hidden.</summary>
    private static string Describe(Wire wire, WireType? type)
    {
        // The override wins and the type fills in otherwise. With neither present, no size line is
        // written.
        var csa = wire.Style.CsaMm2Override ?? type?.DefaultCsaMm2;
        var lines = new List<string>();
        if (csa is { } section)
            lines.Add(TerminalFields.CsaText(section) + " mm²"
                      + (wire.Style.CsaMm2Override is null ? "" : " (override)"));
        var colour = wire.Style.ColourHexOverride;
        if (colour is not null)
            lines.Add($"colour {colour} (override" + (type is null ? ")" : $", type is {type.ColourName})"));
        else if (type is not null) lines.Add(type.ColourName);
        var weight = wire.Style.WeightMmOverride ?? type?.WeightMm;
        if (weight is { } mm)
            lines.Add(WeightText(mm) + " mm" + (wire.Style.WeightMmOverride is null ? "" : " (override)"));
        var style = wire.Style.LineStyleOverride;
        if (style is not null)
            lines.Add(LabelOfStyle(style).ToLowerInvariant() + " (override" + (type is null ? ")" : $", type is {LabelOfStyle(type.LineStyle).ToLowerInvariant()})"));
        else if (type is not null) lines.Add(LabelOfStyle(type.LineStyle).ToLowerInvariant());
        // Everything empty happens only when the type is unresolved and no override is set.
        return lines.Count == 0 ? "No size or colour resolved." : string.Join(" · ", lines);
    }

    private static DataTemplate CreateRowTemplate()
    {
        var root = new FrameworkElementFactory(typeof(StackPanel));
        root.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var swatch = new FrameworkElementFactory(typeof(Border));
        swatch.SetValue(FrameworkElement.WidthProperty, 12.0);
        swatch.SetValue(FrameworkElement.HeightProperty, 12.0);
        swatch.SetValue(Border.BorderBrushProperty, Brushes.Black);
        swatch.SetValue(Border.BorderThicknessProperty, new Thickness(0.7));
        swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0));
        swatch.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        swatch.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Colour"));
        root.AppendChild(swatch);
        var label = new FrameworkElementFactory(typeof(TextBlock));
        label.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Text"));
        label.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        label.SetValue(TextBlock.FontSizeProperty, PanelChrome.BodyFontSize);
        root.AppendChild(label);
        // The data type ties the template to WireTypeRow, whose Colour and Text properties the
        // bindings above name.
        var template = new DataTemplate(typeof(WireTypeRow)) { VisualTree = root };
        // Sealing makes the shared template immutable, so one instance can serve every combo this
        // section builds.
        template.Seal();
        return template;
    }

    /// <summary>One drop-down row: the type's colour swatch beside its "Name — Colour" label, as the row template binds it.</summary>
    public sealed record WireTypeRow(System.Windows.Media.Brush Colour, string Text);

    /// <summary>The dropdown row, built and sealed once and immutable thereafter.</summary>
    private static readonly DataTemplate RowTemplate = CreateRowTemplate();
}
