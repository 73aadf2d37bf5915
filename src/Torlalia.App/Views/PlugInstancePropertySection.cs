using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Torlalia.App.Views.Plugs;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Plugs;

namespace Torlalia.App.Views;

/// <summary>
/// Properties for a plug symbol instance, <c>docs/plugs.md</c> section 6.
///
/// A plug is only itself once a designated pin is bound (<see cref="PlugBinding"/>, PL-3); a
/// standalone plug symbol and a bare stroke component look alike and must not print, and must
/// never be numbered. XC1-5 dissolved a plug's pin designation into its owning plug: the tag and
/// gender now edit the <see cref="Plug"/> itself (<see cref="UpdatePlugCommand"/>), so every
/// pin reference and the plug box follow at once — a plug edit no longer goes through
/// <see cref="SetInstanceAttributeCommand"/>.
///
/// It also declines instances bound to the legacy terminal strip, but unlike a split binding that
/// one is not destructive to remove: it is still honest reference data (PL-3 keeps it for old
/// projects). So it stays editable here too, which is the one place to clear a strip binding left
/// over from before the plug were their own thing. The binding is owned by the Terminal Strip
/// section otherwise, whose designation field it would clobber. Gated in the inspector on
/// <see cref="Matches"/>: the element is a <see cref="SymbolInstance"/> AND a plug at once, so an
/// ordinary graphic symbol keeps the stock editor (XC1-5) while a terminal-strip symbol keeps this one.
/// </summary>
public sealed class PlugInstancePropertySection : IPropertySection
{
    public Type ElementType => typeof(SymbolInstance);

    /// <summary>
    /// The inspector gate (XC1-5): this section fits a symbol that is a plug — bound to a pin, or
    /// still bound to the legacy strip — and the shared section that fits any graphic symbol stays out.
    /// </summary>
    public static bool Matches(ElementBase element, Project project) =>
        element is SymbolInstance instance && PlugSymbols.IsPlug(project, instance);

    public UIElement Build(ElementBase element, PropertyEditContext ctx)
    {
        ArgumentNullException.ThrowIfNull(ctx);
        var instance = (SymbolInstance)element;
        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("Plug"));

        LegacyStripBinding(panel, instance, ctx);
        StaleDeviceTag(panel, instance, ctx);

        PlugBinding? binding = instance.Plug;
        if (binding is not null)
        {
            BuildBound(panel, instance, binding, ctx);
        }
        else
        {
            BuildUnbound(panel, instance, ctx);
        }

        return panel;
    }

    // ---- binding to a pin ----

    // A symbol can be a plug without a binding in more than one way: an instance of the legacy
    // terminal-strip symbol still names a strip terminal (TerminalBinding, PL-3) even after that
    // symbol gave its pins to plugs, and an auto-created strip device keeps its designation. Both
    // are real data, so they are offered here as the one place a stale binding can be released —
    // the strip listing used to do this, and no other command can clear it.

    private static void LegacyStripBinding(StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        TerminalBinding? binding = instance.Terminal;
        if (binding is null)
        {
            return;
        }

        TerminalStrip? strip = ctx.Document.Project.TerminalStrips.FirstOrDefault(candidate => candidate.Id == binding.StripId);
        Terminal? terminal = strip?.Terminals.FirstOrDefault(candidate => candidate.Id == binding.TerminalId);
        // A strip or terminal id that no longer resolves still gets a readable label, so a
        // dangling binding can be released.
        string what = strip is null || terminal is null ? "a strip row that no longer exists" : $"{strip.Tag} : {terminal.Number}";

        panel.Children.Add(PanelChrome.Note(
            $"This plug is still bound to terminal {what}, from before plugs were their own thing. It keeps that designation until you release it and pick a plug pin below."));

        var unbind = new Button
        {
            Content = "Release strip binding",
            Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
            Margin = new Thickness(0, 0, 0, 6),
            ToolTip = "Detach this symbol from the strip row. The row itself stays on the strip.",
        };
        unbind.Click += (_, _) =>
        {
            // A null terminal binding detaches the symbol. The strip row itself is not removed.
            ctx.Run("Unbind terminal", stack => stack.Execute(new AssignInstanceToTerminalCommand(instance.Id, null)));
            ctx.SetStatus($"Released this plug from {what}.");
        };
        panel.Children.Add(unbind);
    }

    /// <summary>
    /// The stale half of XC1-5: this very failure means the symbol's Tag is the plug's print, yet a
    /// pre-plugs save fed that same text in as a device attribute — and the symbol prints that Tag
    /// over the device's own. An auto-created device is named after the plug
    /// tag, so the old text surfaces beside the pin row ("XC1" next to "XC1-2"), wrongly echoing the
    /// plug's own label. Offered only while that state is real: a device behind the symbol, or the
    /// orphaned Tag override itself.
    /// </summary>
    private static void StaleDeviceTag(StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        Project project = ctx.Document.Project;
        Device? attributedDevice = instance.DeviceId is { } id ? project.FindDevice(id) : null;
        bool hasOverride = instance.AttributeOverrides.TryGetValue("Tag", out string? overrideTag) && !string.IsNullOrWhiteSpace(overrideTag);
        // The note appears when a device is linked, when the link points at a device that no
        // longer exists, or when a non-blank Tag override is stored. A whitespace-only override
        // alone does not count.
        if (attributedDevice is null && instance.DeviceId is null && !hasOverride)
        {
            return;
        }

        // The linked device's tag takes priority over the override. "a deleted device" is shown
        // only when the link is dangling and there is no override.
        string stale = attributedDevice?.Tag ?? overrideTag ?? "a deleted device";
        panel.Children.Add(PanelChrome.Note(
            $"This graphic still carries the device tag \"{stale}\" from before plugs stopped being devices — " +
            "that is what prints beside it. A plug's name comes from its binding (XC1-5)."));

        var clear = new Button
        {
            Content = "Clear device tag",
            Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
            Margin = new Thickness(0, 0, 0, 6),
            ToolTip = "Unlink the auto-created device and drop the stored tag text. Undoable.",
        };
        clear.Click += (_, _) =>
        {
            ctx.Run("Clear device tag", stack =>
            {
                // Order matters: the unlink sweep only cleans up a device whose last instance is at
                // hand, so drop the binding first — then the orphan (if we just made it one) follows.
                DeviceId? priorDevice = instance.DeviceId;
                if (priorDevice is { } linked)
                {
                    stack.Execute(new AssignInstanceToDeviceCommand(instance.Id, null, null));
                }
                if (hasOverride)
                {
                    stack.Execute(new SetInstanceAttributeCommand(instance.Id, "Tag", null));
                }
                // priorDevice is read before the unlink because instance.DeviceId is null
                // afterwards.
                if (priorDevice is { } freed &&
                    project.FindDevice(freed) is not null &&
                    !project.InstancesOf(freed).Any())
                {
                    stack.Execute(new RemoveDeviceCommand(freed));
                }
            });
            ctx.SetStatus($"Cleared \"{stale}\" from this graphic — bind a plug pin to name it.");
        };
        panel.Children.Add(clear);
    }

    private static void BuildUnbound(StackPanel panel, SymbolInstance instance, PropertyEditContext ctx)
    {
        Project project = ctx.Document.Project;
        IReadOnlyList<Plug> plugs = project.Plugs;

        panel.Children.Add(PanelChrome.Note("Not on a plug yet — nothing is stored until you press Bind."));
        panel.Children.Add(PanelChrome.FieldLabel("Bind to"));
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        foreach (Plug plug in plugs)
        {
            combo.Items.Add(PlugFields.Summary(project, plug));
        }
        int newPlugIndex = combo.Items.Add("<New plug…>");
        // With no plugs, the only entry is "<New plug…>" at index 0, so the create fields are
        // shown from the start.
        combo.SelectedIndex = plugs.Count > 0 ? 0 : newPlugIndex;
        panel.Children.Add(combo);

        // Which designated pin the symbol's face is — only meaningful against an existing plug,
        // since a new plug is born with its pins and picking one explicitly is refusable only at
        // Bind time.
        TextBlock pinLabel = PanelChrome.FieldLabel("Pin");
        var pinCombo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(pinCombo, "Pin to bind");
        panel.Children.Add(pinLabel);
        panel.Children.Add(pinCombo);

        // A free tag for the create-on-bind path; ignored when an existing plug is selected.
        string freshTag = PlugFields.SuggestPlugTag(project);
        TextBlock tagLabel = PanelChrome.FieldLabel("New plug tag");
        var tagBox = new TextBox { Text = freshTag, Padding = new Thickness(2, 1, 2, 1), Margin = new Thickness(0, 0, 0, 6) };
        TextBlock pinsLabel = PanelChrome.FieldLabel("Pins");
        var pinsBox = new TextBox { Text = PlugFields.DefaultPinCount.ToString(CultureInfo.InvariantCulture), Padding = new Thickness(2, 1, 2, 1), Margin = new Thickness(0, 0, 0, 6) };
        TextBlock genderLabel = PanelChrome.FieldLabel("Gender");
        var genderCombo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        foreach (PlugGender gender in PlugFields.Genders)
        {
            genderCombo.Items.Add(PlugFields.LabelOf(gender));
        }
        genderCombo.SelectedIndex = 0;
        panel.Children.Add(tagLabel);
        panel.Children.Add(tagBox);
        panel.Children.Add(pinsLabel);
        panel.Children.Add(pinsBox);
        panel.Children.Add(genderLabel);
        panel.Children.Add(genderCombo);

        var bind = new Button
        {
            Content = "Bind to next free pin",
            Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
        };

        void RefreshShape()
        {
            bool creating = combo.SelectedIndex == newPlugIndex;
            Visibility newPlugOnly = creating ? Visibility.Visible : Visibility.Collapsed;
            tagLabel.Visibility = newPlugOnly;
            tagBox.Visibility = newPlugOnly;
            pinsLabel.Visibility = newPlugOnly;
            pinsBox.Visibility = newPlugOnly;
            genderLabel.Visibility = newPlugOnly;
            genderCombo.Visibility = newPlugOnly;
            pinLabel.Visibility = creating ? Visibility.Collapsed : Visibility.Visible;
            pinCombo.Visibility = pinLabel.Visibility;
            RefreshPinChoices();
        }

        // Rebuilt whenever the plug under binding changes, with the pins already taken marked
        // "(in use)" — the in-use marking of docs/plugs.md §6.
        void RefreshPinChoices()
        {
            pinCombo.Items.Clear();
            pinCombo.Items.Add("Next free");
            // The "<New plug…>" entry sits after every plug, so its index equals plugs.Count. Only
            // indices below that map to a plug whose pins can be listed.
            if (combo.SelectedIndex >= 0 && combo.SelectedIndex < plugs.Count)
            {
                Plug plug = plugs[combo.SelectedIndex];
                IReadOnlySet<int> taken = PlugFields.BoundPins(project, plug.Id);
                for (var pin = 1; pin <= plug.PinCount; pin++)
                {
                    var label = pin.ToString(CultureInfo.InvariantCulture);
                    pinCombo.Items.Add(taken.Contains(pin) ? $"{label} (in use)" : label);
                }
            }
            pinCombo.SelectedIndex = 0;
        }

        // The explicit pin, or null for the lowest free one.
        int? PickedPin() => pinCombo.SelectedIndex <= 0 ? null : pinCombo.SelectedIndex;

        void RefreshButton()
        {
            int? pin = PickedPin();
            bind.Content = pin is int p ? $"Bind to pin {p}" : "Bind to next free pin";
        }

        // The visibility and pin list must be set once before the handlers are attached, or the
        // panel would first appear with every field visible and an empty pin combo.
        RefreshShape();
        combo.SelectionChanged += (_, _) => { RefreshShape(); RefreshButton(); };
        pinCombo.SelectionChanged += (_, _) => RefreshButton();
        // Math.Max guards against a cleared gender selection (-1), which falls back to the first
        // gender instead of indexing out of range.
        bind.Click += (_, _) => Bind(instance, ctx, combo.SelectedIndex, newPlugIndex,
            tagBox.Text, pinsBox.Text, PlugFields.Genders[Math.Max(0, genderCombo.SelectedIndex)], PickedPin());

        // Shared edit idiom (XC1-6): committed on Enter, and an Escape steps the field back to the
        // shown value before it loses focus. For the new-plug fields that shown value is just the
        // default the box was born with, so Escape restores the true default; for an existing plug the
        // bind happens in the combo, not the box, so the box carries nothing committed to restore.
        void WireEnter(TextBox box, string restore)
        {
            box.KeyDown += (_, e) =>
            {
                if (e.Key == System.Windows.Input.Key.Enter)
                {
                    // Enter runs the same Bind as the button, with the current combo selections,
                    // so both paths act the same way.
                    Bind(instance, ctx, combo.SelectedIndex, newPlugIndex,
                        tagBox.Text, pinsBox.Text, PlugFields.Genders[Math.Max(0, genderCombo.SelectedIndex)], PickedPin());
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.Escape)
                {
                    box.Text = restore;
                    box.CaretIndex = box.Text.Length;
                    e.Handled = true;
                }
            };
        }
        WireEnter(tagBox, freshTag);
        WireEnter(pinsBox, PlugFields.DefaultPinCount.ToString(CultureInfo.InvariantCulture));

        panel.Children.Add(bind);
        panel.Children.Add(PanelChrome.Note("Next free takes the plug's lowest unused pin; picking a numbered pin binds exactly there. An in-use pin is how the plug and socket halves share one pin."));
    }

    /// <summary>
    /// One Run for every bind authoring path: the create branch when the typed tag names no
    /// existing plug (a plug that already carries the tag is bound instead), the pick branch when
    /// an existing plug is selected; deterministic, no prompt.
    /// </summary>
    /// <param name="explicitPin">
    /// The pin picked in the pin combo (<c>docs/plugs.md</c> section 6), bound exactly as picked.
    /// Null is "Next free" — the lowest unused pin.
    /// </param>
    private static void Bind(SymbolInstance instance, PropertyEditContext ctx,
        int selectedIndex, int newPlugIndex, string typedTag, string typedPins, PlugGender gender, int? explicitPin = null)
    {
        Project project = ctx.Document.Project;
        bool creatingNew = selectedIndex == newPlugIndex;
        Plug? target = null;
        string tag = typedTag.Trim();
        var pinCount = 0;
        if (creatingNew)
        {
            if (tag.Length == 0)
            {
                ctx.SetStatus("Type a tag for the new plug, e.g. XC1.");
                return;
            }
            // A typed tag that matches an existing plug, ignoring case, binds to that plug instead
            // of creating a duplicate. The pin count is then never parsed, so an invalid count
            // typed with a known tag is not an error.
            target = project.Plugs.FirstOrDefault(p => string.Equals(p.Tag, tag, StringComparison.OrdinalIgnoreCase));
            if (target is null && !PlugFields.TryParsePinCount(typedPins, out pinCount))
            {
                ctx.SetStatus("Pin count must be a whole number of 1 or more.");
                return;
            }
        }
        else if (selectedIndex >= 0 && selectedIndex < project.Plugs.Count)
        {
            target = project.Plugs[selectedIndex];
        }
        else
        {
            ctx.SetStatus("Pick a plug to bind this symbol to.");
            return;
        }

        // An automatic pick on a plug with no free pin is refused up front; an explicit pick is
        // honoured as made — the plug and its socket may share a pin on purpose.
        if (explicitPin is null && target is not null &&
            PlugFields.NextFreePin(project, target) is null)
        {
            ctx.SetStatus($"All {PlugFields.Pins(target.PinCount)} of {target.Tag} are bound — raise its pin " +
                          "count in Project ▸ Plugs, or free one.");
            return;
        }

        // existed has to be captured before the Run, because target is never reassigned and the
        // status text must tell a created plug from a matched one.
        bool existed = target is not null;
        string tagForStatus = target?.Tag ?? tag;

        // One step on a stack the engine unwinds atomically: on the create branch the add and the
        // bind are a single undo, exactly as the new-device row binds in one Run. A rejected pick
        // fails the whole Run instead of stranding a plug declared on no page.
        var pin = 0;
        ctx.Run($"Bind plug pin to {tagForStatus}", stack =>
        {
            // target is null only on the create branch when no plug already carries the typed tag.
            // In that case the plug is added inside the same Run, so add and bind undo as one
            // step.
            Plug plug = target;
            if (plug is null)
            {
                var add = new AddPlugCommand(tag, pinCount, gender);
                stack.Execute(add);
                plug = project.FindPlug(add.PlugId)!;
            }
            // An explicit pick is taken as given, even if another instance holds it or it lies
            // past the count. Only the automatic path falls back to 0, which the next check turns
            // into a refusal.
            pin = explicitPin ?? PlugFields.NextFreePin(project, plug) ?? 0;
            if (pin == 0)
            {
                throw new InvalidOperationException($"{plug.Tag} has no free pin.");
            }
            stack.Execute(new AssignInstanceToPlugCommand(instance.Id, new PlugBinding(plug.Id, pin)));
        });
        // pin is still 0 only if the Run threw before assigning a pin. A successful bind always
        // leaves pin at 1 or more, so no success status goes out after a refused step.
        if (pin == 0)
        {
            return; // the refusal message is already on the status line
        }

        ctx.SetStatus(creatingNew && !existed ? $"Created plug {tagForStatus} and bound this symbol to {tagForStatus}-{pin}." :
            $"Bound this symbol to {tagForStatus}-{pin}.");
    }

    // ---- a bound plug ----

    private static void BuildBound(StackPanel panel, SymbolInstance instance, PlugBinding binding, PropertyEditContext ctx)
    {
        Project project = ctx.Document.Project;
        Plug? plug = project.FindPlug(binding.PlugId);
        // A dangling plug id still gets an Unbind button, so the binding can be removed without
        // the plug.
        if (plug is null)
        {
            // The binding outlived its plug — only an undo of the deletion gets back, but the
            // escape is still present, so the file never trips PL-8.
            panel.Children.Add(PanelChrome.Note("This symbol is bound to a plug that no longer exists. Undo the deletion, or unbind it."));
            panel.Children.Add(UnbindButton(instance, ctx, "the deleted plug"));
            return;
        }

        panel.Children.Add(PanelChrome.ReadOnlyBox(plug.DesignationOf(binding.Pin)));

        // A binding can name a pin past the current count, for example after the pin count was
        // lowered. It is reported instead of refused here.
        bool beyondCount = binding.Pin > plug.PinCount;
        panel.Children.Add(PanelChrome.Note(beyondCount
            ? $"Pin {binding.Pin} is beyond {plug.Tag}'s {PlugFields.Pins(plug.PinCount)} — rebind it or raise the pin count."
            : $"Pin {binding.Pin} of {plug.PinCount} on {plug.Tag}."));

        // XC1-5: the tag, gender and pin count are the plug's own now — one home, every pin
        // reference follows at once.
        panel.Children.Add(PanelChrome.FieldLabel("Tag"));
        panel.Children.Add(ctx.Field("plug.tag", plug.Tag, (value, box) =>
            CommitPlugTag(instance, plug, value, box, ctx)));

        panel.Children.Add(PanelChrome.FieldLabel("Pin"));
        panel.Children.Add(PinCombo(instance, binding, plug, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Gender"));
        panel.Children.Add(GenderCombo(plug, ctx));

        panel.Children.Add(PanelChrome.FieldLabel("Pins"));
        // A count that fails to parse resets the field's baseline to the stored count, so the box
        // reverts rather than keeping the rejected text. Tag and gender are passed unchanged
        // because UpdatePlugCommand takes the whole plug state.
        panel.Children.Add(ctx.Field("plug.pins", plug.PinCount.ToString(CultureInfo.InvariantCulture), (value, box) =>
        {
            if (!PlugFields.TryParsePinCount(value, out int count))
            {
                box.Baseline = plug.PinCount.ToString(CultureInfo.InvariantCulture);
                ctx.SetStatus("Pin count must be a whole number of 1 or more.");
                return;
            }
            ctx.Run($"Edit plug {plug.Tag}", stack => stack.Execute(new UpdatePlugCommand(plug.Id, plug.Tag, plug.Gender, count)));
        }));

        panel.Children.Add(PanelChrome.Note(
            $"Tag, gender and pin count are {plug.Tag}'s own settings — they apply everywhere it is " +
            "drawn. Typing another plug's tag moves this symbol onto that plug instead."));

        panel.Children.Add(UnbindButton(instance, ctx, plug.DesignationOf(binding.Pin)));
    }

    /// <summary>
    /// The Tag field's in-place plug rename: a fresh tag renames the plug everywhere at once
    /// (<see cref="UpdatePlugCommand"/>), while a tag another plug already owns moves this symbol
    /// onto that plug — onto its next free pin, never stacked (PL-9) — leaving the plug itself
    /// untouched. An empty tag only restores the field.
    /// </summary>
    private static void CommitPlugTag(SymbolInstance instance, Plug plug, string typed, CommitTextBox box, PropertyEditContext ctx)
    {
        Project project = ctx.Document.Project;
        // Only an empty string is refused here. Whether surrounding whitespace is trimmed before
        // this call depends on the field, since nothing here trims it.
        if (typed.Length == 0)
        {
            box.Baseline = plug.Tag;
            ctx.SetStatus($"A plug needs a tag — kept {plug.Tag}.");
            return;
        }

        // Comparison ignores case, so retyping this plug's own tag with different casing is a
        // rename, not a move.
        Plug? other = project.Plugs.FirstOrDefault(candidate =>
            candidate.Id != plug.Id && string.Equals(candidate.Tag, typed, StringComparison.OrdinalIgnoreCase));

        if (other is null)
        {
            ctx.Run($"Rename plug {plug.Tag}", stack =>
                stack.Execute(new UpdatePlugCommand(plug.Id, typed, plug.Gender, plug.PinCount)));
            ctx.SetStatus($"Renamed to {typed} — every {typed} pin reference follows.");
            return;
        }

        // A tag that already names a plug is an explicit move request:
        // onto another plug's FREE pin, never a stacked one — free pins may be shared between a
        // plug and its socket, but stacking two symbols onto one pin stays forbidden (PL-9). When
        // that plug has no room, this symbol stays exactly where it is.
        if (PlugFields.NextFreePin(project, other) is not { } pin)
        {
            box.Baseline = plug.Tag;
            ctx.SetStatus($"All {PlugFields.Pins(other.PinCount)} of {other.Tag} are bound — raise its pin count " +
                          "first, or rename this plug to something unused.");
            return;
        }
        ctx.Run($"Move to {other.Tag}", stack =>
            stack.Execute(new AssignInstanceToPlugCommand(instance.Id, new PlugBinding(other.Id, pin))));
        ctx.SetStatus($"Moved this symbol to {other.DesignationOf(pin)} — {plug.Tag} itself is unchanged.");
    }

    // The pin this symbol's face is: a combo listing the plug's designated
    // pins with the ones another instance already holds marked `(in use)` (BoundPins), followed by
    // any pins past the count up to the bound one, marked `(beyond count)`. Picking a pin reassigns the binding; picking
    // the pin already held is a quiet no-op, never a recorded edit.
    private static ComboBox PinCombo(SymbolInstance instance, PlugBinding binding, Plug plug, PropertyEditContext ctx)
    {
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(combo, "Plug pin");
        // This instance is excluded from the taken set, so its own pin does not show as "(in
        // use)".
        IReadOnlySet<int> taken = PlugFields.BoundPins(ctx.Document.Project, plug.Id, instance.Id);
        var pins = new List<int>();
        // The range goes up to the bound pin even past PinCount, so the current selection always
        // has an entry. For example, PinCount 4 with pin 6 lists 1–6, and 5–6 are marked beyond
        // count.
        for (var pin = 1; pin <= Math.Max(plug.PinCount, binding.Pin); pin++)
        {
            pins.Add(pin);
            string label = pin.ToString(CultureInfo.InvariantCulture);
            if (pin > plug.PinCount)
            {
                label += " (beyond count)";
            }
            else if (taken.Contains(pin))
            {
                label += " (in use)";
            }
            combo.Items.Add(label);
            if (pin == binding.Pin)
            {
                combo.SelectedIndex = combo.Items.Count - 1;
            }
        }

        combo.SelectionChanged += (_, _) =>
        {
            int index = combo.SelectedIndex;
            // Setting SelectedIndex while building happens before this handler is attached, and
            // reselecting the held pin returns early, so neither records an edit.
            if (index < 0 || index >= pins.Count || pins[index] == binding.Pin)
            {
                return;
            }
            ctx.Run("Assign plug pin", stack =>
                stack.Execute(new AssignInstanceToPlugCommand(instance.Id, new PlugBinding(plug.Id, pins[index]))));
        };
        return combo;
    }

    // The plug's own gender (XC1-5): picking another one edits the plug itself, so every pin
    // reference follows; picking the current gender is a quiet no-op.
    private static ComboBox GenderCombo(Plug plug, PropertyEditContext ctx)
    {
        var combo = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        AutomationProperties.SetName(combo, "Plug gender");
        foreach (PlugGender gender in PlugFields.Genders)
        {
            combo.Items.Add(PlugFields.LabelOf(gender));
            if (gender == plug.Gender)
            {
                combo.SelectedIndex = combo.Items.Count - 1;
            }
        }
        combo.SelectionChanged += (_, _) =>
        {
            int index = combo.SelectedIndex;
            // Picking the current gender returns without an edit, and so does a cleared selection.
            if (index < 0 || index >= PlugFields.Genders.Count || PlugFields.Genders[index] == plug.Gender)
            {
                return;
            }
            ctx.Run($"Edit plug {plug.Tag}",
                stack => stack.Execute(new UpdatePlugCommand(plug.Id, plug.Tag, PlugFields.Genders[index], plug.PinCount)));
        };
        return combo;
    }

    private static Button UnbindButton(SymbolInstance instance, PropertyEditContext ctx, string what)
    {
        var unbind = new Button
        {
            Content = "Unbind",
            Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
            ToolTip = "Detach this symbol from its plug pin. The plug itself stays in the project.",
        };
        unbind.Click += (_, _) =>
        {
            // A null plug binding detaches the symbol. The plug stays in the project.
            ctx.Run("Unbind plug pin", stack => stack.Execute(new AssignInstanceToPlugCommand(instance.Id, null)));
            ctx.SetStatus($"Unbound this symbol from {what}.");
        };
        return unbind;
    }
}
