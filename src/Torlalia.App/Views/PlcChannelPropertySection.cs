/*
 * Builds the property panel for a selected symbol instance. Symbols not bound to a PLC channel go
 * to the generic section; bound ones get one of three layouts: bound, dangling or unbound. The
 * device and channel pickers share local state through closures. Refilling the channel list clears
 * and resets its selection, and a `filling` flag stops those resets from binding anything. Every
 * edit, whether binding, unbinding or changing a description, goes through `ctx.Run` as a single
 * command on the undo stack.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Torlalia.App.Views.Plc;
using Torlalia.Core;
using Torlalia.Core.Commands;
using Torlalia.Core.Commands.Edits;
using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Engine.Devices;
using Torlalia.Engine.Plc;

namespace Torlalia.App.Views;

/// <summary>
/// The property panel for a symbol bound to a PLC channel.
/// </summary>
/// <remarks>
/// This panel exists because <see cref="SymbolInstancePropertySection"/> writes every text slot of the
/// symbol, and a generated address written by hand is one silent edit away from a checker finding. So
/// a channel-bound symbol gets an address that is READ-ONLY: the channel owns it, and it is generated in
/// the PLC Configurator. Any other symbol falls through to the generic section.
///
/// The pickers fill in a channel that already exists on a project device. Bind and unbind are single
/// <c>AssignInstanceToDeviceCommand</c> steps.
/// </remarks>
public sealed class PlcChannelPropertySection : IPropertySection
{
    /// <summary>
    /// The fallback section used for any element that does not match; one is held per panel
    /// instance and reused across builds.
    /// </summary>
    private readonly SymbolInstancePropertySection _generic = new();

    /// <summary>
    /// The section claims every SymbolInstance, so Build has to cope with symbols that are not on a
    /// channel, which is why it can fall back to the generic section.
    /// </summary>
    public Type ElementType => typeof(SymbolInstance);

    /// <summary>True when <paramref name="element"/> is a symbol bound to one of <paramref name="project"/>'s channels.</summary>
    public static bool Matches(ElementBase? element, Project project)
        => element is SymbolInstance s && PlcChannels.IsChannelPoint(project, s);

    public UIElement? Build(ElementBase element, PropertyEditContext ctx)
    {
        // Only ctx is checked here; a null element simply fails Matches and goes to the generic
        // section.
        ArgumentNullException.ThrowIfNull(ctx);
        var project = ctx.Document.Project;
        if (!Matches(element, project))
        {
            return _generic.Build(element, ctx);
        }

        var instance = (SymbolInstance)element;
        // A missing DeviceId, or one the project cannot find, leaves device null.
        var device = instance.DeviceId is { } deviceId ? project.FindDevice(deviceId) : null;
        var slot = InstanceFunction.SlotOf(project, instance);

        var panel = new StackPanel();
        panel.Children.Add(PanelChrome.SectionHeader("PLC channel"));

        // State choice: device and slot both resolved gives the bound view. A found device whose
        // FunctionSlotId names a slot that no longer resolves gives the dangling view. Everything
        // else is unbound, including a resolved slot with no device.
        if (device is not null && slot is not null)
        {
            BuildBound(panel, instance, device, slot, ctx);
        }
        else if (device is not null && instance.FunctionSlotId is not null)
        {
            BuildDangling(panel, instance, device, ctx);
        }
        else
        {
            // The device, possibly null, is passed on so the pickers can preselect the device the
            // symbol is already linked to.
            BuildUnbound(panel, instance, linked: device, ctx);
        }

        return panel;
    }

    // --- States ------------------------------------------------------------------------

    private static void BuildUnbound(StackPanel panel, SymbolInstance instance, Device? linked, PropertyEditContext ctx)
    {
        panel.Children.Add(PanelChrome.Note(linked is null
            ? "Not on a channel yet."
            : $"Linked to {linked.Tag}, but to none of its channels — pick one below."));

        // With no PLC device there is nothing to pick, so the note about what picking does is left
        // out.
        if (!AddPickers(panel, instance, preselect: linked, currentSlotId: null, ctx))
        {
            return;
        }

        panel.Children.Add(PanelChrome.Note(
            "Picking a channel binds this graphic to it — one undo step. The address and description "
            + "then come from the channel, so re-applying a pattern moves this symbol's text with it."));
    }

    /// <summary>
    /// Adds the device and channel pickers.
    /// </summary>
    /// <returns><c>false</c> when the project has no channel to offer; the explanation is already in the panel.</returns>
    private static bool AddPickers(
        StackPanel panel,
        SymbolInstance instance,
        Device? preselect,
        string? currentSlotId,
        PropertyEditContext ctx)
    {
        var project = ctx.Document.Project;
        var devices = PlcChannels.DevicesOf(project);
        if (devices.Count == 0)
        {
            panel.Children.Add(PanelChrome.Note(
                "No PLC device in this project yet. Project ▸ PLC Configurator builds one from a rack of "
                + "modules and addresses every channel from the project's pattern table."));
            return false;
        }

        panel.Children.Add(PanelChrome.FieldLabel("PLC device"));
        var devicePicker = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        foreach (var device in devices)
        {
            devicePicker.Items.Add(new DeviceItem(device,
                $"{device.Tag} — {Channels(PlcChannels.ChannelsOf(device).Count)}"));
            // The preselected device is matched by Id, not by reference, and selected at the index
            // just added. The SelectionChanged handlers are not attached yet, so this does not
            // trigger a fill.
            if (preselect is not null && device.Id == preselect.Id)
            {
                devicePicker.SelectedIndex = devicePicker.Items.Count - 1;
            }
        }
        // When there is no preselect, or it is not among the devices, the first device is selected
        // so the channel list always has a device to fill from.
        if (devicePicker.SelectedIndex < 0)
        {
            devicePicker.SelectedIndex = 0;
        }
        panel.Children.Add(devicePicker);

        panel.Children.Add(PanelChrome.FieldLabel("Channel"));
        var channelPicker = new ComboBox { Margin = new Thickness(0, 0, 0, 6), FontSize = PanelChrome.BodyFontSize };
        panel.Children.Add(channelPicker);

        // The note starts empty and collapsed; FillChannels sets its text and visibility each time
        // it runs.
        var channelNote = PanelChrome.Note("");
        channelNote.Visibility = Visibility.Collapsed;
        panel.Children.Add(channelNote);

        AutomationProperties.SetName(devicePicker, "PLC device");
        AutomationProperties.SetName(channelPicker, "Channel");

        // What the symbol on screen draws, so the dropdown can be narrowed to those channels and can
        // tell the ones a graphic is already drawn for.
        var wantedKinds = PlcChannels.WantedKinds(project, instance);

        // Clearing the items and resetting SelectedIndex both raise SelectionChanged on the
        // channel picker. BindSelection returns early while this flag is set, so a refill never
        // binds the symbol.
        bool filling = false;

        void FillChannels()
        {
            filling = true;
            channelPicker.Items.Clear();
            var skippedForKind = 0;
            if (devicePicker.SelectedItem is DeviceItem item)
            {
                foreach (var slot in PlcChannels.ChannelsOf(item.Device))
                {
                    // An empty wantedKinds list means no filtering. The kind match ignores case,
                    // so with wanted {"DI"} a slot of kind "di" is listed and an "AO" slot is
                    // skipped and counted.
                    if (wantedKinds.Count > 0 && !wantedKinds.Contains(slot.PlcKind, StringComparer.OrdinalIgnoreCase))
                    {
                        skippedForKind++;
                        continue;
                    }
                    // This instance's id is passed in, and any non-zero count from GraphicsOn
                    // marks the channel "(in use)" without hiding it.
                    var used = PlcChannels.GraphicsOn(project, item.Device.Id, slot.Id, instance.Id);
                    channelPicker.Items.Add(new ChannelItem(slot,
                        used == 0 ? PlcChannels.ChannelText(slot) : $"{PlcChannels.ChannelText(slot)}    (in use)"));
                }
            }

            // Which note appears depends on why the list is empty. A device with 8 channels, none
            // of the kind this symbol draws, gives skippedForKind 8 and the "other kinds" message.
            // A device with no channels at all gives the add-a-module message.
            channelNote.Text = channelPicker.Items.Count > 0
                ? ""
                : skippedForKind > 0
                    ? $"That device has no {string.Join("/", wantedKinds)} channels — this symbol "
                      + $"draws a {string.Join("/", wantedKinds)} point, and the device's {Channels(skippedForKind)} are other kinds. Add the right module in "
                      + "Project ▸ PLC Configurator."
                    : "That device has no channels — add a module to it in Project ▸ PLC Configurator.";
            channelNote.Visibility = channelNote.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            // No channel is preselected after a refill, so changing the device never binds on its
            // own; the user has to pick a channel.
            channelPicker.SelectedIndex = -1;
            filling = false;
        }

        void BindSelection()
        {
            // Nothing happens during a refill or when either picker has no selection.
            if (filling || devicePicker.SelectedItem is not DeviceItem item || channelPicker.SelectedItem is not ChannelItem pick)
            {
                return;
            }
            // This no-op applies only when both the device and the channel equal the current
            // binding. In the unbound view currentSlotId is null, so any pick binds.
            if (preselect is not null && item.Device.Id == preselect.Id
                && pick.Slot.Id == currentSlotId)
            {
                return; // Re-selecting the channel already bound changes nothing.
            }
            Bind(instance, item.Device, pick.Slot, ctx);
        }

        // Changing the device only refills the channel list; binding happens only on a channel
        // pick.
        devicePicker.SelectionChanged += (_, _) => FillChannels();
        channelPicker.SelectionChanged += (_, _) => BindSelection();
        FillChannels();
        return true;
    }

    private static void Bind(SymbolInstance instance, Device device, FunctionSlot slot, PropertyEditContext ctx)
    {
        // The count is taken before the command runs, so it reflects the graphics already on that
        // channel and feeds the warning in the status text.
        var graphics = PlcChannels.GraphicsOn(ctx.Document.Project, device.Id, slot.Id, instance.Id);
        ctx.Run($"Bind to {device.Tag} {slot.Label}", stack =>
            stack.Execute(new AssignInstanceToDeviceCommand(instance.Id, device.Id, slot.Id)));
        ctx.SetStatus(graphics == 0
            ? $"Bound this symbol to {device.Tag} : {Address(slot)}."
            : $"Bound this symbol to {device.Tag} : {Address(slot)} — "
              + $"that channel already has {Graphics(graphics)}. Legal for a split module across sheets; "
              + "check it is what you meant.");
    }

    private static void BuildBound(StackPanel panel, SymbolInstance instance, Device device, FunctionSlot slot, PropertyEditContext ctx)
    {
        panel.Children.Add(PanelChrome.ReadOnlyBox($"{device.Tag} : {Address(slot)}"));
        panel.Children.Add(PanelChrome.Note(Where(slot)));

        var graphics = PlcChannels.GraphicsOn(ctx.Document.Project, device.Id, slot.Id, instance.Id);
        if (graphics > 0)
        {
            panel.Children.Add(Warning(
                $"This channel is also drawn by {Graphics(graphics)} in this project. Legal for a split "
                + "module (FR-24); a duplicate otherwise, and Check Project reports it."));
        }

        // The description is the channel's, written once here; every graphic shows it (FR-22).
        panel.Children.Add(PanelChrome.FieldLabel("Description"));
        // The edit goes through UpdateDeviceSlotCommand on the device's slot and passes slot.Label
        // unchanged, so only the description changes, and it changes for every graphic on the
        // channel.
        panel.Children.Add(ctx.Field("plc.description", slot.Description, (value, _) =>
        {
            ctx.Run("Edit channel description", stack => stack.Execute(new UpdateDeviceSlotCommand(
                device.Id, slot.Id, slot.Label, value)));
        }));
        panel.Children.Add(PanelChrome.Note(
            "The signal description belongs to the CHANNEL, not to this graphic: every symbol drawn for this channel "
            + "shows it, and the I/O schedule prints it whether one is drawn or not. The address is generated in "
            + "Project ▸ PLC Configurator."));

        panel.Children.Add(PanelChrome.Rule());
        panel.Children.Add(PanelChrome.FieldLabel("Move to another channel"));
        // Passing the bound device and slot id means that picking the current channel again does
        // nothing, while any other pick rebinds.
        AddPickers(panel, instance, device, slot.Id, ctx);

        panel.Children.Add(UnbindButton(instance, ctx, $"{device.Tag} : {Address(slot)}"));
    }

    private static void BuildDangling(StackPanel panel, SymbolInstance instance, Device device, PropertyEditContext ctx)
    {
        panel.Children.Add(Warning(
            $"This symbol names channel \"{instance.FunctionSlotId}\" of {device.Tag}, which that device "
            + "no longer has. Undo whatever removed it, or unbind and pick a channel again."));
        // The slot no longer resolves, so the label uses the raw FunctionSlotId the symbol still
        // carries.
        panel.Children.Add(UnbindButton(instance, ctx, $"{device.Tag} : {instance.FunctionSlotId}"));
    }

    private static Button UnbindButton(SymbolInstance instance, PropertyEditContext ctx, string what)
    {
        var button = new Button
        {
            Content = "Unbind",
            Padding = new Thickness(6, 2, 6, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = PanelChrome.BodyFontSize,
            ToolTip = "Detach this symbol from its channel. The channel itself stays on the device.",
        };
        button.Click += (_, _) =>
        {
            // Unbinding passes null for both the device and the slot in one command; the channel
            // itself is left untouched.
            ctx.Run("Unbind channel", stack => stack.Execute(new AssignInstanceToDeviceCommand(instance.Id, null, null)));
            ctx.SetStatus($"Unbound this symbol from {what}.");
        };
        return button;
    }

    // --- Text ----------------------------------------------------------------------------

    /// <summary>
    /// The channel's address, or its id marked as having none when no address is recorded.
    /// </summary>
    private static string Address(FunctionSlot slot)
        => string.IsNullOrWhiteSpace(slot.Label) ? $"({slot.Id}, no address)" : slot.Label;

    private static string Where(FunctionSlot slot)
    {
        var kind = string.IsNullOrWhiteSpace(slot.PlcKind) ? "no address kind recorded" : slot.PlcKind;
        // Ids that PlcChannelId can split into a rack slot and a point are shown as such. Any
        // other id is reported as hand-numbered, which the text says a re-apply will skip.
        return PlcChannelId.TryParse(slot.Id, out var module, out var point)
            ? $"{kind} · rack slot {module}, channel {point}."
            : $"{kind} · channel \"{slot.Id}\", numbered by hand — a re-apply will skip it.";
    }

    /// <summary>
    /// Singular only for exactly 1; 0 reads "0 channels".
    /// </summary>
    private static string Channels(int count) => count == 1 ? "1 channel" : $"{count} channels";

    private static string Graphics(int count) => count == 1 ? "1 other graphic" : $"{count} other graphics";

    /// <summary>
    /// A new TextBlock and brush are created on each call, so warnings never share an element
    /// between panels.
    /// </summary>
    private static TextBlock Warning(string text) => new()
    {
        Text = text,
        Foreground = new SolidColorBrush(Color.FromRgb(0x8A, 0x5A, 0x00)),
        FontSize = PanelChrome.BodyFontSize,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(0, 0, 0, 6),
    };

    // --- Combo items ----------------------------------------------------------------------

    private sealed record DeviceItem(Device Device, string Text)
    {
        /// <summary>
        /// The ComboBox shows an item's ToString, so this override is what puts the prepared text
        /// in the dropdown.
        /// </summary>
        public override string ToString() => Text;
    }

    private sealed record ChannelItem(FunctionSlot Slot, string Text)
    {
        /// <summary>
        /// Shows the channel text, including the "(in use)" suffix built by FillChannels.
        /// </summary>
        public override string ToString() => Text;
    }
}
