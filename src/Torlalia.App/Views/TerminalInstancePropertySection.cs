using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Torlalia.App.Views.Terminals;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Documents;
using Torlalia.Core.Devices;
using Torlalia.Engine.Terminals;

namespace Torlalia.App.Views;

/// <summary>
/// Property section for a symbol instance that stands for a terminal row on a strip: the row it is
/// bound to, the row's cross-section and two-level jumpers, and bind/unbind.
///
/// THE PAIRED-GLYPH RULE. A bound terminal is two things that must never drift apart: the symbol
/// instance on the page and the <see cref="Terminal"/> row on the usage's strip. Editing a row
/// runs an <see cref="UpdateTerminalCommand"/> under ONE history label through
/// <see cref="PropertyEditContext.Run"/>.
/// Unbinding is a single <see cref="AssignInstanceToTerminalCommand"/> and therefore one undo step.
///
/// Numbering is <b>derived</b>: a bound symbol displays its own row's number; the number is edited
/// on the strip, not here.
///
/// The strip is re-found by id inside the edit closures where it is needed for a fresh edit, so the
/// panel stays valid after an undo replaces the document.
/// </summary>
public sealed class TerminalInstancePropertySection : IPropertySection
{
    /// <summary>
    /// Only the built-in terminal symbol gets this section. The id prefix identifies the bundled
    /// catalogue symbol, not the display title (which a user may rename without breaking the binding).
    /// </summary>
    public const string TerminalSymbolPrefix = "builtin.terminal.";

    public Type ElementType => typeof(SymbolInstance);

    /// <summary>
    /// Whether this section should own the inspector for <paramref name="element"/>. Gating on the
    /// catalogue symbol declares ownership of <b>every</b> terminal glyph, bound or not.
    /// </summary>
    public static bool Matches(ElementBase element, Project project) =>
        element is SymbolInstance instance && TerminalSymbols.IsTerminal(project, instance);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        // Fails fast on a missing context; element is cast unchecked, so a caller must only pass a
        // SymbolInstance that passed Matches.
        ArgumentNullException.ThrowIfNull(ctx);
        var instance = (SymbolInstance)element;

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Terminal"));

        // A non-null binding decides the layout; a binding whose row was deleted still takes the
        // bound path and is reported there.
        var binding = instance.Terminal;
        if (binding is not null)
            BuildBound(panel, instance, binding, ctx);
        else
            BuildUnbound(panel, instance, ctx);
        return panel;
    }

    private static void BuildUnbound(StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        var project = ctx.Document.Project;
        var strips = project.TerminalStrips;

        panel.Children.Add(PanelChrome.Note("Not on a strip yet."));

        panel.Children.Add(PanelChrome.FieldLabel("Strip"));
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        foreach (var strip in strips)
            combo.Items.Add($"{strip.Tag} — {Count(strip.Terminals.Count)}");
        // The "<New strip…>" entry is always last, so its index equals the strip count and combo
        // indices below it map one-to-one onto TerminalStrips.
        int newStripIndex = combo.Items.Add("<New strip…>");
        // With no strips, the only choice is creating one, so it is preselected and the tag box
        // below starts visible.
        combo.SelectedIndex = strips.Count > 0 ? 0 : newStripIndex;
        panel.Children.Add(combo);

        // Closed when a strip exists: the common case is adding to the strip already chosen. It opens
        // the moment "<New strip…>" is picked, prefilled with the tag the project suggests.
        string suggested = TerminalNumbering.SuggestStripTag(project, "X");
        var tagBox = new TextBox { Text = suggested, Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(2, 1, 2, 1), Visibility = strips.Count > 0 ? Visibility.Collapsed : Visibility.Visible };
        var tagLabel = PanelChrome.FieldLabel("New strip tag");
        // Label and box share one visibility so the tag label never shows without its box.
        tagLabel.Visibility = tagBox.Visibility;
        panel.Children.Add(tagLabel);
        panel.Children.Add(tagBox);
        combo.SelectionChanged += (_, _) =>
        {
            var visible = combo.SelectedIndex == newStripIndex ? Visibility.Visible : Visibility.Collapsed;
            tagBox.Visibility = visible;
            tagLabel.Visibility = visible;
        };

        var bind = new Button { Content = "Bind to next free terminal", Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left, FontSize = PanelChrome.BodyFontSize };
        // The selection and typed tag are read at click time, not when the panel is built.
        bind.Click += (_, _) => Bind(instance, ctx, combo.SelectedIndex, newStripIndex, tagBox.Text);
        // Enter in the tag box binds too; Escape restores the suggestion.
        tagBox.KeyDown += (_, e) =>
        {
            // Enter is marked handled so the key does not also reach other handlers after binding.
            if (e.Key == Key.Enter) { Bind(instance, ctx, combo.SelectedIndex, newStripIndex, tagBox.Text); e.Handled = true; }
            else if (e.Key == Key.Escape) { tagBox.Text = suggested; tagBox.CaretIndex = tagBox.Text.Length; e.Handled = true; }
        };
        panel.Children.Add(bind);
        panel.Children.Add(PanelChrome.Note("Binding adds a terminal at the end of the strip and makes this symbol that row."));
    }

    /// <summary>
    /// Bind this symbol to a fresh terminal. Everything lands under ONE history label and ONE undo
    /// step: the strip is created when <b>new</b> (typed tag), the row added at the strip's next
    /// free number, and the binding applied. The strip is re-found inside the closure rather than
    /// captured. An already-used tag lands on the <b>existing</b> strip, reported as such.
    /// </summary>
    private static void Bind(SymbolInstance instance, PropertyEditContext ctx, int selectedIndex, int newStripIndex, string typedTag)
    {
        var project = ctx.Document.Project;
        bool createsStrip = selectedIndex == newStripIndex;
        TerminalStrip? target = null;
        // Surrounding spaces are dropped, so a tag of only spaces counts as empty and is refused.
        string tag = typedTag.Trim();

        if (createsStrip)
        {
            if (tag.Length == 0)
            {
                ctx.SetStatus("Type a tag for the new strip, e.g. X1.");
                return;
            }
            // A typed tag matching an existing strip, ignoring case, reuses that strip instead of
            // creating a duplicate: "x1" lands on "X1".
            target = project.TerminalStrips.FirstOrDefault(s => string.Equals(s.Tag, tag, StringComparison.OrdinalIgnoreCase));
        }
        else if (selectedIndex >= 0 && selectedIndex < project.TerminalStrips.Count)
        {
            target = project.TerminalStrips[selectedIndex];
        }
        else
        {
            ctx.SetStatus("Pick a strip to bind this terminal to.");
            return;
        }

        // Captured before the edit so the status can tell a created strip from a reused one.
        bool reused = target is not null;
        string displayTag = target?.Tag ?? tag;
        // Stays empty unless the closure runs; its length afterwards is the only signal that the
        // edit went through.
        string number = "";
        ctx.Run($"Bind terminal to {displayTag}", stack =>
        {
            // A null id means a new strip is needed; its id is only known after the add command
            // executes.
            var stripId = target?.Id;
            if (stripId is null)
            {
                var addStrip = new AddTerminalStripCommand(tag);
                stack.Execute(addStrip);
                stripId = addStrip.StripId;
            }
            var strip = TerminalNumbering.FindStrip(project, stripId.Value);
            // Falls back to "1" when the strip cannot be found, so number is never left empty once
            // the closure has run.
            number = strip is null ? "1" : TerminalNumbering.NextNumber(strip);
            var add = new AddTerminalCommand(stripId.Value, number);
            stack.Execute(add);
            // The glyph carries the binding. Nothing else is written under this label, so Undo
            // restores the page and the strip and touches nothing else.
            stack.Execute(new AssignInstanceToTerminalCommand(instance.Id, new TerminalBinding(stripId.Value, add.TerminalId)));
        });
        // An empty number means the closure never ran, so no success status is shown.
        if (number.Length == 0) return; // the edit was rejected

        ctx.SetStatus(createsStrip && !reused
            ? $"Created strip {displayTag} and bound this symbol to {displayTag} : {number}."
            : $"Bound this symbol to {displayTag} : {number}.");
    }

    private static void BuildBound(StackPanel panel, SymbolInstance instance, TerminalBinding binding, PropertyEditContext ctx)
    {
        var project = ctx.Document.Project;
        var strip = TerminalNumbering.FindStrip(project, binding.StripId);
        var terminal = strip?.Terminals.FirstOrDefault(t => t.Id == binding.TerminalId);

        // A dangling binding, from a deleted strip or row, offers only Unbind, since there is no
        // row left to edit.
        if (strip is null || terminal is null)
        {
            panel.Children.Add(PanelChrome.Note(
                "This symbol is bound to a strip row that no longer exists. Undo the deletion, or unbind it."));
            panel.Children.Add(UnbindButton(instance, ctx, "the deleted row"));
            return;
        }
        // Terminal blocks, so the note can say which level of its block this row is on.
        var blocks = TerminalBlocks.Of(strip);
        // levelCount above 1 means the row sits in a multi-level block and the level note is
        // shown.
        var (levelOrdinal, levelCount) = TerminalBlockFields.LevelOf(blocks, terminal);
        panel.Children.Add(PanelChrome.ReadOnlyBox($"{strip.Tag} : {terminal.Number}"));
        panel.Children.Add(PanelChrome.Note(
            $"Row {TerminalNumbering.IndexOf(strip, terminal.Id) + 1} of {Count(strip.Terminals.Count)} on the rail. " +
            $"Numbering is edited in Project ▸ Terminal Strips."));
        if (levelCount > 1)
            panel.Children.Add(PanelChrome.Note(TerminalBlockFields.LevelNote(levelOrdinal, levelCount)));

        panel.Children.Add(PanelChrome.FieldLabel("Kind"));
        panel.Children.Add(KindCombo(strip.Id, terminal, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Cross-section (mm²)"));
        panel.Children.Add(ctx.Field("terminal.csa", TerminalFields.CsaText(terminal.CsaMm2), (value, field) =>
        {
            if (!TerminalFields.TryParseCsa(value, out double csa))
            {
                // Resets the field to the stored value so rejected text does not linger as the
                // baseline.
                field.Baseline = TerminalFields.CsaText(terminal.CsaMm2);
                ctx.SetStatus("Cross-section must be a positive number of mm², e.g. 2.5.");
                return;
            }
            // Every row edit passes all other fields unchanged from the captured terminal, so only
            // the edited field differs.
            ctx.Run("Edit terminal", stack => stack.Execute(new UpdateTerminalCommand(
                strip.Id, terminal.Id, terminal.Number, terminal.Kind, csa, terminal.JumperToNext,
                terminal.BlockId, terminal.JumperToNextLevel)));
        }));

        // Named explicitly so assistive technology reads one consistent name for this control.
        var jumper = new CheckBox { Content = "Jumper to next terminal", IsChecked = terminal.JumperToNext,
            FontSize = PanelChrome.BodyFontSize, Margin = new Thickness(0, 0, 0, 4),
            ToolTip = "Comb bridge to the same level of the next block on the rail" };
        AutomationProperties.SetName(jumper, "Jumper to next terminal");
        jumper.Click += (_, _) =>
        {
            bool wanted = jumper.IsChecked == true;
            // Skips a no-op edit so a click that leaves the state unchanged adds no history entry.
            if (wanted == terminal.JumperToNext) return;
            ctx.Run("Edit terminal", stack => stack.Execute(new UpdateTerminalCommand(
                strip.Id, terminal.Id, terminal.Number, terminal.Kind, terminal.CsaMm2, wanted,
                terminal.BlockId, terminal.JumperToNextLevel)));
        };
        panel.Children.Add(jumper);
        panel.Children.Add(VerticalBridge(strip, terminal, blocks, ctx));
        panel.Children.Add(UnbindButton(instance, ctx, strip.Tag + " : " + terminal.Number));
    }

    /// <summary>
    /// The two-level comb's vertical bridge as a one-click Properties control. Disabled — not
    /// hidden — at the last level so the affordance's presence is a fact and its absence explains
    /// itself.
    /// </summary>
    private static CheckBox VerticalBridge(TerminalStrip strip, Terminal terminal,
        IReadOnlyList<TerminalBlock> blocks, PropertyEditContext ctx)
    {
        bool hasLevelAbove = TerminalBlockFields.HasLevelAbove(blocks, terminal);
        var bridge = new CheckBox
        {
            Content = "Bridge to the level above",
            IsChecked = terminal.JumperToNextLevel,
            IsEnabled = hasLevelAbove,
            FontSize = PanelChrome.BodyFontSize,
            Margin = new Thickness(0, 0, 0, 8),
            ToolTip = hasLevelAbove
                ? "Bridge to the level above"
                : "No level above this one to bridge to.",
        };
        AutomationProperties.SetName(bridge, "Bridge to the level above");
        bridge.Click += (_, _) =>
        {
            bool wanted = bridge.IsChecked == true;
            // No-op clicks add no undo step, matching the jumper checkbox.
            if (wanted == terminal.JumperToNextLevel) return;
            ctx.Run("Edit terminal", stack => stack.Execute(new UpdateTerminalCommand(
                strip.Id, terminal.Id, terminal.Number, terminal.Kind, terminal.CsaMm2, terminal.JumperToNext,
                terminal.BlockId, wanted)));
        };
        return bridge;
    }

    private static ComboBox KindCombo(StripId stripId, Terminal terminal, PropertyEditContext ctx)
    {
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        foreach (var kind in TerminalFields.Kinds)
        {
            combo.Items.Add(TerminalFields.LabelOf(kind));
            // If the stored kind is not in Kinds, nothing is selected and the index stays -1.
            if (kind == terminal.Kind) combo.SelectedIndex = combo.Items.Count - 1;
        }
        combo.SelectionChanged += (_, _) =>
        {
            int index = combo.SelectedIndex;
            // Ignores a cleared selection, an out-of-range index and reselecting the current kind,
            // so only real changes create history.
            if (index < 0 || index >= TerminalFields.Kinds.Count || TerminalFields.Kinds[index] == terminal.Kind) return;
            ctx.Run("Edit terminal", stack => stack.Execute(new UpdateTerminalCommand(
                stripId, terminal.Id, terminal.Number, TerminalFields.Kinds[index], terminal.CsaMm2, terminal.JumperToNext,
                terminal.BlockId, terminal.JumperToNextLevel)));
        };
        return combo;
    }

    private static Button UnbindButton(SymbolInstance instance, PropertyEditContext ctx, string what)
    {
        var unbind = new Button { Content = "Unbind", Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left, FontSize = PanelChrome.BodyFontSize,
            ToolTip = "Detach this symbol from its strip row. The row itself stays on the strip." };
        unbind.Click += (_, _) =>
        {
            // Passing null clears the binding only; the strip row itself is left in place.
            ctx.Run("Unbind terminal", stack => stack.Execute(new AssignInstanceToTerminalCommand(instance.Id, null)));
            ctx.SetStatus($"Unbound this symbol from {what}.");
        };
        return unbind;
    }

    /// <summary>
    /// Singular for exactly one, plural otherwise, including zero: "0 terminals".
    /// </summary>
    private static string Count(int terminals) => terminals == 1 ? "1 terminal" : $"{terminals} terminals";
}
