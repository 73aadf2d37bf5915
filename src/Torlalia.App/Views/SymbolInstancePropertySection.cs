using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using Torlalia.App.Canvas;
using Torlalia.Core;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;
using Torlalia.Engine.Devices;
using Torlalia.Rendering;
using Torlalia.Rendering.ElementRenderers;

namespace Torlalia.App.Views;

/// <summary>
/// The <see cref="SymbolInstance"/> section (design doc 16.4, 23.4): the symbol's name, its
/// device link — the tag that joins the schematic to its other views — the attribute
/// overrides, and the labels block, where every attribute's printed height is read and
/// changed without entering the symbol (03 §Labels).
/// </summary>
/// <remarks>
/// The tag is typable: commits run it through <see cref="TagLinker.Plan"/> (design doc
/// 11.4) — an existing tag links, a free one creates a pair-mates-only device then links,
/// and for a terminal contact naming the fellow of its linked pair (13↔14, A1↔A2) renames
/// the pair via <see cref="UpdateDeviceSlotCommand"/> — the drawn "13 14" and the 97 · 98
/// mirror follow because both derive from the pair's designations. On a symbol already
/// linked to a device, the function slot and its terminals are read-only: renaming belongs
/// to the device document.
/// </remarks>
public sealed class SymbolInstancePropertySection : IPropertySection
{
    /// <summary>The selectable label heights, in mm, in authoring order — AS 1100 hand lettering.</summary>
    public static readonly IReadOnlyList<double> HeightLadderMm = [1.8, 2.5, 3.5, 5.0, 7.0];

    /// <summary>The status when a typed height is blank, non-numeric, or not positive — nothing is recorded.</summary>
    public const string HeightRejected = "A label height must be a positive number of millimetres, e.g. 3.5.";

    /// <summary>
    /// Two heights closer than this, in mm, count as equal when comparing a typed height with the
    /// authored one.
    /// </summary>
    private const double HeightToleranceMm = 1e-6;

    /// <inheritdoc />
    public Type ElementType => typeof(SymbolInstance);

    /// <inheritdoc />
    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var instance = (SymbolInstance)element;
        var project = ctx.Document.Project;
        // A DeviceId that the project cannot resolve is treated the same as an unlinked symbol.
        var device = instance.DeviceId is { } deviceId ? project.FindDevice(deviceId) : null;

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Symbol"));
        panel.Children.Add(PanelChrome.Note(InstanceFunction.DefinitionOf(project, instance)?.Name
            ?? instance.SymbolDefId.Value));

        panel.Children.Add(PanelChrome.FieldLabel("Tag"));
        panel.Children.Add(ctx.Field("symbol.tag", device?.Tag ?? instance.AttributeOverrides.GetValueOrDefault("Tag"),
            (value, field) => CommitTag(instance, value, ctx, field)));
        panel.Children.Add(PanelChrome.Note(LinkDescription(project, instance, device)));

        if (device is not null)
        {
            AddTerminalPairField(panel, instance, device, ctx);
            AddDeviceFields(panel, device, ctx);
        }

        AddAttributeGrid(panel, instance, ctx);
        AddLabelsBlock(panel, instance, ctx);
        return panel;
    }

    /// <summary>Links or creates through <see cref="Torlalia.Engine.Devices.TagLinker"/> — one undoable act.</summary>
    /// <remarks>Clearing the tag field does not unlink: the relation is the function slot's, and the panel has no gesture that removes it.</remarks>
    private static void CommitTag(SymbolInstance instance, string typed, PropertyEditContext ctx, CommitTextBox field)
    {
        var project = ctx.Document.Project;
        // An empty commit restores the field to what the model shows and records nothing. The tag
        // comes from the device when the symbol is linked, otherwise from the Tag override, and
        // otherwise is empty.
        if (typed.Length == 0)
        {
            var device = instance.DeviceId is { } deviceId ? project.FindDevice(deviceId) : null;
            field.Baseline = device?.Tag ?? instance.AttributeOverrides.GetValueOrDefault("Tag") ?? "";
            ctx.SetStatus("Type a device tag to link this symbol — clearing the field does not unlink it.");
            return;
        }

        // The plan is made once, outside Run. The label, the commands and the status line all read
        // the same decision.
        var plan = ctx.Document.Linker.Plan(instance, typed);
        var label = plan.Action == TagLinkAction.RenameDevice ? "Rename to " + plan.Tag : "Link to " + plan.Tag;
        ctx.Run(label, stack =>
        {
            if (plan.Action == TagLinkAction.RenameDevice)
            {
                // A rename changes only the device's tag. The instance is already linked, so no
                // assign command follows.
                stack.Execute(new RenameDeviceCommand(plan.DeviceId!.Value, plan.Tag));
                return;
            }

            // A new device is created with the plan's slots; an existing one gains them.
            DeviceId? device = plan.DeviceId;
            if (plan.Action == TagLinkAction.CreateDevice)
            {
                var created = new AddDeviceCommand(plan.Tag, plan.ClassKey, plan.NewDeviceSlots);
                stack.Execute(created);
                // DeviceId is read after Execute, because the id comes from running the command.
                // The assign below then links to the new device within the same undo step.
                device = created.DeviceId;
            }
            else
            {
                // Linking to an existing device first adds any slots the plan needs. Otherwise the
                // assign below would point at a slot the device lacks.
                foreach (var slot in plan.NewDeviceSlots)
                {
                    stack.Execute(new AddDeviceSlotCommand(device!.Value, slot));
                }
            }

            stack.Execute(new AssignInstanceToDeviceCommand(instance.Id, device, plan.SlotId));
        });
        // Baseline is set to the plan's tag, not to the typed text, so the field shows the tag the
        // plan settled on.
        field.Baseline = plan.Tag;
        // A plan warning replaces the usual success message.
        ctx.SetStatus(plan.Warning ?? plan.Action switch
        {
            TagLinkAction.CreateDevice => $"Created {plan.Tag} and linked this symbol to it.",
            TagLinkAction.RenameDevice => $"Renamed the device to {plan.Tag} — every graphic follows.",
            _ when plan.NewDeviceSlots.Count > 0
                => $"Linked to {plan.Tag} — added the {TagLinker.Describe(plan.Kind)} {plan.NewDeviceSlots[0].Label} to the device.",
            _ => $"Linked to {plan.Tag}.",
        });
    }

    /// <summary>The function slot's terminal-pair designation (13/14, A1/A2) — editable, the symbol's selected terminals move with the value.</summary>
    private static void AddTerminalPairField(
        StackPanel panel, SymbolInstance instance, Device device, PropertyEditContext ctx)
    {
        var slot = InstanceFunction.SlotOf(ctx.Document.Project, instance);
        // Auxiliary slots get no terminals editor, and neither does an instance whose slot cannot
        // be found.
        if (slot is null || slot.Kind == FunctionSlotKind.Auxiliary)
        {
            return;
        }

        panel.Children.Add(PanelChrome.FieldLabel("Terminals"));
        panel.Children.Add(ctx.Field("slot.terminals", slot.Label, (value, field) =>
        {
            // An empty designation is refused and the slot's current label stays in the field.
            if (value.Length == 0)
            {
                field.Baseline = slot.Label;
                ctx.SetStatus("A contact keeps its terminal pair — " + slot.Label + " kept.");
                return;
            }

            ctx.Run("Rename " + slot.Label, stack =>
                stack.Execute(new UpdateDeviceSlotCommand(device.Id, slot.Id, value, slot.Description)));
            ctx.SetStatus(device.Tag + "'s " + value + " — the drawn numbers and the mirror follow.");
        }));
    }

    /// <summary>The plain-text line under the tag field — the link is shown, never only implied.</summary>
    private static string LinkDescription(Project project, SymbolInstance instance, Device? device)
    {
        if (device is null)
        {
            return "Not linked to a device — type a tag to create or join one.";
        }

        var slot = InstanceFunction.SlotOf(project, instance);
        return slot is not null
            ? $"Linked to {device.Tag} · {slot.Label}."
            : $"Linked to {device.Tag} (no function slot).";
    }

    /// <summary>The description, function, and location editors for a linked device.</summary>
    private static void AddDeviceFields(StackPanel panel, Device device, PropertyEditContext ctx)
    {
        panel.Children.Add(PanelChrome.FieldLabel("Description"));
        // Each of the three device fields writes all three values. The two it does not edit are
        // read from device when the commit runs.
        panel.Children.Add(ctx.Field("device.description", device.Description, (value, _) =>
            ctx.Run("Edit device details", stack => stack.Execute(new UpdateDeviceDetailsCommand(
                device.Id, value, device.Function, device.Location)))));

        var row = new Grid { Margin = new Thickness(0, 0, 0, 2) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.Children.Add(Column(0, Small(PanelChrome.FieldLabel("Function"))));
        row.Children.Add(Column(2, Small(PanelChrome.FieldLabel("Location"))));
        var fields = new Grid();
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fields.Children.Add(Column(0, Small(ctx.Field("device.function", device.Function, (value, _) =>
            ctx.Run("Edit device details", stack => stack.Execute(new UpdateDeviceDetailsCommand(
                device.Id, device.Description, value, device.Location)))))));
        fields.Children.Add(Column(2, Small(ctx.Field("device.location", device.Location, (value, _) =>
            ctx.Run("Edit device details", stack => stack.Execute(new UpdateDeviceDetailsCommand(
                device.Id, device.Description, device.Function, value)))))));
        panel.Children.Add(row);
        panel.Children.Add(fields);
    }

    /// <summary>The instance attribute overrides, each editable in place — added, renamed, reset, or removed as undoable commands.</summary>
    private static void AddAttributeGrid(
        StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        panel.Children.Add(PanelChrome.SectionHeader("Attributes"));
        // Tag is left out of the grid because the Tag field above owns it. RenameAttribute refuses
        // it for the same reason.
        var keys = instance.AttributeOverrides.Keys.Where(
            key => !string.Equals(key, "Tag", StringComparison.Ordinal)).ToList();
        if (keys.Count == 0)
        {
            // Said rather than silent: an empty grid is easy to mistake for a missing feature.
            panel.Children.Add(PanelChrome.Note("No overrides on this symbol."));
        }

        foreach (var key in keys)
        {
            panel.Children.Add(AttributeRow(instance, key, ctx));
        }

        var add = new Button
        {
            Content = "Add attribute",
            Padding = new Thickness(6, 1, 6, 1),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
        };
        add.Click += (_, _) =>
        {
            // The key is chosen when the button is clicked, so two adds in a row give "Attribute"
            // and then "Attribute2". Focus is asked for after the refresh, because this panel is
            // rebuilt and the new row does not exist yet.
            var key = NextKey(instance);
            ctx.Run("Add " + key, stack => stack.Execute(
                new SetInstanceAttributeCommand(instance.Id, key, "")));
            ctx.FocusAfterRefresh("attr.key." + key);
            ctx.SetStatus("Added attribute " + key + " — edit its name and value.");
        };
        panel.Children.Add(add);
    }

    /// <summary>One attribute row: an editable key that renames on commit (the value follows), an editable value, and a remove button — undoable through the stack.</summary>
    private static UIElement AttributeRow(SymbolInstance instance, string key, PropertyEditContext ctx)
    {
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        row.Children.Add(Column(0, Small<CommitTextBox>(ctx.Field("attr.key." + key, key,
            (value, field) => RenameAttribute(instance, key, value, ctx, field)))));
        row.Children.Add(Column(2, Small<CommitTextBox>(ctx.Field(
            "attr.value." + key, instance.AttributeOverrides[key],
            (value, _) => ctx.Run("Set " + key, stack => stack.Execute(
                new SetInstanceAttributeCommand(instance.Id, key, value)))))));

        var remove = new Button
        {
            Content = "×",
            ToolTip = "Remove " + key,
            Width = 18,
            Margin = new Thickness(4, 0, 0, 6),
            VerticalAlignment = VerticalAlignment.Top,
            Height = 20,
        };
        remove.Click += (_, _) =>
        {
            ctx.Run("Remove " + key, stack => stack.Execute(
                new SetInstanceAttributeCommand(instance.Id, key, null))); // null value — the remove sentinel
            ctx.SetStatus("Removed attribute " + key + ".");
        };
        row.Children.Add(Column(3, remove));
        return row;
    }

    /// <summary>
    /// Records a key rename (command layer, undoable); a blank, reserved ("Tag"), or taken
    /// key is kept back with the reason in the status line.
    /// </summary>
    private static void RenameAttribute(
        SymbolInstance instance, string oldKey, string newKey, PropertyEditContext ctx, CommitTextBox field)
    {
        // The name check is ordinal, so "tag" is allowed as an attribute name and only the exact
        // "Tag" is refused.
        if (newKey.Length == 0 || string.Equals(newKey, "Tag", StringComparison.Ordinal))
        {
            field.Baseline = oldKey;
            ctx.SetStatus("An attribute name cannot be empty or \"Tag\" — the Tag field owns that one.");
            return;
        }

        // A rename onto a key that is already taken would merge two values. It is kept back, and
        // the field goes back to the old key.
        if (instance.AttributeOverrides.ContainsKey(newKey))
        {
            field.Baseline = oldKey;
            ctx.SetStatus("This symbol already has an attribute called " + newKey + ".");
            return;
        }

        ctx.Run("Rename " + oldKey + " to " + newKey, stack => stack.Execute(
            new RenameInstanceAttributeCommand(instance.Id, oldKey, newKey)));
        // After the rename the row's field id changes with the key, so focus is asked for on the
        // new id.
        ctx.FocusAfterRefresh("attr.key." + newKey);
    }

    /// <summary>The next unused Attribute, Attribute2, Attribute3… key for an Add.</summary>
    private static string NextKey(SymbolInstance instance)
    {
        if (!instance.AttributeOverrides.ContainsKey("Attribute"))
        {
            return "Attribute";
        }

        // The numbering starts at 2, so the sequence is Attribute, Attribute2, Attribute3 and so
        // on. A gap is reused: with Attribute and Attribute3 present, the next key is Attribute2.
        for (var index = 2; ; index++)
        {
            var candidate = "Attribute" + index.ToString(CultureInfo.InvariantCulture);
            if (!instance.AttributeOverrides.ContainsKey(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>
    /// The labels block: one row per printed attribute — the key, an editable mm height with
    /// the ladder as choices, and a reset — then one row per hidden label, so nothing on the
    /// symbol is out of reach (03 §Labels, 23.6).
    /// </summary>
    private static void AddLabelsBlock(StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        panel.Children.Add(PanelChrome.SectionHeader("Labels"));
        var context = LabelDrag.ContextFor(ctx.Document);
        var definition = context.ResolveSymbol(instance.SymbolDefId);
        if (definition is null)
        {
            // The layout is empty without the definition — say that rather than listing nothing.
            panel.Children.Add(PanelChrome.Note(
                "This symbol's definition is not embedded in the project, so it draws no labels."));
            return;
        }

        var printed = AttributeTextLayout.For(instance, definition, context);
        var hidden = instance.HiddenLabels;
        if (printed.Count == 0 && hidden.Count == 0)
        {
            panel.Children.Add(PanelChrome.Note("This symbol draws no labels."));
            return;
        }

        foreach (var text in printed)
        {
            // The pin numbers share one row below — a row per pin would bury the heights
            // the block is for.
            if (!SymbolInstanceRenderer.IsPinKey(text.Key))
            {
                panel.Children.Add(LabelRow(instance, definition, text, ctx));
            }
        }

        if (SymbolInstanceRenderer.ShowsPinLabels(definition, instance))
        {
            panel.Children.Add(PinLabelsRow(instance, ctx));
        }

        // Hidden labels are listed in ordinal order, so the rows keep a stable order from one
        // rebuild to the next.
        foreach (var key in hidden.Order(StringComparer.Ordinal))
        {
            panel.Children.Add(HiddenLabelRow(instance, key, ctx));
        }

        panel.Children.Add(PanelChrome.Note(
            "Height is AS 1100 character height in millimetres. Blank — or the symbol's own value — clears the override. " +
            "Labels are moved by dragging them on the sheet; Hide keeps the value but prints nothing here."));
    }

    /// <summary>
    /// The visibility of the terminal pair designations drawn beside the pins (13/14,
    /// A1/A2) — the "Pins" label key.
    /// </summary>
    private static UIElement PinLabelsRow(SymbolInstance instance, PropertyEditContext ctx)
    {
        var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(Cell(0, 0, Small(new TextBlock
        {
            Text = "Pin numbers",
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "The terminal designations beside each pin (13/14, A1/A2…). " +
                      "Drag one on the sheet to move it; double-click it to send it home.",
        })));
        // "Pins" is the label key for all the pin designations together. Hiding it hides them all.
        row.Children.Add(Cell(1, 0, HideButton(instance, "Pins", ctx)));
        return row;
    }

    /// <summary>One hidden label: its key and the one gesture that brings it back.</summary>
    private static UIElement HiddenLabelRow(SymbolInstance instance, string key, PropertyEditContext ctx)
    {
        var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.Children.Add(Cell(0, 0, Small(new TextBlock
        {
            Text = key + " — hidden",
            VerticalAlignment = VerticalAlignment.Center,
            Opacity = 0.6,
        })));
        var show = new Button { Content = "Show", FontSize = 11, Padding = new Thickness(8, 0, 8, 1) };
        show.Click += (_, _) =>
        {
            ctx.Run("Show " + key, stack => stack.Execute(
                new SetLabelHiddenCommand(instance.Id, key, hidden: false)));
            ctx.SetStatus(key + " prints on this symbol again.");
        };
        row.Children.Add(Cell(1, 0, show));
        return row;
    }

    /// <summary>One printed label: its key, the value, the height editor, and the reset.</summary>
    private static UIElement LabelRow(
        SymbolInstance instance, SymbolDefinition definition, AttributeText text, PropertyEditContext ctx)
    {
        var authored = AuthoredHeight(definition, text.Key);
        var row = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(62) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.RowDefinitions.Add(new RowDefinition());
        row.RowDefinitions.Add(new RowDefinition());

        row.Children.Add(Cell(0, 0, Small(new TextBlock
        {
            Text = text.Key,
            VerticalAlignment = VerticalAlignment.Center,
        })));
        row.Children.Add(Cell(1, 0, HeightCombo(instance, text, authored, ctx)));
        row.Children.Add(Cell(2, 0, ResetButton(instance, text.Key, ctx)));
        row.Children.Add(Cell(3, 0, HideButton(instance, text.Key, ctx)));

        var note = Small(PanelChrome.Note(NudgeText(instance, text.Key)));
        note.Margin = new Thickness(0, 1, 0, 0);
        Grid.SetColumnSpan(note, 3);
        row.Children.Add(Cell(0, 1, note));
        return row;
    }

    /// <summary>The label's authored height — the symbol's slot value, or 2.5 mm for an attribute woven in by the schematic.</summary>
    private static double AuthoredHeight(SymbolDefinition definition, string key)
    {
        foreach (var slot in definition.AttributeSlots)
        {
            if (string.Equals(slot.Key, key, StringComparison.Ordinal))
            {
                return slot.HeightMm;
            }
        }

        // A key the definition has no slot for falls back to 2.5 mm. This value must match the
        // height the layout uses for such attributes, or the clear-when-authored test would
        // compare against the wrong number.
        return 2.5;
    }

    /// <summary>
    /// The height editor: an editable combo of the ladder (the AS 1100 hand lettering
    /// heights) that commits on pick, Enter, or leaving the field.
    /// </summary>
    private static ComboBox HeightCombo(
        SymbolInstance instance, AttributeText text, double authored, PropertyEditContext ctx)
    {
        var combo = new ComboBox { IsEditable = true, FontSize = PanelChrome.BodyFontSize, Margin = new Thickness(0, 0, 4, 0),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Character height in mm. The symbol authors this label at " + HeightText(authored) + " mm.",
        };
        AutomationProperties.SetName(combo, $"Label height {text.Key}");
        foreach (var height in HeightLadderMm)
        {
            combo.Items.Add(HeightText(height));
        }

        // The combo starts from the height the layout resolved, which already includes any
        // override.
        var shown = HeightText(text.HeightMm);
        combo.Text = shown;
        var busy = false;
        void Commit(string typed)
        {
            var value = typed.Trim();
            // The guard does two jobs. Writing combo.Text below can raise SelectionChanged or
            // LostFocus, and busy stops that from re-entering Commit. A value equal to the text
            // already shown records nothing, so a pick followed by losing focus records one edit,
            // not two.
            if (busy || string.Equals(value, shown, StringComparison.Ordinal))
            {
                return;
            }

            busy = true;
            try
            {
                if (TryCommitHeight(instance, text.Key, authored, value, ctx))
                {
                    // After a commit, shown is re-read from the instance rather than taken from
                    // the typed text. Typing "3,50", or the authored value itself, then reads back
                    // in canonical form, e.g. "3.5", or as the authored height once the override
                    // is cleared.
                    shown = HeightText(instance.AttributeHeights.TryGetValue(text.Key, out var height)
                        ? height
                        : authored);
                }

                // This runs on rejection too, so a non-numeric entry snaps back to the last
                // accepted height and the combo never shows a value that was not recorded.
                combo.Text = shown;
            }
            finally
            {
                busy = false;
            }
        }

        // A pick from the list arrives before combo.Text updates, so SelectedItem is read first.
        // The fallback to Text covers a selection change with no item selected.
        combo.SelectionChanged += (_, _) => Commit(combo.SelectedItem as string ?? combo.Text);
        combo.LostFocus += (_, _) => Commit(combo.Text);
        combo.KeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter)
            {
                return;
            }

            Commit(combo.Text);
            e.Handled = true;
        };
        return combo;
    }

    /// <summary>Records the committed height — the authored value clears the override (command layer, undoable); blank or non-numeric is kept back with the reason.</summary>
    private static bool TryCommitHeight(
        SymbolInstance instance, string key, double authored, string typed, PropertyEditContext ctx)
    {
        var value = typed.Trim();
        if (value.Length == 0)
        {
            // Blank means "back to authored", not a rejection. It goes through the same path as
            // typing the authored value.
            return ClearHeight(instance, key, authored, ctx);
        }

        if (!TryParseHeight(value, out var height))
        {
            ctx.SetStatus(HeightRejected);
            return false;
        }

        // A typed height equal to the authored one, within 1e-6 mm, clears the override instead of
        // storing a copy. The label then keeps following the symbol's own height if that changes.
        // For example, typing 2.5 against an authored 2.5 removes the override.
        if (Math.Abs(height - authored) < HeightToleranceMm)
        {
            return ClearHeight(instance, key, authored, ctx);
        }

        ctx.Run("Resize label", stack => stack.Execute(
            new SetAttributeHeightCommand(instance.Id, key, height, "Resize label")));
        ctx.SetStatus($"{key} label set to {HeightText(height)} mm — the symbol authors it at {HeightText(authored)} mm.");
        return true;
    }

    /// <summary>Removes the override (command layer, undoable); already authored says so, calmly.</summary>
    private static bool ClearHeight(SymbolInstance instance, string key, double authored, PropertyEditContext ctx)
    {
        // Clearing with no override in place records nothing. The return of false leaves the combo
        // showing what it already showed.
        if (!instance.AttributeHeights.ContainsKey(key))
        {
            ctx.SetStatus(key + " is already at its authored " + HeightText(authored) + " mm.");
            return false;
        }

        ctx.Run("Resize label", stack => stack.Execute(new SetAttributeHeightCommand(instance.Id, key, null, "Resize label")));
        ctx.SetStatus(key + " label back to its authored " + HeightText(authored) + " mm.");
        return true;
    }

    /// <summary>
    /// Hiding one label (03 §Labels) — undoable, the value stays, Show brings it back. The
    /// same gesture as the sheet menu's, here beside the height it lives with.
    /// </summary>
    private static Button HideButton(SymbolInstance instance, string key, PropertyEditContext ctx)
    {
        var button = new Button
        {
            Content = "Hide",
            Padding = new Thickness(6, 0, 6, 0),
            Height = 20,
            Margin = new Thickness(4, 0, 0, 0),
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Stop printing " + key + " on this symbol. The value stays; Show brings it back.",
        };
        AutomationProperties.SetName(button, "Hide label " + key);
        button.Click += (_, _) =>
        {
            ctx.Run("Hide " + key, stack => stack.Execute(
                new SetLabelHiddenCommand(instance.Id, key, hidden: true)));
            ctx.SetStatus(key + " hidden on this symbol — Show in the Labels block brings it back.");
        };
        return button;
    }

    /// <summary>Back to the symbol's own size and position — undoable, skipped when already there.</summary>
    private static Button ResetButton(SymbolInstance instance, string key, PropertyEditContext ctx)
    {
        var button = new Button
        {
            Content = "Reset",
            Padding = new Thickness(6, 0, 6, 0),
            Height = 20,
            FontSize = PanelChrome.BodyFontSize,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = "Put the " + key + " label back to the size and position the symbol authors.",
        };
        AutomationProperties.SetName(button, "Reset label " + key);
        button.Click += (_, _) =>
        {
            // A reset with neither a height nor an offset override in place records nothing. An
            // empty undo entry would otherwise appear.
            if (!instance.AttributeHeights.ContainsKey(key) && !instance.AttributeOffsets.ContainsKey(key))
            {
                ctx.SetStatus(key + " is already the size and in the place the symbol authors.");
                return;
            }

            ctx.Run("Reset label", stack =>
            {
                // Both clears run inside one Run, so the reset undoes as a single step. Clearing a
                // dimension that has no override is left to the command.
                stack.Execute(new SetAttributeHeightCommand(instance.Id, key, null, "Reset label"));
                stack.Execute(new SetAttributeOffsetCommand(instance.Id, key, null, "Reset label"));
            });
            ctx.SetStatus("Reset the " + key + " label — size and position back to the symbol's own.");
        };
        return button;
    }

    /// <summary>The nudge, in mm, of an overridden label — or that it sits where the symbol authors it.</summary>
    private static string NudgeText(SymbolInstance instance, string key)
    {
        return instance.AttributeOffsets.TryGetValue(key, out var nudge)
            ? $"Nudge {Signed(nudge.X)}, {Signed(nudge.Y)} mm"
            : "Nudge —";
    }

    /// <summary>A millimetre, at least one decimal, with an explicit sign.</summary>
    private static string Signed(double value)
        => (value < 0 ? "−" : "+") + Math.Abs(value).ToString("0.0##", CultureInfo.InvariantCulture);

    /// <summary>How a height reads everywhere in the panel — at least one decimal, InvariantCulture.</summary>
    private static string HeightText(double heightMm) => heightMm.ToString("0.0##", CultureInfo.InvariantCulture);

    /// <summary>A typed height, millimetres: a positive double. Invariant culture first, then current, so "3.5" and a comma culture's "3,5" both read.</summary>
    private static bool TryParseHeight(string typed, out double heightMm)
    {
        // Invariant culture is tried first, so "3.5" reads as 3.5 everywhere. The current culture
        // only gets the strings invariant refuses, such as "3,5" under a comma culture. A string
        // both cultures accept takes the invariant reading.
        if (!double.TryParse(typed, NumberStyles.Float, CultureInfo.InvariantCulture, out heightMm) &&
            !double.TryParse(typed, NumberStyles.Float, CultureInfo.CurrentCulture, out heightMm))
        {
            return false;
        }

        // Zero, negatives, NaN and infinities are all rejected here. NumberStyles.Float would
        // otherwise let "NaN" and "Infinity" through.
        return heightMm > 0 && double.IsFinite(heightMm);
    }

    /// <summary>A grid cell at (column, row).</summary>
    private static UIElement Cell(int column, int row, UIElement element)
    {
        Grid.SetColumn(element, column);
        Grid.SetRow(element, row);
        return element;
    }

    /// <summary>A small-text control — the attribute grid's inline rows read one step under the panel's text.</summary>
    private static T Small<T>(T element) where T : Control
    {
        element.FontSize = PanelChrome.BodyFontSize;
        return element;
    }

    /// <summary>A small-text block.</summary>
    private static TextBlock Small(TextBlock element)
    {
        element.FontSize = 10.5;
        return element;
    }

    /// <summary>A grid cell in column 0 or column 2 of a two-column device row.</summary>
    private static UIElement Column(int column, UIElement element)
    {
        Grid.SetColumn(element, column);
        return element;
    }
}
