using System;
using System.Globalization;
using System.Linq;
using Torlalia.Core.Geometry;
using Torlalia.Core.Symbols;

namespace Torlalia.App.Views.SymbolEditor;

/// <summary>
/// The outcome of editing a field of the in-progress <see cref="SymbolDraft"/>.
/// </summary>
public readonly record struct DraftEditResult(SymbolDraft? Draft, string? Label, string? Refusal)
{
    /// <summary>
    /// Gets a value indicating whether the edit stood.
    /// </summary>
    public bool Stands => Draft != null;

    /// <summary>
    /// Neither a draft nor a refusal: the edit asked for the state already held, or named nothing,
    /// so the editor pushes nothing and shows nothing.
    /// </summary>
    internal static readonly DraftEditResult NoChange = new(null, null, null);

    internal static DraftEditResult Ok(SymbolDraft draft, string label) =>
        new(draft, label, null);

    internal static DraftEditResult No(string reason) => new(null, null, reason);
}

/// <summary>
/// The editor's field-level edits: rewriting one value of one named thing — a pin's id, its label, where
/// its label prints, which way it turns, a piece of artwork's words, its height, its weight, its fill — as a
/// pushable result, or as a refusal to show the engineer rather than one to swallow.
/// </summary>
/// <remarks>
/// An edit is a function
/// from a <c>(draft, typed, target)</c> triple to either the draft with that one value changed or nothing at
/// all, and the <i>why not</i> is worth as much as the change to a per-keystroke status line. Static and pure: no control, no undo stack
/// — the editor pushes what this reports and reports what this refused.
/// </remarks>
public static class DraftEdits
{
    /// <summary>
    /// Formats a weight for the status line and the fields.
    /// </summary>
    public static string FormatWeight(double weightMm) =>
        weightMm.ToString("0.###", CultureInfo.InvariantCulture);

    // ----- pins ----------------------------------------------------------------------------
    // A pin's id is what a wire connects to, and its label is what prints beside the stub.

    /// <summary>
    /// Renames pin <paramref name="index"/>.
    /// </summary>
    public static DraftEditResult RenamePin(SymbolDraft draft, int index, string? id)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // An index out of range is treated as nothing to edit, not as a refusal, so a stale
        // selection stays quiet.
        if (index < 0 || index >= draft.Pins.Count)
        {
            return DraftEditResult.NoChange;
        }

        Pin pin = draft.Pins[index];
        string next = (id ?? "").Trim();
        // The comparison runs after trimming, so re-typing the same id with spaces around it is no
        // change instead of an edit; it runs before the empty check, so an empty id still reports
        // no change when it already matches.
        if (string.Equals(next, pin.Id, StringComparison.Ordinal))
        {
            return DraftEditResult.NoChange;
        }
        if (next.Length == 0)
        {
            return DraftEditResult.No($"A pin needs an id — it is the terminal designation a wire connects to.");
        }
        // Uniqueness is ordinal, so "A1" and "a1" count as different ids; the pin being renamed is
        // skipped so it never clashes with itself.
        for (int i = 0; i < draft.Pins.Count; i++)
        {
            if (i != index && string.Equals(draft.Pins[i].Id, next, StringComparison.Ordinal))
            {
                return DraftEditResult.No(
                    $"Pin id '{next}' is already used by another pin. Ids must be unique within a symbol — the file cannot be read back otherwise.");
            }
        }
        // A pin whose label matches its id follows the rename; a pin whose label was given its own words keeps them.
        string label = string.Equals(pin.Label, pin.Id, StringComparison.Ordinal) ? next : pin.Label;
        return DraftEditResult.Ok(
            draft.ReplacePin(index, pin with { Id = next, Label = label }),
            $"Rename pin {pin.Id} to {next}");
    }

    /// <summary>
    /// Changes the label pin <paramref name="index"/> prints beside its stub.
    /// </summary>
    public static DraftEditResult RelabelPin(SymbolDraft draft, int index, string? label)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Pins.Count)
        {
            return DraftEditResult.NoChange;
        }

        Pin pin = draft.Pins[index];
        string next = (label ?? "").Trim();
        if (string.Equals(next, pin.Label, StringComparison.Ordinal))
        {
            return DraftEditResult.NoChange;
        }
        return DraftEditResult.Ok(
            draft.ReplacePin(index, pin with { Label = next }),
            $"Label pin {pin.Id}");
    }

    /// <summary>
    /// Turns pin <paramref name="index"/> to <paramref name="direction"/>.
    /// </summary>
    public static DraftEditResult TurnPin(SymbolDraft draft, int index, PinDirection direction)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Pins.Count)
        {
            return DraftEditResult.NoChange;
        }

        Pin pin = draft.Pins[index];
        if (pin.Direction == direction)
        {
            return DraftEditResult.NoChange;
        }

        SymbolDraft turned = draft.ReplacePin(index, pin with { Direction = direction });
        return DraftEditResult.Ok(turned, $"Turn pin {pin.Id} {direction}");
    }

    /// <summary>
    /// Sets where pin <paramref name="index"/>'s label prints, horizontally. Blank clears the horizontal part of a
    /// nudge, putting the label back where the symbol prints it.
    /// </summary>
    /// <remarks>
    /// A parse failure — <c>abc</c>, as distinct from a blank that the engineer cleared on purpose and means
    /// "none" — is not acted on: the pin stays as it was and the refusal explains what the field expects.
    /// </remarks>
    public static DraftEditResult SetPinLabelDx(SymbolDraft draft, int index, string? typed) =>
        SetPinLabelOffset(draft, index, typed, horizontal: true);

    /// <summary>
    /// Sets where pin <paramref name="index"/>'s label prints, vertically. Blank clears the vertical part. The
    /// other half of <see cref="SetPinLabelDx"/>.
    /// </summary>
    public static DraftEditResult SetPinLabelDy(SymbolDraft draft, int index, string? typed) =>
        SetPinLabelOffset(draft, index, typed, horizontal: false);

    private static DraftEditResult SetPinLabelOffset(SymbolDraft draft, int index, string? typed, bool horizontal)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Pins.Count)
        {
            return DraftEditResult.NoChange;
        }

        // Parsing comes first, so an unreadable value is refused even for an index that is in
        // range but would turn out to be unchanged.
        if (!TryParseOffset(typed, out double value))
        {
            return DraftEditResult.No(
                $"A label nudge is a distance in millimetres — 0, 2.5, −1.25. Leave it blank for none, which puts the label back where the symbol prints it. It steps in {FormatWeight(SymbolDrafting.LabelNudgeSnapMm)} mm when dragged.");
        }

        Pin pin = draft.Pins[index];
        double current = horizontal ? pin.LabelDx : pin.LabelDy;
        // Exact equality is enough here: a value that parses to the stored double is no change,
        // and a blank on an un-nudged axis (0 against 0) is no change too.
        if (current == value)
        {
            return DraftEditResult.NoChange;
        }

        // Only the named axis changes; the other half of the nudge is carried over from the pin
        // unchanged.
        Pin next = horizontal
            ? pin with { LabelDx = value }
            : pin with { LabelDy = value };
        return DraftEditResult.Ok(draft.ReplacePin(index, next), $"Nudge pin {pin.Id} label");
    }

    /// <summary>
    /// Parses a label nudge: blank is 0 — no nudge — and anything else is the millimetres the label shifts by,
    /// signed, on that axis.
    /// </summary>
    public static bool TryParseOffset(string? typed, out double offsetMm)
    {
        string text = (typed ?? "").Trim();
        // Blank reads as 0, the no-nudge value, so clearing the field is an edit and not a parse
        // failure.
        if (text.Length == 0)
        {
            offsetMm = 0;
            return true;
        }

        // Invariant parsing is tried first so "2.5" means 2.5 mm on any machine; the current
        // culture is tried only if that fails, so a decimal comma still works where it is the
        // local separator.
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out offsetMm)
            && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out offsetMm))
        {
            return false;
        }

        // Infinity or NaN, as in "1e400" or "NaN", is rejected here so it can never reach a pin;
        // negative values stay allowed, because a nudge is signed.
        return double.IsFinite(offsetMm);
    }

    // ----- artwork -------------------------------------------------------------------------

    /// <summary>
    /// Changes artwork text graphic <paramref name="index"/>'s words.
    /// </summary>
    public static DraftEditResult SetText(SymbolDraft draft, int index, string? text)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Graphics.Count)
        {
            return DraftEditResult.NoChange;
        }
        // Pointing SetText at a primitive that is not text is treated as nothing to edit, unlike
        // SetTextHeight, which refuses.
        if (draft.Graphics[index] is not TextPrimitive textPrimitive)
        {
            return DraftEditResult.NoChange;
        }

        string next = (text ?? "").Trim();
        if (string.Equals(next, textPrimitive.Text, StringComparison.Ordinal))
        {
            return DraftEditResult.NoChange;
        }
        // The empty check comes after the no-change check, so it only fires when there is real
        // text to erase.
        if (next.Length == 0)
        {
            return DraftEditResult.No("Artwork text needs something to say — an empty one draws nothing and is invisible to everyone including you. Select it and press Del to remove it.");
        }

        return DraftEditResult.Ok(
            draft.ReplaceGraphic(index, textPrimitive with { Text = next }),
            $"Set text '{next}'");
    }

    /// <summary>
    /// Changes artwork text graphic <paramref name="index"/>'s character height.
    /// </summary>
    /// <remarks>
    /// Text is sized by <see cref="TextPrimitive.HeightMm"/>, not by <see cref="GraphicPrimitive.WeightMm"/>, so
    /// <see cref="SetWeight"/> refuses it and this is the way to change it. Refused on a primitive that is not text,
    /// because a height means nothing to the rest and a silent no-op would read as the button being dead.
    /// </remarks>
    public static DraftEditResult SetTextHeight(SymbolDraft draft, int index, string? typed)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Graphics.Count)
        {
            return DraftEditResult.NoChange;
        }
        if (draft.Graphics[index] is not TextPrimitive text)
        {
            return DraftEditResult.No("Only artwork text carries a character height — every other primitive is sized by its geometry and drawn at a line weight.");
        }

        // Heights reuse the weight parser, so they share its rule: finite and strictly greater
        // than zero.
        if (!TryParseWeight(typed, out double height))
        {
            return DraftEditResult.No(
                $"Character height must be a positive number of millimetres, e.g. 3.5. AS 1100 prefers {string.Join(" / ", SymbolDrafting.PreferredHeightsMm.Select(FormatWeight))}.");
        }

        return text.HeightMm == height
            ? DraftEditResult.NoChange
            : DraftEditResult.Ok(draft.ReplaceGraphic(index, text with { HeightMm = height }), $"Set text height {FormatWeight(height)}");
    }

    /// <summary>
    /// Fills or unfills graphic <paramref name="index"/>.
    /// </summary>
    public static DraftEditResult SetFill(SymbolDraft draft, int index, bool filled)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Graphics.Count)
        {
            return DraftEditResult.NoChange;
        }

        GraphicPrimitive primitive = draft.Graphics[index];
        GraphicPrimitive? next = Filled(primitive, filled);
        if (next == null)
        {
            // Filled returns null only for a kind with no interior, so this branch is the one
            // place that tells apart an impossible fill from a harmless unfill.
            return filled
                ? DraftEditResult.No("Only a closed shape can be filled — a line has no interior, and artwork text is painted by its glyphs.")
                // Unfilling a primitive that cannot be filled is already the state the caller asked for: nothing to
                // do, and nothing for the engineer to be told off about.
                : DraftEditResult.NoChange;
        }

        // A polyline with fewer than three points encloses no region to fill.
        if (filled && primitive is PolylinePrimitive { Points: { Count: < 3 } })
        {
            return DraftEditResult.No("A filled polyline is the region its points enclose, and two points enclose nothing. Give it a third point, or leave it as an outline.");
        }

        // The no-change test comes after both refusals, so asking to fill an already-filled
        // polyline of two points is refused instead of being reported as no change.
        if (primitive.IsFilled() == filled)
        {
            return DraftEditResult.NoChange;
        }

        return DraftEditResult.Ok(
            draft.ReplaceGraphic(index, next),
            $"{(filled ? "Fill" : "Unfill")} {DraftGeometry.Describe(draft, new DraftItem(DraftItemKind.Graphic, index))}");
    }

    /// <summary>
    /// Gets a value indicating whether a primitive's kind even has an interior to fill — true of the closed
    /// shapes and the polyline, false for a line and for artwork text.
    /// </summary>
    public static bool CanFill(GraphicPrimitive primitive) =>
        primitive is RectPrimitive or CirclePrimitive or ArcPrimitive or PolylinePrimitive;

    /// <summary>
    /// Copies <paramref name="primitive"/> filled or unfilled; null for a kind with no interior.
    /// </summary>
    private static GraphicPrimitive? Filled(GraphicPrimitive primitive, bool fill) => primitive switch
    {
        RectPrimitive rect => rect with { Fill = fill },
        CirclePrimitive circle => circle with { Fill = fill },
        ArcPrimitive arc => arc with { Fill = fill },
        PolylinePrimitive polyline => polyline with { Fill = fill },
        _ => null,
    };

    // ----- graphics ------------------------------------------------------------------------

    /// <summary>
    /// Changes graphic <paramref name="index"/>'s line weight.
    /// </summary>
    public static DraftEditResult SetWeight(SymbolDraft draft, int index, string? typed)
    {
        ArgumentNullException.ThrowIfNull(draft);
        if (index < 0 || index >= draft.Graphics.Count)
        {
            return DraftEditResult.NoChange;
        }

        // The value is parsed before the kind check, so for text an unreadable value gets the
        // weight message, not the message pointing to Character height.
        if (!TryParseWeight(typed, out double weight))
        {
            return DraftEditResult.No(
                $"Line weight must be a positive number of millimetres, e.g. 0.35. AS 1100 prefers {string.Join(" / ", SymbolDrafting.PreferredWeightsMm.Select(FormatWeight))}.");
        }

        GraphicPrimitive primitive = draft.Graphics[index];
        // The no-change check runs before Reweighted, so text whose stored WeightMm equals the
        // typed value comes back as no change instead of the text refusal.
        if (primitive.WeightMm == weight)
        {
            return DraftEditResult.NoChange;
        }

        GraphicPrimitive? next = Reweighted(primitive, weight);
        if (next == null)
        {
            return DraftEditResult.No("Artwork text carries a character height, not a line weight — its stroke comes from the font. Set the Character height field instead.");
        }

        return DraftEditResult.Ok(
            draft.ReplaceGraphic(index, next),
            $"Set {DraftGeometry.Describe(draft, new DraftItem(DraftItemKind.Graphic, index))} weight {FormatWeight(weight)}");
    }

    /// <summary>
    /// Parses a weight, invariant first.
    /// </summary>
    /// <remarks>
    /// Invariant first, like <see cref="TryParseOffset"/>: a weight is typed the same whatever the
    /// machine's locale, and the current culture is only the fallback.
    /// </remarks>
    public static bool TryParseWeight(string? typed, out double weightMm)
    {
        string text = (typed ?? "").Trim();
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out weightMm)
            && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out weightMm))
        {
            return false;
        }

        // Unlike a nudge, a blank has no meaning here: it fails to parse, and zero or negative
        // weights are refused, as are infinity and NaN.
        return double.IsFinite(weightMm) && weightMm > 0;
    }

    /// <summary>
    /// Copies <paramref name="primitive"/> at <paramref name="weightMm"/>; null for text, which carries none.
    /// </summary>
    private static GraphicPrimitive? Reweighted(GraphicPrimitive primitive, double weightMm) => primitive switch
    {
        LinePrimitive line => line with { WeightMm = weightMm },
        RectPrimitive rect => rect with { WeightMm = weightMm },
        CirclePrimitive circle => circle with { WeightMm = weightMm },
        ArcPrimitive arc => arc with { WeightMm = weightMm },
        PolylinePrimitive polyline => polyline with { WeightMm = weightMm },
        _ => null,
    };
}
