using Torlalia.Core.Devices;
using Torlalia.Core.Documents;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.Rendering.ElementRenderers;

/// <summary>
/// One laid-out attribute text of a symbol instance: the plain data the drawn text is
/// built from.
/// </summary>
/// <param name="Key">The attribute slot key this text renders.</param>
/// <param name="At">The position, with the element's recorded per-attribute nudge applied.</param>
/// <param name="Anchor">The anchor, snapped against the symbol's transformed bounds.</param>
/// <param name="HeightMm">The effective text height: the per-instance
/// <see cref="SymbolInstance.AttributeHeights"/> override where one is recorded, the
/// authored height otherwise.</param>
/// <param name="Text">The resolved string.</param>
public readonly record struct AttributeText(string Key, Point2D At, TextAnchor Anchor, double HeightMm, string Text);

/// <summary>
/// Lays out a symbol instance's attribute texts: the definition's authored slots, a
/// synthetic cross-reference text and the per-pin designations. Values resolve from the
/// project registries (bound terminal, plug, device and function slot) before falling back
/// to the instance's own attribute overrides; positions honour the instance's
/// <see cref="SymbolInstance.AttributeOffsets"/> nudges and sizes its
/// <see cref="SymbolInstance.AttributeHeights"/> overrides.
/// </summary>
/// <remarks>
/// Every hidden, empty or unresolved candidate is dropped rather than emitted as an empty
/// text.
/// </remarks>
public static class AttributeTextLayout
{
    /// <summary>Lays out every non-empty text for <paramref name="element"/> against its
    /// transformed symbol bounds: slot-ordered attribute texts, then the synthetic
    /// cross-reference text, then the per-pin designations.</summary>
    public static IReadOnlyList<AttributeText> For(
        SymbolInstance element,
        SymbolDefinition definition,
        RenderContext context)
    {
        ArgumentNullException.ThrowIfNull(element);
        ArgumentNullException.ThrowIfNull(definition);
        ArgumentNullException.ThrowIfNull(context);

        // All anchor snapping is measured against these placed bounds, not the definition's own
        // bounds.
        var bounds = Torlalia.Rendering.Symbols.PlacedSymbol.Bounds(definition.Bounds, element.Placement);

        var texts = new List<AttributeText>();
        foreach (var slot in definition.AttributeSlots)
        {
            // A hidden label is skipped before resolving, so no registry lookup runs for it.
            if (element.HiddenLabels.Contains(slot.Key))
            {
                continue;
            }

            var text = ResolveValue(slot.Key, element, context);
            if (string.IsNullOrEmpty(text))
            {
                continue; // an empty value paints nothing; never emit an empty text
            }

            // The anchor is taken from the authored spot before the nudge, so moving a text never
            // flips its anchor.
            var authored = element.Placement.Apply(slot.At);
            var nudged = NudgedBy(authored, element, slot.Key);
            texts.Add(new AttributeText(slot.Key, nudged,
                Torlalia.Rendering.Symbols.AttributeTextPlacement.AnchorFor(authored, bounds, slot.Anchor), HeightFor(element, slot.Key, slot.HeightMm), text));
        }

        // The synthetic cross-reference text, only for a definition without its own "XRef" slot.
        var crossReference = UnslottedCrossReference(definition, element, context, bounds);
        // The synthetic text comes after the slot texts and before the pin designations, keeping
        // the documented output order.
        if (crossReference is { } refText)
        {
            texts.Add(refText);
        }

        AddPinDesignations(texts, element, definition, context);

        return texts;
    }

    /// <summary>Adds one text per pin whose designation is not blank, when the instance shows
    /// pin labels at all: the bound function slot's designations where
    /// <see cref="SlotDesignations"/> yields them, the definition's own pin labels otherwise.
    /// Each is placed beside its pin at a 2.5 mm height, with the pin label's nudge applied.</summary>
    private static void AddPinDesignations(
        List<AttributeText> texts,
        SymbolInstance element,
        SymbolDefinition definition,
        RenderContext context)
    {
        // Without pin labels shown, no per-pin text is produced, not even for a bound slot.
        if (!SymbolInstanceRenderer.ShowsPinLabels(definition, element))
        {
            return;
        }

        var slotDesignations = SlotDesignations(element, definition, context);

        for (var i = 0; i < definition.Pins.Count; i++)
        {
            var pin = definition.Pins[i];
            // Indexing by i relies on the slot designations having exactly one entry per pin,
            // which the slot lookup checks.
            var designation = slotDesignations is null ? pin.Label : slotDesignations[i];
            if (string.IsNullOrWhiteSpace(designation))
            {
                continue;
            }

            var key = SymbolInstanceRenderer.PinKey(pin.Id);
            // The 2.5 mm height passed here matches the height given to the text below.
            var spot = Torlalia.Rendering.Symbols.PinLabelPlacement.Beside(pin, element.Placement, SymbolInstanceRenderer.PinLabelHeightMm, SymbolInstanceRenderer.PinLabelGapMm, SymbolInstanceRenderer.PinLabelInsetMm);
            texts.Add(new AttributeText(
                key,
                NudgedBy(spot.At, element, key),
                spot.Anchor,
                SymbolInstanceRenderer.PinLabelHeightMm,
                designation));
        }
    }

    /// <summary>The bound function slot's designations, one per pin in pin order, or
    /// <c>null</c> when the element has no bound slot of a specified kind, the slot label's
    /// token count differs from the pin count, the kind has no default designation pair,
    /// or the definition's pin labels are not exactly that default pair.</summary>
    private static IReadOnlyList<string>? SlotDesignations(
        SymbolInstance element,
        SymbolDefinition definition,
        RenderContext context)
    {
        var slot = BoundSlot(element, context);
        // An unspecified kind has no default pair to compare against, so the definition's own
        // labels are used.
        if (slot is null || slot.Kind == FunctionSlotKind.Other)
        {
            return null;
        }

        var parts = Torlalia.Core.Devices.ContactDesignations.Tokens(slot.Label);
        // A slot label whose token count differs from the pin count cannot be mapped one per pin.
        if (parts.Count != definition.Pins.Count)
        {
            return null;
        }

        var @default = Torlalia.Core.Devices.ContactDesignations.DefaultPairLabel(slot.Kind);
        if (@default is null)
        {
            return null;
        }

        var defaultParts = Torlalia.Core.Devices.ContactDesignations.Tokens(@default);
        if (defaultParts.Count != definition.Pins.Count)
        {
            return null; // arity drift — not the default-pair shape this kind denotes
        }

        for (var i = 0; i < definition.Pins.Count; i++)
        {
            // Ordinal comparison: labels differing only in case count as custom and keep the
            // definition's labels.
            if (!StringComparer.Ordinal.Equals(definition.Pins[i].Label, defaultParts[i]))
            {
                return null; // custom pin labels win
            }
        }

        return parts;
    }

    /// <summary>The value an attribute key resolves to. For <c>"Tag"</c>: the bound
    /// terminal's designation, else the bound plug pin's, else the bound device's tag. For
    /// <c>"Address"</c>: the bound function slot's label. For <c>"Description"</c>: the bound
    /// slot's non-empty description. For <c>"XRef"</c>: the cross-reference text. Anything
    /// unresolved falls back to the instance's own attribute override, or <c>null</c>.</summary>
    private static string? ResolveValue(string key, SymbolInstance element, RenderContext context)
    {
        // Tag resolution order is terminal, then plug, then device; a binding that no longer
        // resolves falls through to the next source.
        if (key == "Tag" && BoundTerminalDesignation(element, context) is { } terminal)
        {
            return terminal;
        }

        if (key == "Tag" && BoundPlugDesignation(element, context) is { } plug)
        {
            return plug;
        }

        if (key == "Tag" && element.DeviceId is { } deviceId
            && context.Project.FindDevice(deviceId) is { } bound)
        {
            return bound.Tag;
        }

        if (key == "Address" && BoundSlot(element, context) is { } boundSlot)
        {
            return boundSlot.Label;
        }

        // An empty slot description falls through to the instance override instead of hiding the
        // text.
        if (key == "Description" && BoundSlot(element, context) is { Description: { Length: > 0 } slotDescription })
        {
            return slotDescription;
        }

        if (key == "XRef")
        {
            // With no cross-reference provider this returns null, and the slot is dropped.
            return context.CrossReferences?.ReferenceFor(element);
        }

        // Overrides are used only when no registry source applied, so a live binding takes
        // precedence over a stored value.
        return element.AttributeOverrides.TryGetValue(key, out var replacement) ? replacement : null;
    }

    /// <summary>The live registry designation <c>"{strip Tag}-{terminal Number}"</c>
    /// for <paramref name="element"/>'s <see cref="SymbolInstance.Terminal"/> binding,
    /// or <c>null</c> when the symbol instance isn't bound to a terminal, or the strip or
    /// terminal is no longer in the registry.</summary>
    private static string? BoundTerminalDesignation(SymbolInstance element, RenderContext context)
    {
        var binding = element.Terminal;
        if (binding is null)
        {
            return null;
        }

        // Strip ids are matched in registry order; the first strip with the bound id decides the
        // result.
        foreach (var strip in context.Project.TerminalStrips)
        {
            if (strip.Id != binding.StripId)
            {
                continue;
            }

            foreach (var terminal in strip.Terminals)
            {
                if (terminal.Id == binding.TerminalId)
                {
                    return $"{strip.Tag}-{terminal.Number}";
                }
            }

            // Once the strip is found, a missing terminal ends the search instead of trying
            // further strips.
            return null; // strip resolved, terminal missing (orphan binding)
        }

        return null; // strip missing (orphan binding)
    }

    /// <summary>The live registry designation of <paramref name="element"/>'s
    /// <see cref="SymbolInstance.Plug"/> binding, or <c>null</c> when the symbol instance
    /// isn't bound to a plug pin or the plug is no longer in the registry.</summary>
    private static string? BoundPlugDesignation(SymbolInstance element, RenderContext context)
    {
        var binding = element.Plug;
        if (binding is null)
        {
            return null;
        }

        return context.Project.FindPlug(binding.PlugId)?.DesignationOf(binding.Pin);
    }

    /// <summary>Shifts <paramref name="at"/> by the element's recorded per-attribute nudge
    /// (<see cref="SymbolInstance.AttributeOffsets"/>).</summary>
    private static Point2D NudgedBy(Point2D at, SymbolInstance element, string key) =>
        element.AttributeOffsets.TryGetValue(key, out var nudge)
            ? new Point2D(at.X + nudge.X, at.Y + nudge.Y)
            : at;

    /// <summary>The per-instance attribute text height override
    /// (<see cref="SymbolInstance.AttributeHeights"/>) for <paramref name="key"/>, or the
    /// authored height when none is recorded.</summary>
    private static double HeightFor(SymbolInstance element, string key, double authoredMm) =>
        element.AttributeHeights.TryGetValue(key, out var overridden) ? overridden : authoredMm;

    /// <summary>The function slot the element is bound to, or <c>null</c> when it has no
    /// device or slot binding, or the device or slot no longer resolves.</summary>
    private static FunctionSlot? BoundSlot(SymbolInstance element, RenderContext context)
    {
        // Both the device id and the slot id are needed; a slot id without a device resolves to
        // nothing.
        if (element.DeviceId is not { } deviceId || element.FunctionSlotId is not { } slotId)
        {
            return null;
        }

        return context.Project.FindDevice(deviceId)?.FindSlot(slotId);
    }

    /// <summary>The synthetic cross-reference text, or <c>null</c> when there is no
    /// cross-reference provider, the "XRef" label is hidden, the definition has its own
    /// "XRef" slot, or the reference is empty. It sits 2 mm below the Tag slot's nudged
    /// position, or beside the symbol's bounds when there is no Tag slot, with its own
    /// nudge applied on top.</summary>
    private static AttributeText? UnslottedCrossReference(SymbolDefinition definition, SymbolInstance element, RenderContext context, Rect2D transformedBounds)
    {
        if (context.CrossReferences is null || element.HiddenLabels.Contains("XRef"))
        {
            return null;
        }

        foreach (var slot in definition.AttributeSlots)
        {
            // A definition with its own XRef slot already got the text in the slot loop, so a
            // second copy is not added.
            if (slot.Key == "XRef")
            {
                return null;
            }
        }

        var text = context.CrossReferences.ReferenceFor(element);
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }

        var tagSlot = definition.AttributeSlots.FirstOrDefault(slot => slot.Key == "Tag");
        // The unnudged position is kept only for anchor snapping, matching how slot texts take
        // their anchor.
        var authored = tagSlot is not null
            ? element.Placement.Apply(tagSlot.At) + new Point2D(0, SymbolInstanceRenderer.XRefFallbackOffsetMm)
            : new Point2D(transformedBounds.Right + SymbolInstanceRenderer.XRefFallbackOffsetMm, transformedBounds.Y + SymbolInstanceRenderer.XRefFallbackOffsetMm);
        // The Tag nudge is applied first and the XRef nudge on top, so the reference follows a
        // moved Tag. Example: Tag nudged by (3, 0), XRef by (0, 1) gives the authored Tag point
        // plus (3, 3).
        var at = NudgedBy(
            tagSlot is not null
                ? NudgedBy(element.Placement.Apply(tagSlot.At), element, "Tag") + new Point2D(0, SymbolInstanceRenderer.XRefFallbackOffsetMm)
                : authored,
            element,
            "XRef");
        return new AttributeText("XRef", at,
            Torlalia.Rendering.Symbols.AttributeTextPlacement.AnchorFor(authored, transformedBounds, TextAnchor.TopLeft), HeightFor(element, "XRef", SymbolInstanceRenderer.XRefFallbackHeightMm), text);
    }
}
